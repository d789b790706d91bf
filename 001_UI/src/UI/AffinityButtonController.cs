/*
 * Opens the affinity view as a window on the popup layer through the windows manager whenever
 * OnClick is called.
 */
using UnityEngine;
using DG.Tweening;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using UI;
using Xp;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;

namespace UI
{
    public class AffinityButtonController : MonoBehaviour
    {
        #region UI Events
        public void OnClick()
        {
            WindowsManager.Instance.OpenWindow("UI/0.0_Global/0.4.3_AffinityView", UILayer.POPUP);

        }

        #endregion
    }
}
