/*
 * Describes a cinematic that can be played on a battle actor, with filters for level, wave and
 * render quality. CanPlay combines those filters. Play stores the target, adds move overrides, and
 * starts an animation state and a camera sequence. Stop removes the overrides from the stored
 * target, so it depends on Play having run first. The nested filter classes and IRenderable
 * members only expose display names, and every Render method returns false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ActorCinematic : IRenderable
{
	[Serializable]
	public class LevelFilter : IRenderable
	{
		public string Level;

		public bool Collapsed
		{
			get;
			set;
		}

		public string DisplayName
		{
			get
			{
				return this.Level;
			}
		}

		public bool Render()
		{
			return false;
		}
	}

	[Serializable]
	public class QualitySetting : IRenderable
	{
		public int QualityRequirementIndex;

		public string QualityRequirement
		{
			get
			{
				// QualityRequirementIndex indexes QUALITIES, so it must stay within 0..4.
				return ActorCinematic.QUALITIES[this.QualityRequirementIndex];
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
				return this.QualityRequirement;
			}
		}

		public bool Render()
		{
			return false;
		}
	}

	public string ID = "new_cinematic";

	public List<ActorCinematic.LevelFilter> LevelFilters = new List<ActorCinematic.LevelFilter>();

	public int Priority;

	public float Duration;

	public bool PlayAnimState = true;

	public bool PlaySequence;

	public GameObject Sequence;

	public bool LimitByWave;

	public int Wave;

	public int AnimStateIndex;

	public bool HideUntilPlayed = true;

	public bool OverrideMove = true;

	public List<ActorAnimationControl.MoveOverrideData> MoveOverrides = new List<ActorAnimationControl.MoveOverrideData>();

	private ActorController _target;

	private List<Renderer> _hiddenRenderers = new List<Renderer>();

	public List<ActorCinematic.QualitySetting> QualitySettings = new List<ActorCinematic.QualitySetting>();

	/// <summary>
	/// The entry "Any" matches every quality in CanPlayOnQuality.
	/// </summary>
	private static string[] QUALITIES = new string[]
	{
		"Any",
		"Low",
		"Medium",
		"High",
		"VeryHigh"
	};

	public bool Collapsed
	{
		get;
		set;
	}

	public string DisplayName
	{
		get
		{
			return this.ID;
		}
	}

	public bool CanPlay(string id, string lvl)
	{
		// An empty id or level skips that check. The wave and quality checks always apply, using
		// the battle's current wave and the server render profile's environment detail.
		return (string.IsNullOrEmpty(id) || !(this.ID != id)) && ((string.IsNullOrEmpty(lvl) || this.CanPlayOnLevel(lvl)) && this.CanPlayOnWave((int)BattleManager.Instance.CurrentWaveIndex)) && this.CanPlayOnQuality(RenderProfileManager.Instance.ServerProfile.enviro_detail);
	}

	public bool CanPlayOnWave(int wave)
	{
		return !this.LimitByWave || this.Wave == wave;
	}

	public bool CanPlayOnQuality(string quality)
	{
		if (this.QualitySettings.Count == 0)
		{
			return true;
		}
		quality = quality.ToLower();
		for (int i = 0; i < this.QualitySettings.Count; i++)
		{
			ActorCinematic.QualitySetting qualitySetting = this.QualitySettings[i];
			// Matching ignores case, so a "High" setting accepts "high"; null entries are skipped,
			// and an empty list allows every quality.
			if (qualitySetting != null && (!(qualitySetting.QualityRequirement != "Any") || !(qualitySetting.QualityRequirement.ToLower() != quality)))
			{
				return true;
			}
		}
		return false;
	}

	public bool CanPlayOnLevel(string level)
	{
		if (this.LevelFilters.Count == 0)
		{
			return true;
		}
		for (int i = 0; i < this.LevelFilters.Count; i++)
		{
			// Level names are compared ignoring case; with no filters, every level passes.
			if (!(this.LevelFilters[i].Level.ToLower() != level.ToLower()))
			{
				return true;
			}
		}
		return false;
	}

	public void Play(ActorController target)
	{
		if (target == null)
		{
			return;
		}
		this._target = target;
		if (this._target.ActorAnimControl == null)
		{
			Debug.LogError(string.Format("Could not play actor cinematic {0} because actor animation control is null.", this.ID));
			return;
		}
		if (this.OverrideMove && this.MoveOverrides != null && this.MoveOverrides.Count > 0)
		{
			this._target.ActorAnimControl.AddMoveOverrides(this.MoveOverrides);
		}
		if (this.PlayAnimState)
		{
			// AnimStateIndex is an index into ActorAnimationControl.ANIM_STATES.
			this._target.ActorAnimControl.Play(ActorAnimationControl.ANIM_STATES[this.AnimStateIndex], string.Empty, null);
		}
		if (this.PlaySequence && this.Sequence != null)
		{
			SuperCamManager.PlaySequence(this.Sequence.name, null);
		}
	}

	public void Stop()
	{
		if (this._target == null)
		{
			return;
		}
		if (this._target.ActorAnimControl == null)
		{
			Debug.LogError(string.Format("Could not play actor cinematic {0} because actor animation control is null.", this.ID));
			return;
		}
		// Stop removes whatever MoveOverrides holds at this point, so it matches Play only if the
		// list and OverrideMove are unchanged between the two calls.
		if (this.OverrideMove && this.MoveOverrides != null && this.MoveOverrides.Count > 0)
		{
			this._target.ActorAnimControl.RemoveMoveOverrides(this.MoveOverrides);
		}
	}

	public bool Render()
	{
		return false;
	}
}
