/*
 * Plays effects on actor targets when any of its activation triggers fire and stops them when a
 * deactivation trigger fires, optionally chaining to other controllers. Initialize registers both
 * trigger lists with this object as listener and conditional; OnTriggered then resolves targets
 * and calls Activate or Deactivate depending on which list holds the firing trigger. Effect names
 * are built from ID and the actor's move ID, falling back to a default variant. Persistent effects
 * are tracked per actor in _currentFX so Deactivate, CleanUp and Uninitialize can stop them.
 * UpdateChains must run over the group before chain links have targets.
 */
using System;
using System.Collections.Generic;
using BELNEZA;

[Serializable]
public class ECFXController : ITriggerListener, IRenderable, BridaRio.IConditional
{
  public bool Persistent = false;
  /// <summary>
  /// When set, Activate stops the persistent effects already tracked for an actor after starting
  /// the new one.
  /// </summary>
  public bool OverwritePrevious = true;
  public GameplayCommon.TargetTypes Target;
  public GameplayCommon.FactionTypes Faction = GameplayCommon.FactionTypes.ENEMY;
  public bool SelfCastOnly = false;
  /// <summary>
  /// Set by Initialize; used by GetContainer and by OnTriggered to pick how targets are found.
  /// </summary>
  private BridaRio.IConditional _parent = null;
  /// <summary>
  /// When set, targets come from the trigger event's initiator instead of a Faction and Target
  /// query on the parent's actor.
  /// </summary>
  public bool InheritTargetsFromParent = true;
  public string ID = "New ECFX";

  [Serializable]
  public class ChainInfo : IRenderable
  {
    /// <summary>
    /// OnActivate and OnDeactivate choose which of this controller's calls fires the link; Activate
    /// and Deactivate choose what the linked controller then does with the same targets.
    /// </summary>
    public string ECID;
    public bool OnActivate = false;
    public bool OnDeactivate = false;
    public bool Activate = false;
    public bool Deactivate = false;
    /// <summary>
    /// Not serialized, so it stays null after loading until UpdateChains resolves it from ECID.
    /// </summary>
    [NonSerialized]
    public ECFXController Target = null;

    public bool Collapsed
    {
      get;
      set;
    }

    public string DisplayName
    {
      get
      {
        return ECID;
      }
    }

    #region IRenderable

    public bool Render()
    {
      return false;
    }

    #endregion
  }


  public List<BridaRio.Trigger> ActivationTriggers = new List<BridaRio.Trigger>();
  public List<BridaRio.Trigger> DeactivationTriggers = new List<BridaRio.Trigger>();
  public List<ChainInfo> Chain = new List<ChainInfo>();

  /// <summary>
  /// Only effects started with Persistent set are recorded here.
  /// </summary>
  private Dictionary<ActorController, List<FX>> _currentFX = new Dictionary<ActorController,List<FX>>();

  #region IConditional

  public BridaRio.IConditional Parent { get { return _parent; } }

  public GameplayCommon.CoreTypes CoreType
  {
    get { return GameplayCommon.CoreTypes.NONE; }
  }

  #endregion

  #region IRenderable
  public bool Collapsed
  {
    get;
    set;
  }

  public string DisplayName
  {
    get { return ID; }
  }
  #endregion

  #region IConditional

  public bool Prewarmed
  {
    get;set;
  }

  #endregion

  #region Public Static
  public static void InitializeGroup(BridaRio.IConditional parent, List<ECFXController> actions)
  {
    if (actions == null)
      return;
    foreach (var action in actions)
    {
      if (action == null)
        continue;
      action.Initialize(parent);
    }
  }

  public static void UninitializeGroup(List<ECFXController> actions)
  {
    if (actions == null)
      return;
    foreach (var action in actions)
    {
      if (action == null)
        continue;
      action.Uninitialize();
    }
  }
  #endregion

  /// <summary>
  /// Passes this object as both listener and conditional, with the parent as container for both
  /// trigger lists.
  /// </summary>
  public void Initialize(BridaRio.IConditional parent)
  {
    BridaRio.IConditional container = parent;
    _parent = parent;
    BridaRio.Trigger.InitGroup(ActivationTriggers, this, this, container);
    BridaRio.Trigger.InitGroup(DeactivationTriggers, this, this, container);
  }

  /// <summary>
  /// Unregisters the triggers first, then stops and forgets every tracked effect.
  /// </summary>
  public void Uninitialize()
  {
    BridaRio.Trigger.UnInitGroup(ActivationTriggers, this);
    BridaRio.Trigger.UnInitGroup(DeactivationTriggers, this);

    foreach (var ac in _currentFX.Keys)
    {
      if (ac == null)
        continue;

      var currentFXGroup = _currentFX[ac];
      if (currentFXGroup == null)
        continue;

      for (int i = 0; i < currentFXGroup.Count; ++i)
      {
        var fx = currentFXGroup[i];
        if (fx == null)
          continue;

        fx.Stop();
        fx.loop = false;
      }
    }
    _currentFX.Clear();
  }

