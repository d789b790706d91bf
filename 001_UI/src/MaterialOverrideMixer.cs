using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/*
 Instances the materials that this component is overriding.  The instances can then be modified by many 
 sources and then have the fake superposition method applied.
 */

[ExecuteInEditMode]
public class MaterialOverrideMixer : MonoBehaviour {
    /// <summary>
    /// Blend weight for the top override. Only the top track can set it through the Set* methods,
    /// and FadeToNormal also writes it directly while fading out.
    /// </summary>
    public float     OverrideMix;
    /// <summary>
    /// Sample position passed to the override's gradients each frame. The same top-of-stack rule as
    /// OverrideMix applies.
    /// </summary>
    public float     NormalizedTime;
    public Material[]    OverrideMaterials;    // Original override material instance that will be rendered.

    public const string kEditorModePrefName = "_MaterialOverrideMixer_EditorMode";

    //  **********************************************************
    //  Private.

    private MaterialProperties[]     OriginalProperties;
    public Renderer    ThisRenderer;

    private MaterialProperties result;

    /// <summary>
    /// The fade-in clock uses realtimeSinceStartup, so it keeps running while Time.timeScale is
    /// zero or slowed.
    /// </summary>
    private float fadeInSecondsElapsed;
    private float lastTime;
    private const float kFadeInSeconds = 1.0f;

	// Call this instead of constructing lists literally to prevent List being null in inspector.
	[System.NonSerialized]
    public List<KeyValuePair<FXMaterialTrack, MaterialProperties>> OverridePropertyRegistry = new List<KeyValuePair<FXMaterialTrack, MaterialProperties>>();

    bool copyOriginalPropertiesNextFrame = true;
	
    WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
    
    // Initialize the override materials and the start properties.
    void Init() {
        // Clear one if there's clean garbage around.
        if(NeedsCleanUp()) {
           
            var transform = gameObject.transform;
            var hierarchy = GetHierarchy(transform);

            CleanUp();
        }

		if( ThisRenderer == null) {
	        ThisRenderer = GetComponent<Renderer>();
		}

        if(ThisRenderer != null) {
            // Renderer.materials returns per-renderer material instances and assigns them back.
            // Writes below therefore reach only this renderer, not the shared assets.
            OverrideMaterials = InstanceMaterialsInRenderer(ThisRenderer);
    
            // One snapshot per material slot, taken before any override is written. Evaluate
            // blends from these values and restores them later.
            OriginalProperties = new MaterialProperties[OverrideMaterials.Length];
            
            for(int ii = 0; ii < OverrideMaterials.Length; ii++) {
                
                OriginalProperties[ii] = new MaterialProperties();
                
                OriginalProperties[ii].CopyFromMaterial( OverrideMaterials[ii] );
            }
        }

        result = new MaterialProperties();

		if( OverridePropertyRegistry == null ) {
			OverridePropertyRegistry = new List<KeyValuePair<FXMaterialTrack, MaterialProperties>>();
		}

		// Arms one restore pass for the first Evaluate that finds the registry empty.
		copyOriginalPropertiesNextFrame = true;
    }
    
    // Duplicates all of the materials in the renderer and adds 'Instance' to name...returns the same list of instanced materials
    // that the renderer's material property now holds.  Creates new material instances and rebinds them to the renderer.
    Material[] InstanceMaterialsInRenderer(Renderer renderer) {
        var materials = renderer.materials;
        
        // Name these so we know that they're instances.
        for(int ii = 0; ii < materials.Length; ii++) {
            materials[ii].name += " Instance";
        }

        return materials;
    }

    bool NeedsCleanUp() {
        // The copy string will be present on the first material.
        if(OverrideMaterials != null && OverrideMaterials.Length > 0 && OverrideMaterials[0].name != null && OverrideMaterials[0].name.Contains("Copy")) {
            return true;
        }
        return false;
    }

    // When the editor spawns stuff everyone clones materials all over the place, make sure to drop references to cloned materials if they're left behind.
    void CleanUp() {
        OverrideMaterials = null;
    }

