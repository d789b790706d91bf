/*
 * Defines the base every game mode derives from: an untyped Data object that each mode casts with
 * as to its own config type, coroutine hooks for loading, unloading and fading in and out, and a
 * plain OnReady callback.
 */
using System.Collections;
using UnityEngine;

public abstract class GameMode : MonoBehaviour {

    // ================================================================================================================
    // PUBLICS --------------------------------------------------------------------------------------------------------

    public object   Data;

	// ================================================================================================================
	// INTERFACE ------------------------------------------------------------------------------------------------------

	public abstract IEnumerator OnLoad();

	public abstract IEnumerator OnUnload();

    public abstract void OnReady();

	public abstract IEnumerator FadeIn();

	public abstract IEnumerator FadeOut();
}
