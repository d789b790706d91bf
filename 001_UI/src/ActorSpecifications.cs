/*
 * Holds per-actor inspector settings for intros, victory and loss moves, death fade timing and
 * cinematics, plus one query over the cinematic list.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActorSpecifications : MonoBehaviour
{
	public string VictoryMove;
	public string LossMove;
	public bool HasBattleIntro;
	public bool UseUniqueSequenceForIntro;
	public string UniqueIntroSequence;
	public string UniqueIntroMove;
	public bool HasFightStartTaunt;
	public float IntroUIDelay;
	public string UniqueReviveSequence;
	public bool HasIdleTimeout;
	/// <summary>
	/// Initialised here so that a fresh component starts with an empty list rather than null.
	/// </summary>
	public List<ActorCinematic> Cinematics = new List<ActorCinematic>();
	public bool RunToStartingPosition = true;
	public bool UseDeathFadeOut = true;
	public bool HasIntroECFX = true;
	public float DeathFadeOutTime = 2.37f;
	public float DeathFadeOutDist = 5.0f;
	public float DeathFadeOutMoveTime = 1.0f;
	public float DeathFadeInMoveTime = 1.0f;
	public string EffortOverride = string.Empty;
	public bool UseTargetReticle = true;
	
	/// <summary>
	/// Scans in order and returns true at the first non-null cinematic that accepts this id and
	/// level; null entries are skipped, and an empty list returns false.
	/// </summary>
	public bool CanPlayCinematic( string id, string lvl ) {
		for( int i = 0; i < Cinematics.Count; ++i ) {
			if( Cinematics[i] == null ) continue;
			if( Cinematics[i].CanPlay( id, lvl ) == false ) continue;
			return true;
		}
		return false;
	}
	
	public void Render() {}
}
