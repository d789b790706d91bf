using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Applies the active RenderProfile to quality level, shader keywords, cameras, scene objects and
/// resolution. Awake stores this as the static instance, so the last one awakened wins.
/// </summary>
public class RenderManager : MonoBehaviour
{

	public enum ParticleDetail
	{
		PARTICLEDETAIL_HIGH, 
		PARTICLEDETAIL_MEDIUM, 
		PARTICLEDETAIL_LOW, 
		PARTICLEDETAIL_IGNORE
	}

	private static RenderManager _instance;
	public int originalScreenWidth;
	public int originalScreenHeight;
	public float originalAspectRatio;
	bool changeResolution;
	int desiredScreenWidth;
	int desiredScreenHeight;
	const float kAspectRatio_16x9 = 1.7777778f;
	const float kAspectRatio_16x10 = 1.6f;
	/// <summary>
	/// Holds the same value as the 16x10 constant; none of the aspect constants are read in this
	/// class.
	/// </summary>
	const float kAspectRatio_4x3 = 1.6f;
	const float kMaxVerticalLines = 1080f;
	/// <summary>
	/// Static, so it outlives a scene load; Awake resets it, so each new instance runs Setup again.
	/// </summary>
	private static bool setupComplete = false;

	//-----------------------------------------------------------------------
	// Static Reference to our instance of this class
	//-----------------------------------------------------------------------
	public static RenderManager Instance
	{
		get
		{
			return _instance;
		}
	}

	//-----------------------------------------------------------------------
	public void ChangeResolution(int w, int h)
	{
		desiredScreenWidth = w;
		desiredScreenHeight = h;
		// Only queued here; Update applies it on the next frame, and a second call before then
		// replaces the first.
		changeResolution = true;
	}
	
	private static RenderProfileManager rpm;
	
	public static ParticleDetail particleDetail = ParticleDetail.PARTICLEDETAIL_IGNORE;
	
	/// <summary>
	/// Reading this with no server profile yet builds a BestGuess profile and stores it, which also
	/// ends the wait loop in Setup.
	/// </summary>
	public RenderProfile ActiveProfile {
		get {
			if (rpm.ServerProfile == null) {
				rpm.ServerProfile = new RenderProfile();
				rpm.ServerProfile.BestGuess();
			}
			return rpm.ServerProfile;
		}
		set {
			rpm.ServerProfile = value;
		}
	}

	private static GameObject alphasGeoGroup;
	
	private static GameObject proFlareObject;

    public void Awake()
	{
		_instance = this;
		setupComplete = false;
		
		originalScreenWidth = Screen.width;
		originalScreenHeight = Screen.height;
		// Captured once in Awake, before any resolution change, so CapResolution always scales
		// from the native size and never shrinks cumulatively.
		originalAspectRatio = ((float)Screen.width) / ((float)Screen.height);
		
		changeResolution = false;
		
		rpm = gameObject.GetComponent<RenderProfileManager>();
		if (rpm == null) {
			rpm = gameObject.AddComponent<RenderProfileManager>();
		}
		StartCoroutine(Setup());
	}

    public void Update()
	{
		if (changeResolution) {
			changeResolution = false;
			// Always requests full screen, whatever the current mode is.
			Screen.SetResolution( desiredScreenWidth, desiredScreenHeight, true );
		}
	}

    public void CapResolution(float height)
	{
		// make sure we're not exceeding the max resolution for this particular hardware
		int vertLines = Mathf.CeilToInt(height);
		// Only lowers resolution: a cap at or above the native height does nothing, so
		// OriginalResolution is the only way back up.
		if (vertLines < originalScreenHeight) {
			
			// Width keeps the native aspect, e.g. 720 lines on a 2436x1125 screen gives ceil(720 *
			// 2.1653) = 1559 columns.
			int horzLines = Mathf.CeilToInt(height * originalAspectRatio);
			ChangeResolution(horzLines, vertLines);
		}
	}

    public void OriginalResolution()
	{
		ChangeResolution(originalScreenWidth, originalScreenHeight);
	}

    public void OnLevelWasLoaded(int level)
	{
		// The cached group belongs to the previous scene; it is looked up again by name and stays
		// null if the new scene has no "Alphas" object.
		alphasGeoGroup = null;
		alphasGeoGroup = GameObject.Find("Alphas");
	}

			
	//-----------------------------------------------------------------------
	/// <summary>
	/// Sets up any newly added cameras to the current scene to use the parameters
	/// set in the desired RenderProfile.
	/// </summary>
	//-----------------------------------------------------------------------
	public static void SetupAnyCameraFromServerProfile(bool sceneChange)
	{
		if ((rpm != null) && (rpm.ServerProfile != null))
		{
			SetupAnyCameraFromRenderProfile(rpm.ServerProfile, sceneChange);
		}
	}

