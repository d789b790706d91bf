using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using static BattleManager;

#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// Track to apply camera changes . 
/// </summary>
[System.Serializable, ExecuteInEditMode]
public class FXCameraModifierTrack : FXTrack
{
    public enum CamCategories
    {
        PVE,
        PVP,
        PVP_OPP,
        NONE
    }
    public static CamCategories OverrideMode = CamCategories.NONE;

    private SuperCamSequence _currentSequence;
    private SuperCamController _controller;
    private GameObject _pvpSeq;
    private GameObject _pvpOppSeq;
    private GameObject _pveSeq;

    private ActorController _currentActor;

    List<GameObject> _testPlayerTargets = new List<GameObject>();
    List<GameObject> _testOpponentTargets = new List<GameObject>();

    /// <summary>
    /// The UI toggle count.
    /// </summary>
    public int UIToggleCount;

	/// <summary>
	/// The sequence PVP asset ID.
	/// </summary>
	public string PVPSequenceID;
    
	/// <summary>
	/// The sequence PVE asset ID.
	/// </summary>
	public string PVESequenceID;

	/// <summary>
	/// The sequence PVP opponent asset ID.
	/// </summary>
	public string PVPOppSequenceID;

    /// <summary>
    /// Should camera modifications be played for the opponent in PVP?
    /// </summary>
    public bool PlayForOpponent;

    /// <summary>
    /// Gets the current sequence.
    /// </summary>
    /// <value>The sequence.</value>
    public SuperCamSequence Sequence
    {
        get
        {
            return _currentSequence;
        }
    }
        
    /// <summary>
    /// The sequence object PVP.
    /// </summary>
    public GameObject PVPSequence
    {
        get
        {
            return _pvpSeq;
        }

        set
        {
            if (value != null)
                PVPSequenceID = value.name;
            
            _pvpSeq = value;
        }
    }

	/// <summary>
	/// The sequence object PVE.
	/// </summary>
	public GameObject PVESequence
	{
		get
		{
			return _pveSeq;
		}

		set
		{
            if (value != null)
                PVESequenceID = value.name;
            
			_pveSeq = value;
		}
	}

	/// <summary>
	/// The sequence object PVP Opponent.
	/// </summary>
	public GameObject PVPOppSequence
	{
		get
		{
			return _pvpOppSeq;
		}

		set
		{
            if (value != null)
                PVPOppSequenceID = value.name;
            
			_pvpOppSeq = value;
		}
	}

    public override void Initialize()
    {
        base.Initialize();

		if (Setup.fromMenu && BattleManager.Instance != null && BattleManager.Instance.GetFightType() != FightType.PVE && parentContainer != null && parentContainer.targetEntity != null
            && parentContainer.targetEntity.transform.parent != null && parentContainer.targetEntity.transform.parent.parent != null) {
			_currentActor = parentContainer.targetEntity.transform.parent.parent.GetComponent<ActorController> ();
			if (_currentActor == null) {
                return;
            }
            if (_currentActor.OwnerID == "opponent" && PlayForOpponent == false)
            {
                return;
            }
		}

        _controller = SuperCamUtility.FindCamera();
            
        if (_controller == null) {
            return;
        }

        string sequenceID = GetCurrentSequenceID(GetCurrentCategory());
        _currentSequence = LoadSequence(sequenceID);

		if (Setup.fromMenu && !string.IsNullOrEmpty(sequenceID) && _currentSequence != null)
        {
            SuperCamManager.StopSequence();			
            SuperCamManager.PlaySequence(_currentSequence, null);
        }
    }

    public override bool UsesPrefab()
    {
        return false;
    }

    public override void Reset()
    {
        base.Reset();

        while (UIToggleCount > 0)
        {
            RenderGlobals.Instance.PfxOnUICamera = false;
            UIToggleCount--;
        }

        if (_currentSequence == null || _controller == null) {
            return;
        }

        _controller.UpdateCamera (0, _currentSequence, null, null);
    }

    public override void Stop()
    {
        while (UIToggleCount > 0)
        {
            if (RenderGlobals.Instance != null)
            {
                RenderGlobals.Instance.PfxOnUICamera = false;
            }

            UIToggleCount--;
        }

        if (_currentSequence == null || _controller == null)
        {
            return;
        }
    }

    public override void UpdateTrack(float time)
    {
        base.UpdateTrack(time);

        if (_currentSequence == null || _controller == null)
        {
			return;
        }

		if (Setup.fromMenu){
            return;
        }

        SuperCamManager.StopSequence();

        var normalized = time / _currentSequence.Duration;

        _controller.UpdateCamera(normalized, _currentSequence, _testPlayerTargets, _testOpponentTargets);
    }