    // This way we can call immediately from right before we need it to fade in.
    void SetupFadeIn() {
        fadeInSecondsElapsed = 0.0f;
        lastTime = Time.realtimeSinceStartup;
    }

    // Blends from the original material properties to the Effect provided.
    public void Evaluate() {
		if( OriginalProperties != null && OverrideMaterials != null ) {
			if( OriginalProperties.Length != OverrideMaterials.Length ) {

			}

			// Only the topmost override is blended. Entries beneath it have no effect until
			// everything above them is unregistered.
			if( OverridePropertyRegistry.Count > 0 ) {
				MaterialProperties newOverrideProperties = OverridePropertyRegistry[OverridePropertyRegistry.Count - 1].Value;
	            
				float mix = OverrideMix;
				if(fadeInSecondsElapsed < kFadeInSeconds) {
					fadeInSecondsElapsed += Time.realtimeSinceStartup - lastTime;
					fadeInSecondsElapsed = Mathf.Min(fadeInSecondsElapsed, kFadeInSeconds);
					lastTime = Time.realtimeSinceStartup;
					// Quadratic ease-in. With kFadeInSeconds at 1 and 0.5 s elapsed, mix is
					// OverrideMix * 0.25. Once 1 s has passed, mix equals OverrideMix and this
					// branch stops running.
					mix = OverrideMix * ( (fadeInSecondsElapsed * fadeInSecondsElapsed) / kFadeInSeconds);
				}

				for(int ii = 0; ii < OriginalProperties.Length; ii++) {
					// result is a single scratch object shared by all slots. It must be copied out
					// before the next slot overwrites it.
					OriginalProperties[ii].LerpTo(ref result, newOverrideProperties, mix, NormalizedTime);
					result.CopyToMaterial(OverrideMaterials[ii]);
				}

				// While overrides are active, this keeps one restore pending for when the registry
				// empties.
				copyOriginalPropertiesNextFrame = true;
	        }
			// If the previous overide property registry count was more than 0 then copy them back because the original materials got destroyed.
			else if( copyOriginalPropertiesNextFrame ) {
				// Used because the original materials may have been manipulated after this component started.
				for(int ii = 0; ii < OriginalProperties.Length; ii++) {
					// The snapshot is written back once and the flag is then cleared. Later edits
					// to these materials by other code are not overwritten every frame.
					OriginalProperties[ii].CopyToMaterial(OverrideMaterials[ii]);
				}

				copyOriginalPropertiesNextFrame = false;
			}
        }
    }

    // Track and normalizedTime are used to make sure that the correct track is modifying the time or mix.
    
    public void SetOverrideMix( FXMaterialTrack track, float mix ) {
        // Calls from any track other than the top one are ignored, so a buried track cannot drive
        // the visible blend.
        if( OverridePropertyRegistry != null && OverridePropertyRegistry.Count > 0 &&  OverridePropertyRegistry[ OverridePropertyRegistry.Count - 1 ].Key == track ) {
            OverrideMix = mix;
        }
    }

    public void SetNormalizedTime( FXMaterialTrack track, float time ) {
        if( OverridePropertyRegistry != null && OverridePropertyRegistry.Count > 0 && OverridePropertyRegistry[ OverridePropertyRegistry.Count - 1 ].Key == track ) {
            NormalizedTime = time;
        }
    }

    public void SetOverrideMixAndNormalizedTime( FXMaterialTrack track, float mix, float time ) {
        if( OverridePropertyRegistry != null && OverridePropertyRegistry.Count > 0 &&  OverridePropertyRegistry[ OverridePropertyRegistry.Count - 1 ].Key == track ) {
            NormalizedTime = time;
            OverrideMix = mix;
        }
    }

    // The registry gets built with stack semantics,  0 index is base, topmost index is on top.  If tracks override each other you can go one by one back to base using same semantics. 
    public void RegisterNewOverride( FXMaterialTrack track, MaterialProperties props ) {
        // KeyValuePair is a struct, so Remove later matches any entry with an equal track and
        // props, not this particular instance.
        var kvp = new KeyValuePair<FXMaterialTrack, MaterialProperties>( track, props );

		// When deserializing the list will be null even though there's initialization since Unity skips c# constructors during deserialization.
		if( OverridePropertyRegistry == null ) {
			OverridePropertyRegistry = new List< KeyValuePair<FXMaterialTrack, MaterialProperties> >();
		}

        // Duplicate registrations stack as separate entries, and each needs its own unregister
        // call.
        OverridePropertyRegistry.Add(kvp);
    }
    