	//-----------------------------------------------------------------------
	/// <summary>
	/// Sets up any newly added cameras to the current scene to use the parameters
	/// set in the desired RenderProfile.
	/// </summary>
	//-----------------------------------------------------------------------
	public static void SetupAnyCameraFromRenderProfile(RenderProfile profile, bool sceneChange)
	{
        // Only cameras carrying a PostEffectsController are configured; others are left untouched.
        foreach (Camera cam in Camera.allCameras)
        {
			PostEffectsController proFX = cam.gameObject.GetComponent<PostEffectsController>();
			if (proFX) {
				if ((cam.transform.parent!= null) && (cam.transform.parent.name.Equals("PVPChestCam(Clone)"))) {
					// Don't worry about the special PVP chest camera clone
					continue;
				}
				// sceneChange decides whether the flare object is searched for again or the cached
				// one is reused.
				SetupCameraFromRenderProfile(cam, profile, sceneChange);
			} 
		}
	}

    /// <summary>
    /// Waits for the profile, lets the PlayerPrefs choice replace it, then applies quality, shaders
    /// and resolution in that order.
    /// </summary>
    public IEnumerator Setup()
	{
		if (setupComplete) {
			yield break;
		}

		// wait for Render Profile Manager to finish grabbing info from the server
		while (rpm.ServerProfile == null) {
			// Polls once per frame; it never times out, so setup stalls until something assigns
			// ServerProfile.
			yield return new WaitForEndOfFrame();
		}
		
		// override the server profile if there is one in PlayerPrefs (from our GFX setting dropdown in settings)
		RenderProfile testProfile = PlayerGFXLevel.GetProfileFromPlayerPrefs();
		if (testProfile != null) {
			rpm.ServerProfile = testProfile;
		}
		SetQualityLevelByName(rpm.ServerProfile.system_quality);
		SetupShadersFromRenderProfile(rpm.ServerProfile);
		SetupResolutionFromRenderProfile(rpm.ServerProfile);

		// log for debugging
		Fabric.Crashlytics.Crashlytics.SetKeyValue("Render Profile", rpm.ServerProfile._id);

		setupComplete = true;
	}
	
	//-----------------------------------------------------------------------
	/// <summary>
	/// Setups up the resolution by calling fewer lines vertically from
	/// the current screen resolution.
	/// </summary>
	//-----------------------------------------------------------------------
	public static void SetupResolutionFromRenderProfile(RenderProfile profile)
	{
		int requestedHeight = 0;
		// A non-numeric or empty screen_height counts as 0, which means the 1080-line default cap.
		if (!int.TryParse(profile.screen_height, out requestedHeight)) {
			requestedHeight = 0;
		}
		
		if (requestedHeight != 0) {
			// Needs Instance, so this must run after a RenderManager has awakened.
			Instance.CapResolution(requestedHeight);
		} else {
			// by default, we're going to cap ourselves at 1080p
			Instance.CapResolution(kMaxVerticalLines);
		}
	}

	/// <summary>
	/// Setups the camera from a RenderProfile instance.
	/// </summary>
	/// <param name="c">Camera c.</param>
	/// <param name="profile">Profile.</param>
	public static void SetupCameraFromRenderProfile(Camera c, RenderProfile profile, bool sceneChange)
	{
		
		// we only need to do this whenever a scene change happens
		if (sceneChange) {
			// Searched for under the camera object on scene change and cached in a static shared
			// by all cameras, so the last camera searched decides which object is cached.
			proFlareObject = BELNEZA.Keystone.Utils.FindGameObject("ProFlareSetup", c.gameObject, false);
			// An object already inactive when found is left off, so a scene that disables the
			// flare keeps it off.
			if ((proFlareObject != null) && proFlareObject.activeSelf) {
				proFlareObject.SetActive(profile.fx_flare);
			}
		} else {
			// we've cached off the ProFlareObject for this scene, so just set its active state
			if (proFlareObject != null) {
				// Between scene changes the cached object is switched either way, including back
				// on.
				proFlareObject.SetActive(profile.fx_flare);
			}
		}
		
		// Get the pro script that applies our post fx
		PostEffectsController proFX = c.GetComponent<PostEffectsController>();
		
		// if we null this watcher that means we are viewing some kind of
		// environment in Unity and we aren't testing any of this code, so we
		// don't need to care
		if (proFX != null)	{
			// set our post fx settings
			proFX.enableBloom = profile.postfx_bloom;
			proFX.enableVignette = profile.postfx_vignette;
			proFX.enableDistortion = profile.postfx_distortion;
			
			//we want to output this value no matter what we're enabling
			proFX.enableShadows = profile.postfx_shadows;
			// Keyword set globally, so the last camera configured decides it for every shader.
			SetShaderKeyword("SHADOWS_ON", profile.postfx_shadows);
			
			// force the script to recalculate whether it is being used
			proFX.enabled = proFX.IsUsed;
		}
	}
	
