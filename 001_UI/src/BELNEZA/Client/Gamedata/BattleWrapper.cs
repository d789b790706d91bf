/*
 * Game data table of BattleData entries with string keys; it adds no members of its own.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    public class BattleWrapper : BaseGameData<BattleData, String>
    {
    }
}
