/*
 * Reward chest that appears with an intro animation and opens on request with a one-shot effect.
 * UpdateModel attaches and hides the chest model. Init checks the chest data, parents the chest to
 * the stage and preloads the open effect. Intro reveals the model and plays the drop animation,
 * and Open plays the effect and the open animation only once.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Events;
using BELNEZA;
using static BELNEZA.AssetManager;
using UI;
using UnityEngine;
using BELNEZA.Keystone;
using BELNEZA.Client.Gamedata;

public class ClickableRewardChest : RewardChestBase
{
    public GameObject ChestModel;
    private FX _manualOpenFX;
    private const string OPEN_ANIM_TRIGGER = "chest_open";
    private const string INTRO_ANIM_TRIGGER = "chest_intro";
    /// <summary>
    /// Renderer of the model, kept hidden from UpdateModel until Intro.
    /// </summary>
    private SkinnedMeshRenderer r;

    /// <summary>
    /// Must run before Intro or Open, since both use the ChestModel and ChestAnimator set here. The
    /// model's position is set in world space here; Intro later zeroes the local positions.
    /// </summary>
    public void UpdateModel(GameObject model)
    {
        if (model == null)
        {
            return;
        }
        ChestModel = model;
        ChestModel.transform.SetParent(transform);
        ChestModel.transform.position = new Vector3(0, 0, 0);
        ChestModel.transform.localScale = Vector3.one;
        ChestAnimator = model.GetComponent<Animator>();
        r = ChestModel.GetComponentInChildren<SkinnedMeshRenderer>() as SkinnedMeshRenderer;
        if (r != null)
        {
            r.enabled = false;
        }
    }

    public override void Init(RewardChestData data)
    {
        ChestData = data;
        // Chests without an id fall back to the bronze chest.
        if (string.IsNullOrEmpty(ChestData.ChestID))
        {
            ChestData.ChestID = "chest_bronze";
        }
        // Any missing piece below stops Init before parenting and preloading, which leaves the
        // chest unparented.
        if (FXManager.Instance == null)
        {
            return;
        }
        if (ChestData.Rewards == null)
        {
            return;
        }
        if (ChestData.Stage == null)
        {
            return;
        }
        transform.SetParent(data.Stage.transform);
        transform.localRotation = Quaternion.Euler(Vector3.zero);
        Preload();
    }

    public override void Preload()
    {
        FXManager.Instance.PreloadFX(ManualOpenChestFX, AssetStorage.TEMPORARY);
    }

    /// <summary>
    /// Opened blocks a second open. The callback is stored in OnOpened rather than called here.
    /// </summary>
    public override void Open(Action<List<IConsumable>> onOpened)
    {
        if (Opened)
        {
            return;
        }
        Opened = true;
        OnOpened = onOpened;
        _manualOpenFX = FXManager.Instance.LoadFX(ManualOpenChestFX, ChestData.Stage, AssetStorage.TEMPORARY);
        _manualOpenFX.Play();
        _manualOpenFX.loop = false;
        // The effect reports to this chest's GameObject as its listener.
        _manualOpenFX.listener = gameObject;
        ChestAnimator.SetTrigger(OPEN_ANIM_TRIGGER);
    }

    public override void Intro(Action onComplete)
    {
        if (Opened)
        {
            return;
        }
        if (r != null)
        {
            r.enabled = true;
        }
        gameObject.SetActive(true);
        ChestModel.SetActive(true);
        ChestModel.transform.localPosition = Vector3.zero;
        transform.localPosition = Vector3.zero;
        AudioManager.Instance.PlayFromAudioBank("battle_chestdrop");
        // onComplete must be non-null; it runs after CLICKABLE_CHEST_READY is broadcast, once the
        // intro trigger finishes.
        StartCoroutine(ChestAnimator.TriggerWithCallback(INTRO_ANIM_TRIGGER, () =>
       {
           GameEventsManager.Instance.BroadcastMessage("CLICKABLE_CHEST_READY");
           onComplete();
       }));
    }
}