	//-----------------------------------------------------------------------
	/// <summary>
	/// Setups the shaders from render profile through the use of keywords.
	/// </summary>
	/// <param name="profile">Profile.</param>
	//-----------------------------------------------------------------------
	public static void SetupShadersFromRenderProfile(RenderProfile profile)
	{
		// CHARACTER FLAGS
		SetShaderKeyword("SHADOWS_ON", profile.postfx_shadows);
		SetShaderKeyword("CHR_REFLECTION_OFF", !profile.character_reflections);
		SetShaderKeyword("CHR_FRESNEL_OFF", !profile.character_fresnel);
		SetShaderKeyword("CHR_SPECULAR_OFF", !profile.character_specular);
		SetShaderKeyword("CHR_EMISSIVE_OFF", !profile.character_emissive);
		SetShaderKeyword("CHR_NORMALMAP_OFF", !profile.character_normalmap);
		
		// ENVIRONMENT FLAGS
		SetShaderKeyword("ENV_REFLECTION_OFF", !profile.enviro_reflections);
		SetShaderKeyword("ENV_FRESNEL_OFF", !profile.enviro_fresnel);
		SetShaderKeyword("ENV_SPECULAR_OFF", !profile.enviro_specular);
		SetShaderKeyword("ENV_EMISSIVE_OFF", !profile.enviro_emissive);
		SetShaderKeyword("ENV_NORMALMAP_OFF", !profile.enviro_normalmap);
		SetShaderKeyword("ENV_FOG_OFF", !profile.enviro_fog);
		SetShaderKeyword("ENV_VERTEX_ANIMATION_OFF", !profile.enviro_vertex_animation);

		// Comparison is case-sensitive; unknown values, including "Off" from the debug cycler,
		// fall back to LOW, so IGNORE is only the value before the first setup.
		switch (profile.fx_particles) {
		case "High":
			particleDetail = ParticleDetail.PARTICLEDETAIL_HIGH;break;
		case "Medium":
			particleDetail = ParticleDetail.PARTICLEDETAIL_MEDIUM;break;
		case "Low":
			particleDetail = ParticleDetail.PARTICLEDETAIL_LOW;break;
		default:
			particleDetail = ParticleDetail.PARTICLEDETAIL_LOW;break;
		}
	}

	//-----------------------------------------------------------------------
	/// <summary>
	/// Sets up the scene from the current render profile.
	/// </summary>
	//-----------------------------------------------------------------------
	public static void SetupSceneFromServerProfile()
	{
		if ((rpm != null) && (rpm.ServerProfile != null))
		{
			SetupSceneFromRenderProfile(rpm.ServerProfile);
		}
	}
	
	//-----------------------------------------------------------------------
	/// <summary>
	/// Sets up the scene from a given render profile.  This is how we should
	/// be turning on and off "Collisions" and "Alphas" sets in our maps.
	/// 
	/// For right now our only speced option is the enviro_detail option, so
	/// we can just turn off and on the alphas set (which removes a large number
	/// of grass blades on many of our maps).
	/// </summary>
	//-----------------------------------------------------------------------
	public static void SetupSceneFromRenderProfile(RenderProfile profile)
	{
		if (alphasGeoGroup != null) {
			// Any value other than exactly "Low" keeps the group active, including "Off" and the
			// "Medium\t" value set by High.
			alphasGeoGroup.SetActive(profile.enviro_detail != "Low");
		}
	}
	
	//-----------------------------------------------------------------------
	/// <summary>
	/// Sets the global quality level by name.  Valid names are setup in
	/// the Quality Settings of the Unity Editor.
	/// </summary>
	/// <param name="name">Name.</param>
	//-----------------------------------------------------------------------
	public static void SetQualityLevelByName(string name)
	{
		string[] names = QualitySettings.names;
		// Index 3 is used when the name is not found; this assumes at least four quality levels
		// exist.
		int newLevel = 3;
		int i = 0;
		for (; i < names.Length; ++i) {
			if (names[i] == name) {
				newLevel = i;
				break;
			}
		}
		
		// The second argument applies expensive changes such as antialiasing immediately.
		QualitySettings.SetQualityLevel(newLevel, true);
	}
	
	/// <summary>
	/// Sets the shader keyword.
	/// </summary>
	/// <param name="keyword">Keyword.</param>
	/// <param name="on">If set to <c>true</c> on.</param>
	public static void SetShaderKeyword(string keyword, bool on)
	{
		if(on) {
			Shader.EnableKeyword(keyword);
		} else {
			Shader.DisableKeyword(keyword);
		}
	}
}