    public SuperCamSequence LoadSequence(string sequenceID)
    {
        var returnSequence = SuperCamUtility.LoadAndCreateSequence(sequenceID, SuperCamUtility.GetSequenceContainer());
        
        if (!Setup.fromMenu && returnSequence != null)
        {
            //In battle, try to load 'idle' track
            string sequenceIDIdle = GetCurrentCategory() == FXCameraModifierTrack.CamCategories.PVE ? "s_battle_idle_default" : "s_battle_idle_pvp";

            var idleTrack = SuperCamUtility.LoadAndCreateSequence(sequenceIDIdle, SuperCamUtility.GetSequenceContainer());
            
            if (idleTrack != null)
            {
                returnSequence.PrevSequence = idleTrack;
                returnSequence.BlendSequence = idleTrack;
            }
        }

        return returnSequence;
    }

	/// <summary>
    /// Gets the category of this camera modifier (PvE, PvP player or PvP opp).
    /// </summary>
    /// <returns>The current category.</returns>
    public CamCategories GetCurrentCategory()
    {
        //Use override mode if available (set by App in scene creator for example)
        if (OverrideMode != CamCategories.NONE)
        {
            return OverrideMode;
        }

		if (BattleManager.Instance == null || _currentActor == null)
			return CamCategories.PVE;
        
        if (_currentActor.OwnerID == "player")
        {
            if (BattleManager.Instance.GetFightType() != FightType.PVE)
            {
                return CamCategories.PVP;
            }
			else if (BattleManager.Instance.GetFightType() == FightType.PVE)
            {
                return CamCategories.PVE;
            }
        }
        else
        {
            if (BattleManager.Instance.GetFightType() != FightType.PVE)
            {
                return CamCategories.PVP_OPP;
            }
            else if (BattleManager.Instance.GetFightType() == FightType.PVE)
            {
                return CamCategories.PVE;
            }
		}
        
        return CamCategories.PVE;
    }

    /// <summary>
    /// Gets the current sequence for the category, gets sequence ID from move and added on suffix.
    /// </summary>
    /// <returns>The current sequence ID.</returns>
    public string GetCurrentSequenceID(CamCategories category)
    {
        switch(category)
        {
            case FXCameraModifierTrack.CamCategories.PVP:
                {
                    //Did we set the PVP ID?
                    if (!string.IsNullOrEmpty(PVPSequenceID)) {
                        return PVPSequenceID;
                    }
                        
                    break;
                }
                case FXCameraModifierTrack.CamCategories.PVE:
                {                    
                    //Did we set an override ID?
					if (!string.IsNullOrEmpty(PVESequenceID)) {
						return PVESequenceID;
					}

                    break;
                }
                case FXCameraModifierTrack.CamCategories.PVP_OPP:
                {
                    //Try to get the opp ID first (NOT by default - see SuperCamManager for sequence vs category)
                    if (!string.IsNullOrEmpty(PVPOppSequenceID) && SuperCamUtility.SequenceExists(PVPOppSequenceID))
                        return PVPOppSequenceID;

                    //Ok, revert to the default PVP category. This allows you to use the opponent camera as a fallback without setting it all over
                    if (!string.IsNullOrEmpty(PVPSequenceID))
                        return PVPSequenceID;

                    break;
                }
        }

        //If we have nothing set, revert to default ID (e.g. s_move_, with _pvp/_pvpopp/nothing for suffix)
        return GetDefaultSequenceID(category);
    }

    /// <summary>
    /// Gets the default sequence ID (based on move's ID suffixed with _pvp/_pvpopp/nothing)
    /// </summary>
    /// <returns>The default sequence ID.</returns>
    /// <param name="category">Category.</param>
    public string GetDefaultSequenceID(CamCategories category)
    {
        var suffix = GetCategorySuffix(category);
        string seqId = string.Empty;

        if (this.parentContainer.GetType() == typeof(Move))
        {
            seqId = this.name.Replace("m_", "s_move_");
        }
        else
        {
            //Could be an enemy move
            seqId = this.name.Replace("ec_", "s_ec_");
        }

        return seqId + suffix;
    }

    /// <summary>
    /// Renders an editor panel inside a Unity - owning FXController's inspector.
    /// </summary>
    /// <param name="onAction">contains "New", "Remove", "Select" and the clip name.</param>
    public void Render(System.Action<string, string> onAction)
    {
    }

	public GameObject GetSequenceFromCat(CamCategories category){
		switch (category) {
		case CamCategories.PVE:
			return PVESequence;
		case CamCategories.PVP:
			return PVPSequence;
		case CamCategories.PVP_OPP:
			return PVPOppSequence;
		}
		return null;
	}

	public void SetSequenceFromCat(CamCategories category, GameObject s){
		switch (category) {
		case CamCategories.PVE:
			PVESequence = s;
			break;
		case CamCategories.PVP:
			PVPSequence = s;
			break;
		case CamCategories.PVP_OPP:
			PVPOppSequence = s;
			break;
		}
	}

	/// <summary>
	/// Gets the category suffix.
	/// </summary>
	/// <returns>The category suffix.</returns>
	/// <param name="category">Category.</param>
	public static string GetCategorySuffix(CamCategories category){
		switch (category) {
		case CamCategories.PVP:
			return "_pvp";
		case CamCategories.PVP_OPP:
            return "_pvpopp";
		default:
			return string.Empty;
		}
	}
}
