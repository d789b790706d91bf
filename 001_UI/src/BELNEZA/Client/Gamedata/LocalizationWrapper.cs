/*
 * Localization entries looked up by their string primary key.
 */
using UnityEngine;
using BELNEZA.Client.Gamedata;

namespace BELNEZA.Client.Gamedata
{
    public class LocalizationWrapper : BaseGameData<LocalizationData, string>
    {
        
    }
}