    // Can fade the values back for some number of seconds if unregistering, or can go back to the previous item in the stack.
    public void UnregisterOverride( FXMaterialTrack track, MaterialProperties props, float seconds = 0.0f ) {

        // If we've been destroyed then null will be returned when we try to access this object, so check for just such a bail out chance.
        if(this == null) {
            return;
        }

        var kvp = new KeyValuePair<FXMaterialTrack, MaterialProperties>(track, props);

		if( OverridePropertyRegistry == null ) {
			OverridePropertyRegistry = new List< KeyValuePair<FXMaterialTrack, MaterialProperties> >();
		}
		else if( OverridePropertyRegistry.Count > 0 ) {
			// Check if there are more than one before removing, thus leaving the base case when we want to fade back to normal.
	        if(seconds != 0.0f && OverridePropertyRegistry.Count == 1) {

	            // A coroutine cannot be started on an inactive object, so in that case the entry
	            // is dropped at once instead.
	            if(gameObject != null && gameObject.activeInHierarchy) {
	                StartCoroutine(FadeToNormal(kvp, seconds));
	            }
	            else {
	                OverridePropertyRegistry.Remove(kvp);
	            }
	        }
	        else {
	            var prevTopPair = OverridePropertyRegistry[ OverridePropertyRegistry.Count - 1 ];
	            OverridePropertyRegistry.Remove(kvp);
	            // Fade in again only when the removed entry was the visible top and another
	            // override is now exposed beneath it.
	            if( OverridePropertyRegistry.Count > 0  && track == prevTopPair.Key && props == prevTopPair.Value && null != gameObject && gameObject.activeInHierarchy ) {
	                SetupFadeIn();
	            }
	        }
		}

	}

    // Slowly fades the values back to normal and then removes itself from the registry...only allow fades when the registry is empty.....make a global fade back pool if things get complicated.
    IEnumerator FadeToNormal( KeyValuePair<FXMaterialTrack, MaterialProperties> pair, float seconds ) {
        float timeStarted = Time.realtimeSinceStartup;
        float timeElapsed = Time.realtimeSinceStartup - timeStarted;
        // With seconds at 2 and 0.5 s elapsed, percentLeft is 0.75. It falls from 1 toward 0 and
        // is used directly as OverrideMix.
        float percentLeft = (seconds - timeElapsed) / seconds;

        while(timeElapsed < seconds) {
            
            // Pushing a newer override during the fade ends the loop early, but this pair is still
            // removed below.
            if(OverridePropertyRegistry.Count > 1) {
                break;
            }
            
            OverrideMix = percentLeft;

            // Yields to the end of the frame, so the next Update reads the new mix.
            yield return waitForEndOfFrame;

            timeElapsed = Time.realtimeSinceStartup - timeStarted;
            percentLeft = (seconds - timeElapsed) / seconds;
        }

		if( OverridePropertyRegistry != null ) {
			OverridePropertyRegistry.Remove(pair);
		}
    }
    
    // Use this for testing inisde the editor.
    public void Start() {
        Init();
    }

    // Editor debug button.
    public void StartTest() {
        Init();
    }

    // Editor debug button.
    public void StopTest() {
        CleanUp();
    }

    public void Update() {
        Evaluate();
    }

    void OnDestroy() {
        CleanUp();
    }

    // Gets the game object and all its parents to write to a string.
    string GetHierarchy(Transform transform) {
        var currentTransform = transform;
        var hierarchy = string.Empty;

        // Builds a root-first path with a trailing slash, for example "Root/Child/Leaf/".
        while(currentTransform.parent != null) {
            hierarchy = currentTransform.name +  "/" + hierarchy;
            currentTransform = currentTransform.parent;
        }

        return currentTransform.name + "/" + hierarchy;
    }

    void KillSelf() {
        Destroy(this);
    }
}