  #region Public Static
  /// <summary>
  /// For each chain link, assigns the first controller in the list whose ID equals ECID; a link
  /// with no match keeps its previous Target. The list must not be null.
  /// </summary>
  public static void UpdateChains(List<ECFXController> ecfxList)
  {
    for (var index = 0; index < ecfxList.Count; ++index)
    {
      var ecfx = ecfxList[index];
      if (ecfx == null)
        continue;

      if (ecfx.Chain.Count == 0)
        continue;  
      for (var _chainIndex = 0; _chainIndex < ecfx.Chain.Count; ++_chainIndex)
      {
        var ci = ecfx.Chain[_chainIndex];
        if (ci == null)
          continue;
        for (var _ecfxIndex = 0; _ecfxIndex < ecfxList.Count; ++_ecfxIndex)
        {
          var internalEcfx = ecfxList[_ecfxIndex];
          if (internalEcfx == null)
            continue;
          if (ci.ECID != internalEcfx.ID)
            continue;
          ci.Target = internalEcfx;
          break;
        }        
      }
    }
  }

  #endregion
  /// <summary>
  /// Example: ID "burn" and move "slash" preload "ec_burn_slash" if it exists, otherwise
  /// "ec_burn_default", whose existence is not checked.
  /// </summary>
  public void Preload(ActorAnimationControl ac)
  {
    if (string.IsNullOrEmpty(ID))
      return;

    var effectName = "ec_" + ID + "_" + ac.UniqueMoveID;
    if (!FXManager.Instance.DoesFXExist(effectName))
      effectName = "ec_" + ID + "_default";
    FXManager.Instance.PreloadFX(effectName, AssetManager.AssetStorage.TEMPORARY);
  }

  public void Activate(List<ActorController> targets)
  {
    foreach (var target in targets)
    {
      if (target == null)
        continue;

      // The actor records this controller before the effect loads, so it is registered even if
      // loading fails.
      target.AddActiveECController(this);

      var currentID = ID;
      var effectName = "ec_" + currentID + "_" + target.ActorAnimControl.UniqueMoveID;
      if (!FXManager.Instance.DoesFXExist(effectName))
        effectName = "ec_" + currentID + "_default";
      var fx = FXManager.Instance.LoadFX(effectName, target.ActorAnimControl.gameObject, AssetManager.AssetStorage.TEMPORARY);
      // A missing effect skips only this target; chain links below still run.
      if (fx == null)
        continue;

      fx.loop = Persistent;
      fx.Play();

      if (OverwritePrevious)
      {
        if (_currentFX.ContainsKey(target) && _currentFX[target] != null)
        {
          var currentList = _currentFX[target];
          for (int i = 0; i < currentList.Count; ++i)
          {
            var cfx = currentList[i];
            if (cfx == null)
              continue;
            cfx.Stop();
            cfx.loop = false;
          }
        }
      }

      // Non-persistent effects are not tracked and finish on their own.
      if (Persistent)
      {
        if (_currentFX.ContainsKey(target))
          _currentFX[target].Add(fx);
        else
        {
          var temp = new List<FX>();
          temp.Add(fx);
          _currentFX.Add(target, temp);
        }
      }
    }

    // Links run once per call with the whole target list, after every target has been handled.
    for (int i = 0; i < Chain.Count; ++i)
    {
      var ci = Chain[i];
      if (ci == null)
        continue;
      if (ci.Target == null)
        continue;
      if (!ci.OnActivate)
        continue;

      if (ci.Activate)
        ci.Target.Activate(targets);
      if (ci.Deactivate)
        ci.Target.Deactivate(targets);
    }
  }

  /// <summary>
  /// Stops and clears this controller's tracked effects for each target but keeps the actor's
  /// entry, then fires links marked OnDeactivate.
  /// </summary>
  public void Deactivate(List<ActorController> targets)
  {
    foreach (var target in targets)
    {
      if (target == null)
        continue;
      target.RemoveActiveECController(this);
      
      if (!_currentFX.ContainsKey(target))
        continue;

      var currentFXGroup = _currentFX[target];
      for (int i = 0; i < currentFXGroup.Count; ++i)
      {
        var fx = currentFXGroup[i];
        if (fx == null)
          continue;
        fx.loop = false;
        fx.Stop();
      }
      _currentFX[target].Clear();
    }

    for (int i = 0; i < Chain.Count; ++i)
    {
      var ci = Chain[i];
      if (ci == null)
        continue;
      if (ci.Target == null)
        continue;
      if (!ci.OnDeactivate)
        continue;

      if (ci.Activate)
        ci.Target.Activate(targets);
      if (ci.Deactivate)
        ci.Target.Deactivate(targets);
    }
  }

