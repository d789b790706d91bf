using UnityEngine;
using System;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    ///<summary>
    /// Wrapper for all the data
    /// </summary>
    public class AbilityGrowthWrapper : BaseGameData<AbilityGrowthData, Int32>
    {
    }
}
