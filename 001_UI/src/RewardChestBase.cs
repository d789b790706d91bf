/*
 * Base class for reward chest objects. Subclasses provide Init, Preload, Open and Intro, while the
 * base keeps the chest data and the opened callback. OnChestOpened hands the chest's reward list
 * to that callback, OnChestFall starts the intro with no completion action, and CleanUp destroys
 * the chest's GameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using BELNEZA.Client.Gamedata;
using System;

public abstract class RewardChestBase : MonoBehaviour, ISuperCamListener
{
    public string AutoChestFX = "ec_chest_reveal_map_default";
    public string ManualOpenChestFX = "ec_chest_reveal_game_default";
    public string ManualIdleChestFX = string.Empty;
    public Animator ChestAnimator;
    protected RewardChestData ChestData { get; set; }
    private bool _opened;
    private Action<List<IConsumable>> _onOpened;

    protected Action<List<IConsumable>> OnOpened
    {
        get
        {
            return _onOpened;
        }
        set
        {
            _onOpened = value;
        }
    }

    protected bool Opened
    {
        get
        {
            return _opened;
        }
        set
        {
            _opened = value;
        }
    }

    // must be implemented for ISuperCamListener
    public void OnSuperCamEvent(SuperCamEventArgs args)
    {
        if (args == null)
        {
            return;
        }
    }

    public void CleanUp()
    {
        Destroy(gameObject);
    }

    public abstract void Init(RewardChestData data);
    public abstract void Preload();
    public abstract void Open(Action<List<IConsumable>> onOpened);
    public abstract void Intro(Action onComplete);

    /// <summary>
    /// Does nothing without a callback; ChestData must be set, since its Rewards list is passed on.
    /// </summary>
    public void OnChestOpened()
    {
        if (_onOpened != null)
        {
            _onOpened(ChestData.Rewards);
        }
    }

    public void OnChestFall()
    {
        Intro(() => {});

    }

    /// <summary>
    /// Rewards starts as an empty list, so the opened callback receives an empty list when nothing
    /// was added.
    /// </summary>
    public class RewardChestData
    {
        public string ChestID;
        public GameObject Stage;
        public List<IConsumable> Rewards = new List<IConsumable>();
    }
}