  /// <summary>
  /// Stops every tracked effect for all actors without unregistering from actors or running chains;
  /// the dictionary keys remain.
  /// </summary>
  public void CleanUp()
  {
    foreach (var ac in _currentFX.Keys)
    {
      var currentFXGroup = _currentFX[ac];
      for (int i = 0; i < currentFXGroup.Count; ++i)
      {
        var fx = currentFXGroup[i];
        if (fx == null)
          continue;
        fx.loop = false;
        fx.Stop();
      }
      _currentFX[ac].Clear();
    }  
  }

  /// <summary>
  /// This controller exposes no children, targets, state or variables to conditions; these members
  /// return empty results.
  /// </summary>
  public List<BridaRio.IConditional> GetChildren()
  {
    var ret = new List<BridaRio.IConditional>();
    return ret;
  }

  public List<BridaRio.IConditional> GetTargets ()
  {
    return new List<BridaRio.IConditional>();
  }

  public List<BridaRio.IConditional> GetLastImmediateTargets ()
  {
    return new List<BridaRio.IConditional>();
  }

  public bool HasState(GameplayCommon.CoreStateKeys key, string value)
  {
    return false;
  }

  /// <summary>
  /// Walks up the parent chain to the topmost container, or returns this controller when it has no
  /// parent.
  /// </summary>
  public BridaRio.IConditional GetContainer()
  {
    if (Parent != null)
      return Parent.GetContainer();
    return this;
  }

  public BridaRio.Variables.ComparisonTypeWrapper GetVariable(BridaRio.Variables.ComparisonTypes comparisonType, string variableID)
  {
    // Only the comparison type is filled in; the variable ID is not used.
    var ret = new BridaRio.Variables.ComparisonTypeWrapper();
    ret.ComparisonType = comparisonType;

    return ret;
  }

  /// <summary>
  /// Targets are found by the first branch that applies; a parent of any other type leaves the list
  /// empty, so Activate plays nothing but chain links still fire. A trigger found in both lists
  /// activates and then deactivates.
  /// </summary>
  public void OnTriggered(BridaRio.Trigger.TriggerPayload payload)
  {
    if (string.IsNullOrEmpty(ID))
      return;

    List<ActorController> targets = new List<ActorController>();
    if (InheritTargetsFromParent)
    {
      var targetsFromInitiator = payload.EventData.Initiator.GetTargets();
      foreach (var target in targetsFromInitiator)
      {
        var ac = target as ActorController;
        if (target == null)
          continue;
        targets.Add(ac);
      }
    }
    else if (Parent is AbilityController)
    {
      var ability = Parent as AbilityController;
      // Queries the parent ability's actor using this controller's Faction, Target and
      // SelfCastOnly settings.
      targets = ability.Actor.GetTargetsFromType(Faction, Target, SelfCastOnly);
    }
    else if (Parent is PropertyController)
    {
      var property = Parent as PropertyController;
      targets = property.Ability.Actor.GetTargetsFromType(Faction, Target, SelfCastOnly);
    }
    else if (Parent is ActorController)
    {
      var actor = Parent as ActorController;
      targets = actor.GetTargetsFromType(Faction, Target, SelfCastOnly);
    }
    else
    { }

    if (ActivationTriggers.Contains(payload.TriggerSource))
      Activate(targets);

    if (DeactivationTriggers.Contains(payload.TriggerSource))
      Deactivate(targets);
  }

  #region IRenderable
  public bool Render()
  {
    return false;
  }
  #endregion

  /// <summary>
  /// Builds a trigger for global actor KILLED events focused on the target and appends it to the
  /// given list; it takes effect only once Initialize registers that list.
  /// </summary>
  public void CreateDefaultDeactivationTrigger(List<BridaRio.Trigger> list)
  {
    var trigger = new BridaRio.Trigger();
    trigger.FocusType = GameplayCommon.FocusTypes.TARGET;
    trigger.EventCategory = BattleManager.BattleManagerEventCategories.ACTOR;
    trigger.ActorEvent = ActorController.ActorEvents.KILLED;
    trigger.CoreTypeForGlobalEvents = GameplayCommon.CoreTypes.ACTOR;
    trigger.ReceiveGlobalEventsOnly = true;
    trigger.ReceiveLocalEventsOnly = false;
    trigger.SourceIsTargetOfConditional = false;
    trigger.UseInitiatorForConditions = true;
    list.Add(trigger);
  }
}
