/*
 * Produces the render profile the game runs with and exposes it as ServerProfile; RenderManager
 * waits for that field to be non-null before it applies quality, shaders and resolution. Depending
 * on the static gfxQualitySetting, GetServerProfile either sends a description of the device to
 * the user service or builds a local Highest or Lowest preset. The class also keeps a list of
 * profiles that can be searched by id. It has an immediate-mode GUI that edits a profile with
 * coloured buttons and, whenever anything is clicked, reapplies the profile at once through
 * RenderManager's shader, camera and scene setup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class RenderProfileManager : MonoBehaviour
{
	/// <summary>
	/// SERVER is 0, so the static gfxQualitySetting starts on the server path unless something sets
	/// it. NUM_SETTINGS is a count, not a case that GetServerProfile handles.
	/// </summary>
	public enum GFXQualitySetting {
			SERVER = 0, 
		 	HIGHEST,
			LOWEST,
			NUM_SETTINGS
	}
	
	public class RenderingProfileWrapper
	{
		/// <summary>
		/// Container for a JSON object of the form {"profiles": [...]}.
		/// </summary>
		[ JsonProperty( "profiles" ) ] public List<RenderProfile> profiles = null;
	}

	public static GFXQualitySetting gfxQualitySetting;
	
	/// <summary>
	/// Searched by GetProfile; the list starts empty.
	/// </summary>
	public List<RenderProfile> profiles = new List<RenderProfile>();
	// Singleton pattern
	static RenderProfileManager _instance = null;

	/// <summary>
	/// RenderManager reads and writes this field directly. It stays null until GetServerProfile or
	/// RenderManager.ActiveProfile fills it, and RenderManager.Setup waits on it.
	/// </summary>
	public RenderProfile ServerProfile;
	
	//Singleton pattern
  	public static RenderProfileManager Instance
	{
	 	get
		{	// We could actually create instance here if we wanted
			return _instance;
		}
	}

	/// <summary>
	/// Each new instance replaces the static reference, so Instance returns the last one to wake.
	/// RenderManager.Awake adds this component to its own GameObject when none is there.
	/// </summary>
	private void Awake()
	{
		// Set our singleton reference if it lost it, for some reason
		_instance = this;
	}

	public void GetServerProfile(Action cb)
	{
		// In BattleSim mode this returns before ServerProfile is set and without calling cb.
		if (Setup.LoadBattleSim) {
			return;	// can't use BELNEZA drawer stuff in BattleSim mode
		}
		switch (gfxQualitySetting) {
		case GFXQualitySetting.SERVER:
			// grab our hardware specs to ensure that we serve up the correct graphics configs
			HardwareScreenMetrics hardwareMetrics = new HardwareScreenMetrics();
			// Device description sent to the server. Pixels is the product of the two static
			// screen dimensions.
			BELNEZA.Client.Model.DeviceConfig deviceConfig = new BELNEZA.Client.Model.DeviceConfig();
			deviceConfig.Model = SystemInfo.deviceModel;
			deviceConfig.OS = SystemInfo.operatingSystem;
			deviceConfig.Ram = SystemInfo.systemMemorySize;
			deviceConfig.GPU = SystemInfo.graphicsDeviceName;
			deviceConfig.CPU = SystemInfo.processorType;
			deviceConfig.Pixels = HardwareScreenMetrics.WidthPixels * HardwareScreenMetrics.HeightPixels;
		
			BELNEZA.Client.ClientManager.Instance.UserService.GetServerProfile(
				deviceConfig,
				delegate(BELNEZA.Client.ResponseError err, RenderProfile data) {
				ServerProfile = data;
				// Newtonsoft serializes a null object as the text "null", so a missing profile is
				// replaced by a fresh one filled by BestGuess. This keeps ServerProfile non-null,
				// which RenderManager's wait loop needs.
				string profile = JsonConvert.SerializeObject(data);
				if (profile == "null" || string.IsNullOrEmpty(profile)) {	// BELNEZA sometimes returns "null" as a string, seems the deserializer doesn't give a null object for the profile
					ServerProfile = new RenderProfile();	// create a blank profile then!
					ServerProfile.BestGuess();	// default to a best guess if server profile doesn't exist
				}
				// By this point ServerProfile holds either the server data or the best-guess
				// fallback.
				cb();
				return;
			} );
			break;
		case RenderProfileManager.GFXQualitySetting.HIGHEST:
			// Local presets are set immediately, with no server call.
			ServerProfile = new RenderProfile();
			ServerProfile.Highest();
			break;
		case RenderProfileManager.GFXQualitySetting.LOWEST:
			ServerProfile = new RenderProfile();
			ServerProfile.Lowest();
			break;
		}
	}
	
	/// <summary>
	/// Linear search that compares _id exactly and case-sensitively. The first match wins when ids
	/// repeat, and null is returned when none match.
	/// </summary>
	public RenderProfile GetProfile(string id)
	{
		for (int i = 0; i < profiles.Count; i++)
		{
			if (id == profiles[i]._id)
			{
				return profiles[i];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Overwrites the listed fields in place, so the profile must not be null. enviro_detail,
	/// screen_height and postfx_planar_reflections are left as they are.
	/// </summary>
	public static void InitRenderProfile(ref RenderProfile profile)	// mostly for IL2CPP, needs default state as well...
	{
		profile._id = "Highest (local)";
		profile.character_fresnel = true;
		profile.character_specular = true;
		profile.character_emissive = true;
		profile.character_normalmap = true;
		profile.character_vertex_features = true;
		profile.character_reflections = true;
		profile.enviro_reflections = true;
		profile.enviro_fresnel = true;
		profile.enviro_specular = true;
		profile.enviro_emissive = true;
		profile.enviro_normalmap = true;
		profile.enviro_fog = true;
		profile.enviro_vertex_features = true;
		profile.enviro_vertex_animation = true;
		profile.postfx_bloom = true;
		profile.postfx_vignette = true;
		profile.postfx_distortion = true;
		profile.postfx_shadows = false;
		profile.fx_flare = true;
		profile.ui_shader_level = "High";
		profile.fx_trails = "High";
		profile.fx_particles = "High";
		profile.system_quality = "Good";
	}

	/// <summary>
	/// Draws the buttons without horizontal grouping and without layout options.
	/// </summary>
	public static void DrawRenderProfile(RenderProfile profile) {
		DrawRenderProfile (profile, false);
	}

	/// <summary>
	/// Groups the buttons into horizontal rows and passes the options to every button.
	/// </summary>
	public static void DrawRenderProfile(RenderProfile profile, params GUILayoutOption[] options) {
		DrawRenderProfile (profile, true, options);
	}

	//-----------------------------------------------------------------------
	/// <summary>
	/// Draws out render profile in GUILayout.
	/// </summary>
	//-----------------------------------------------------------------------
	public static void DrawRenderProfile(RenderProfile profile, bool horizontalGrouping, params GUILayoutOption[] options)
	{
		// Cleared first so that the check at the end reacts only to clicks made during this call.
		GUI.changed = false;
		if (horizontalGrouping) GUILayout.BeginHorizontal();
		profile.character_fresnel 			= ToggleWrapper( "character_fresnel", profile.character_fresnel, options );
		profile.character_specular 			= ToggleWrapper( "character_specular", profile.character_specular, options );
		profile.character_emissive 			= ToggleWrapper( "character_emissive", profile.character_emissive, options );
		if (horizontalGrouping) GUILayout.EndHorizontal();

		if (horizontalGrouping) GUILayout.BeginHorizontal();
		profile.character_reflections 		= ToggleWrapper( "character_reflections", profile.character_reflections, options );
		profile.character_normalmap 		= ToggleWrapper( "character_normalmap", profile.character_normalmap, options );
		profile.character_vertex_features 	= ToggleWrapper( "character_vertex_features", profile.character_vertex_features, options );
		if (horizontalGrouping) GUILayout.EndHorizontal();

		GUILayout.Space(5);
		
		if (horizontalGrouping) GUILayout.BeginHorizontal();
		profile.enviro_fresnel 			= ToggleWrapper( "enviro_fresnel", profile.enviro_fresnel, options );
		profile.enviro_specular 		= ToggleWrapper( "enviro_specular", profile.enviro_specular, options );
		profile.enviro_emissive 		= ToggleWrapper( "enviro_emissive", profile.enviro_emissive, options );
		if (horizontalGrouping) GUILayout.EndHorizontal();

		if (horizontalGrouping) GUILayout.BeginHorizontal();
		profile.enviro_reflections 		= ToggleWrapper( "enviro_reflections", profile.enviro_reflections, options );
		profile.enviro_normalmap 		= ToggleWrapper( "enviro_normalmap", profile.enviro_normalmap, options );
		profile.enviro_vertex_features 	= ToggleWrapper( "enviro_vertex_features", profile.enviro_vertex_features, options );
		if (horizontalGrouping) GUILayout.EndHorizontal();

		if (horizontalGrouping) GUILayout.BeginHorizontal();
		profile.enviro_vertex_animation = ToggleWrapper( "enviro_vertex_animation", profile.enviro_vertex_animation, options );
		profile.enviro_fog 				= ToggleWrapper( "enviro_fog", profile.enviro_fog, options );
		// Text detail levels cycle through LodWrapper instead of switching on and off.
		profile.enviro_detail 			= LodWrapper( "enviro_detail", profile.enviro_detail, options );
		if (horizontalGrouping) GUILayout.EndHorizontal();

		GUILayout.Space(5);
		
		if (horizontalGrouping) GUILayout.BeginHorizontal();
		profile.postfx_bloom 			= ToggleWrapper( "postfx_bloom", profile.postfx_bloom, options );
		profile.postfx_vignette 		= ToggleWrapper( "postfx_vignette", profile.postfx_vignette, options );
		profile.postfx_distortion		= ToggleWrapper( "postfx_distortion", profile.postfx_distortion, options );
		if (horizontalGrouping) GUILayout.EndHorizontal();

		if (horizontalGrouping) GUILayout.BeginHorizontal();
		profile.postfx_shadows 			= ToggleWrapper( "postfx_shadows", profile.postfx_shadows, options );
		profile.postfx_planar_reflections	= ToggleWrapper( "postfx_planar_reflections", profile.postfx_planar_reflections, options );
		// Changes QualitySettings.antiAliasing directly; the value is not stored in the profile.
		FSAAWrapper( "FSAA", options );
		if (horizontalGrouping) GUILayout.EndHorizontal();
		
		GUILayout.Space(5);
		
		if (horizontalGrouping) GUILayout.BeginHorizontal();
		// A global render flag edited next to the profile. Clicking it also counts as a change, so
		// the profile is reapplied.
		RenderGlobals.Instance.BlitShadowsOnly = ToggleWrapper( "Blit Shadows Only", RenderGlobals.Instance.BlitShadowsOnly, options );
		if (horizontalGrouping) GUILayout.EndHorizontal();
		
		if (horizontalGrouping) GUILayout.BeginHorizontal();
		profile.ui_shader_level 	= LodWrapper( "ui_shader_level", profile.ui_shader_level, options );
		if (horizontalGrouping) GUILayout.EndHorizontal();
		
		GUILayout.Space(5);
		
		if (horizontalGrouping) GUILayout.BeginHorizontal();
		profile.fx_flare 			= ToggleWrapper( "fx_flare", profile.fx_flare, options );
		profile.fx_particles 		= LodWrapper( "fx_particles", profile.fx_particles, options );
		profile.fx_trails 			= LodWrapper( "fx_trails", profile.fx_trails, options );
		if (horizontalGrouping) GUILayout.EndHorizontal();

		// dirty the shader if we change anything
		if (GUI.changed)
		{
			// Reapplies in this order: shader keywords and particle detail first, then every
			// camera that has a PostEffectsController, then the Alphas group. The cameras get
			// sceneChange false, so only the flare object already cached is touched.
			RenderManager.SetupShadersFromRenderProfile(profile);
			RenderManager.SetupAnyCameraFromRenderProfile(profile, false);
			RenderManager.SetupSceneFromRenderProfile(profile);
		}
	}
	
	//-----------------------------------------------------------------------
	/// <summary>
	/// Simple on/off toggle wrapper.  Eventually a toggle wrapper class might
	/// be good.
	/// </summary>
	/// <param name="text">Text.</param>
	/// <param name="value">Value.</param>
	/// <param name="options">Options.</param>
	//-----------------------------------------------------------------------
	public static bool ToggleWrapper(string text, bool value, params GUILayoutOption[] options)
	{
		// Returns the flipped value when the button is clicked, and otherwise the value passed in.
		// GUI.color is restored so the tint does not carry over to later controls.
		Color lastColor = GUI.color;
		bool returnValue = value;
		if (value) {
			GUI.color = Color.green;
			if(GUILayout.Button(text + " ON", options)) {
				returnValue = false;
			}
		} else {
			GUI.color = Color.red;
			if (GUILayout.Button(text + " OFF", options)) {
				returnValue = true;
			}
		}
		GUI.color = lastColor;
		return returnValue;
	}
	
	//-----------------------------------------------------------------------
	/// <summary>
	/// LOD wrapper for cycling through levels of detail for the various
	/// text strings in the render profile.
	/// </summary>
	/// <returns>The wrapper.</returns>
	/// <param name="text">Text.</param>
	/// <param name="lod">Lod.</param>
	/// <param name="options">Options.</param>
	//-----------------------------------------------------------------------
	public static string LodWrapper(string text, string lod, params GUILayoutOption[] options)
	{
		Color lastColor = GUI.color;
		
		// Cycles Off, Low, Medium, High and back to Off, matching case-insensitively. Text that
		// matches none of these, such as the "Medium" plus tab set by RenderProfile.High, draws no
		// button and is returned unchanged. A null lod throws.
		if (lod.Equals("Off", StringComparison.OrdinalIgnoreCase)) {
			GUI.color = Color.gray;
			if (GUILayout.Button(text + ":" + lod, options)) {
				lod = "Low";
			}
		}
		else if (lod.Equals("Low", StringComparison.OrdinalIgnoreCase)) {
			GUI.color = Color.red;
			if(GUILayout.Button(text + ":" + lod, options)) {
				lod = "Medium";
			}
		}
		else if (lod.Equals("Medium", StringComparison.OrdinalIgnoreCase)) {
			GUI.color = Color.yellow;
			if(GUILayout.Button(text + ":" + lod, options)) {
				lod = "High";
			}
		}
		else if (lod.Equals("High", StringComparison.OrdinalIgnoreCase)) {
			GUI.color = Color.green;
			if(GUILayout.Button(text + ":" + lod, options)) {
				lod = "Off";
			}
		}
		
		GUI.color = lastColor;
		return lod;
	}

	public static void FSAAWrapper(string text, params GUILayoutOption[] options) {
		Color lastColor = GUI.color;

		string aaString;
		// Cycles through 0, 2 and 4 samples and back to 0. Any other antiAliasing value, such as
		// 8, draws no button.
		if (QualitySettings.antiAliasing == 0) {
			aaString = "Off";
			GUI.color = Color.gray;
			if (GUILayout.Button(text + ":" + aaString, options)) {
				QualitySettings.antiAliasing = 2;
			}
		} else if (QualitySettings.antiAliasing == 2) {
			aaString = "2x";
			GUI.color = Color.yellow;
			if(GUILayout.Button(text + ":" + aaString, options)) {
				QualitySettings.antiAliasing = 4;
			}
		} else if (QualitySettings.antiAliasing == 4) {
			aaString = "4x";
			GUI.color = Color.green;
			if(GUILayout.Button(text + ":" + aaString, options)) {
				QualitySettings.antiAliasing = 0;
			}
		}

		GUI.color = lastColor;
	}
}
