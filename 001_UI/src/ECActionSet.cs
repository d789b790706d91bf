/*
 * Plays an effect on a target object for each configured action, triggered by the action's own
 * trigger, by PlayOnAwake at start, or by a named broadcast message. Start adds this set's actions
 * to a static pool shared by every set, then waits until BattleManager exists before initializing
 * each trigger with its action as listener. Dependencies are checked against that pool by UniqueID
 * and each trigger's ActivationCount, so actions in different sets can gate one another. OnDestroy
 * takes the actions back out of the pool.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using BELNEZA;
using Debug = BELNEZA.Debug;

[Serializable]
public class ECActionSet : FXMessageListener
{
  [Serializable]
  public class ECAction : ITriggerListener, IRenderable
  {
    public enum DependencyReqs
    {
      TRIGGERED,
      NOT_TRIGGERED
    }

    [Serializable]
    public class DependencyInfo : IRenderable
    {
      public string DependencyID;
      public DependencyReqs DependencyRequirement = DependencyReqs.TRIGGERED;

      public bool Render()
      {
        return false;
      }

      public bool Collapsed
      {
        get;
        set;
      }

      public string DisplayName
      {
        get
        {
          return DependencyID;
        }
      }
    }

    public string UniqueID = string.Empty;
    public BridaRio.Trigger ActivationTrigger;
    public GameObject ECTarget;
    public GameObject EC;
    public bool Persistent = false;
    public bool PlayOnAwake = false;
    public bool HasDependency = false;
    public List<DependencyInfo> Dependencies = new List<DependencyInfo>();
    public string BroadcastID = string.Empty;
    public bool CleanUpOnLoad = false;
    private bool _markedForClean = false;

    /// <summary>
    /// The field initializer has already set UniqueID to empty when this runs, so each new instance
    /// gets a fresh GUID; a serialized value assigned afterwards replaces it.
    /// </summary>
    public ECAction()
    {
      if (string.IsNullOrEmpty(UniqueID))
      {
        UniqueID = Guid.NewGuid().ToString();
      }
    }

    public bool Collapsed
    {
      get;
      set;
    }

    public string DisplayName
    {
      get
      {      
        if (ECTarget == null)
          return "New EC Action";
        return ECTarget.name;
      }
    }

    /// <summary>
    /// A null payload or missing effect is ignored here; dependency checks happen inside Activate.
    /// </summary>
    public void OnTriggered(BridaRio.Trigger.TriggerPayload payload)
    {
      if (payload == null)
        return;
      if(EC == null)
        return;

      Activate();
    }

    #region IRenderable

    public bool Render()
    {
      return false;
    }

    #endregion
    
    public void Activate()
    {
      if (!CheckDependency())
        return;
      if (EC == null)
        return;

      // The effect is looked up by the name of the EC object and attached to ECTarget.
      var _fx = FXManager.Instance.LoadFX(EC.name, ECTarget, AssetManager.AssetStorage.TEMPORARY);

      if (_fx == null)
      {
        Debug.LogError("Could not find activate fx for: " + EC.name);
      }
      else
      {
        // Persistent effects loop until stopped elsewhere; others play once.
        _fx.loop = Persistent;
        _fx.Play();
      }

      // The flag keeps ECTarget from being added to the wave-transition removal list more than
      // once across repeated activations; if BattleManager or ECTarget is missing, registration is
      // retried on the next activation.
      if (!_markedForClean)
      {
        if (CleanUpOnLoad &&
           BattleManager.Instance != null &&
           ECTarget != null)
        {
          BattleManager.Instance.RemoveOnWaveTransition.Add(ECTarget);
          _markedForClean = true;
        }
      }
    }

    /// <summary>
    /// Returns true when each dependency matches some pooled action with the same UniqueID whose
    /// trigger state fits the requirement. Example: one TRIGGERED dependency on an action fired
    /// once (count 1) and one NOT_TRIGGERED on an action never fired (count 0) gives 2 == 2, true.
    /// With HasDependency set and an empty list, 0 == 0 also passes.
    /// </summary>
    public bool CheckDependency()
    {
      if (HasDependency == false)
        return true;


      var completedDependencies = 0;
      for (var index = 0; index < Dependencies.Count; ++index)
      {
        var d = Dependencies[index];
        if (d == null)
          continue;

        foreach (var e in ECPool)
        {
          if (e == null)
            continue;

          if (e.UniqueID != d.DependencyID)
            continue;

          // A mismatching entry is skipped rather than failing, so later pool entries sharing the
          // same ID are still tried.
          if (d.DependencyRequirement == DependencyReqs.NOT_TRIGGERED)
            if (e.ActivationTrigger.ActivationCount > 0)
              continue;

          if (d.DependencyRequirement == DependencyReqs.TRIGGERED)
            if (e.ActivationTrigger.ActivationCount == 0)
              continue;

          ++completedDependencies;
          // Stops at the first match so each dependency counts at most once.
          break;
        }
      }

      return completedDependencies == Dependencies.Count;
    }
  }

	/// <summary>
	/// Static, so it holds the actions of every live set and lets dependencies refer across sets.
	/// </summary>
	public static List<ECAction> ECPool = new List<ECAction>();

  [SerializeField]
  public List<ECAction> ECActions = new List<ECAction>();


  public void Start()
  {
    for (int i = 0; i < ECActions.Count; ++i)
    {
      var recAction = ECActions[i];
      if (recAction == null)
        continue;
      // Skipping entries already pooled keeps the pool free of duplicates.
      if (ECPool.Contains(recAction))
        continue;
      ECPool.Add(recAction);
    }

    // Trigger initialization and PlayOnAwake are deferred until BattleManager exists.
    StartCoroutine(BattleManagerWaitRoutine(() =>
    {
      for (var i = 0; i < ECActions.Count; ++i)
      {
        var recAction = ECActions[i];
        if (recAction == null)
          continue;
        recAction.ActivationTrigger.Init(recAction);
        if (recAction.PlayOnAwake)
          recAction.Activate();
      }
    }));

  }

  public void OnDestroy()
  {
    for (int i = 0; i < ECActions.Count; ++i)
    {
      var recAction = ECActions[i];
      if (recAction == null)
        continue;
      if (!ECPool.Contains(recAction))
        continue;
      ECPool.Remove(recAction);
    }
  }

  /// <summary>
  /// Polls once per frame until BattleManager is available, then runs the callback.
  /// </summary>
  IEnumerator BattleManagerWaitRoutine(Action callback )
  {
    while (BattleManager.Instance == null)
      yield return null;

    if (callback != null)
      callback();
  }

  #region IRenderable

  public void Render()
  {
  }

  #endregion

  /// <summary>
  /// Every action whose BroadcastID equals the id is activated in this call, but once any match has
  /// occurred, later messages to this set are ignored. Empty ids and edit-mode calls do nothing.
  /// </summary>
  [FXEventMessageAttribute("TriggerECAction")]
  public void TriggerECAction(string id = "")
  {
    if (!Application.isPlaying)
      return;

    if (string.IsNullOrEmpty(id))
      return;

    if (_broadcastReceived)
      return;

    for (var index = 0; index < ECActions.Count; ++index)
    {
      var eca = ECActions[index];
      if (eca == null)
        continue;

      if(id != eca.BroadcastID)
        continue;

      _broadcastReceived = true;

      eca.Activate();
    }
  }
  /// <summary>
  /// Set on the first matching broadcast and not reset anywhere in this class.
  /// </summary>
  bool _broadcastReceived = false;
}
