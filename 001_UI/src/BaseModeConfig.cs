/*
 * Holds the previous game mode type and its mode data for a mode configuration.
 */
using UnityEngine;

public class BaseModeConfig
{
    public GameModeManager.GameModeType PrevModeType;
    public object PrevModeData;
}
