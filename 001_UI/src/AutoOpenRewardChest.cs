/*
 * A reward chest that opens without an intro. Init fills in a default chest ID, and Open stores
 * the callback in OnOpened, then plays the chest's FX once with this GameObject set as its
 * listener.
 */
using UnityEngine;
using System;
using BELNEZA;
using static BELNEZA.AssetManager;
using BELNEZA.Client.Gamedata;
using System.Collections.Generic;

public class AutoOpenRewardChest : RewardChestBase
{
    FX _autoOpenFX;

    public override void Init(RewardChestBase.RewardChestData data)
    {
        ChestData = data;
        if (String.IsNullOrEmpty(ChestData.ChestID))
        {
            // A null or empty ID falls back to this default, so the FX lookup in Open always has
            // an ID to use.
            ChestData.ChestID = "chest_bronze";
        }
    }

    public override void Preload()
    {
        FXManager.Instance.PreloadFX(AutoChestFX, AssetStorage.TEMPORARY);
    }

    public override void Intro(Action onComplete)
    {

    }

    public override void Open(Action<List<IConsumable>> onOpened)
    {
        // The Opened flag turns repeat calls into no-ops, so the FX loads and plays at most once.
        if (Opened) { return; }
        Opened = true;
        OnOpened = onOpened;

        // Load the FX
        _autoOpenFX = FXManager.Instance.LoadFX(
            RewardChestUtility.GetECForChestAsset(ChestData.ChestID),
            ChestData.Stage, AssetStorage.TEMPORARY);

        // Set the listeners
        _autoOpenFX.listener = gameObject;
        _autoOpenFX.Play();
        _autoOpenFX.loop = false;
    }
}
