/*
 * Window whose OnClick closes it; Init performs no setup.
 */
using BELNEZA.Keystone.UI;
using UnityEngine;

public class AgeInfoController : WindowController
{

    public void Init()
        {
        
        }
    public void OnClick()
    {
        Close();
    }


}
