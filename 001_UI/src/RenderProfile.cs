/*
 * Holds one set of graphics switches and detail levels, which RenderManager turns into shader
 * keywords, camera post effects, quality level, particle detail, scene geometry visibility and a
 * screen height cap. The fields are public values serialized by Newtonsoft under their own names,
 * and their initializers describe a full-quality profile. The preset methods overwrite fields in
 * place. Low and High start from Lowest and Highest and then change a few fields. BestGuess picks
 * a preset from system memory and, in the middle memory range, from the number in an Apple GPU
 * name.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using JsonFx.Json;
using Newtonsoft.Json;

public class RenderProfile
{
	/// <summary>
	/// Looked up by RenderProfileManager.GetProfile and sent to Crashlytics by RenderManager.Setup.
	/// </summary>
	[ JsonProperty( "_id" ) ]				public string _id = string.Empty;
	// --- CHARACTERS ---
	[ JsonProperty( "character_fresnel" ) ]	public bool character_fresnel = true;
	[ JsonProperty( "character_specular" ) ]public bool character_specular = true;
	[ JsonProperty( "character_emissive" ) ]public bool character_emissive = true;
	[ JsonProperty( "character_normalmap" ) ]	public bool character_normalmap = true;
	[ JsonProperty( "character_vertex_features" ) ]	public bool character_vertex_features = true;
	[ JsonProperty( "character_reflections" ) ]public bool character_reflections = true;
	// --- ENVIRONMENT ---
	[ JsonProperty( "enviro_reflections" ) ]public bool enviro_reflections = true;
	[ JsonProperty( "enviro_fresnel" ) ]	public bool enviro_fresnel = true;
	[ JsonProperty( "enviro_specular" ) ]	public bool enviro_specular = true;
	[ JsonProperty( "enviro_emissive" ) ]	public bool enviro_emissive = true;
	[ JsonProperty( "enviro_normalmap" ) ]	public bool enviro_normalmap = true;
	[ JsonProperty( "enviro_fog" ) ]		public bool enviro_fog = true;
	[ JsonProperty( "enviro_vertex_features" ) ]	public bool enviro_vertex_features = true;
	[ JsonProperty( "enviro_vertex_animation" ) ]	public bool enviro_vertex_animation = true;
	/// <summary>
	/// RenderManager.SetupSceneFromRenderProfile hides the Alphas group only when this is exactly
	/// "Low"; any other text keeps the group active.
	/// </summary>
	[ JsonProperty( "enviro_detail" ) ]		public string enviro_detail = "High";
	// --- POST-PROCESSING ---
	[ JsonProperty( "postfx_bloom" ) ]		public bool postfx_bloom = true;
	[ JsonProperty( "postfx_vignette" ) ]	public bool postfx_vignette = true;
	[ JsonProperty( "postfx_distortion" ) ]	public bool postfx_distortion = true;
	[ JsonProperty( "postfx_shadows" ) ]	public bool postfx_shadows = false;
	/// <summary>
	/// No preset method assigns this, so applying a preset keeps whatever value the profile already
	/// had.
	/// </summary>
	[ JsonProperty( "postfx_planar_reflections" ) ]	public bool postfx_planar_reflections = false;
	// --- UI ---
	[ JsonProperty( "ui_shader_level" ) ]	public string ui_shader_level = "High";
	// ---MISC ---
	[ JsonProperty( "fx_trails" ) ]	public string fx_trails = "High";
	[ JsonProperty( "fx_flare" ) ]			public bool fx_flare = true;
	[ JsonProperty( "fx_particles" ) ]	public string fx_particles = "High";
	/// <summary>
	/// RenderManager.SetQualityLevelByName matches this exactly against QualitySettings.names; a
	/// name that is not found falls back to quality level 3.
	/// </summary>
	[ JsonProperty( "system_quality" ) ]    public string system_quality = "Fantastic";

	/// <summary>
	/// RenderManager parses this as an int. "0", or text that does not parse, means a cap at 1080
	/// lines. A cap only applies below the native height: 720 on a 1920x1080 screen gives ceil(720
	/// x 1.7778) = 1280 wide, 720 high, while a native height of 1080 or less is left alone.
	/// </summary>
	[ JsonProperty( "screen_height" ) ]		public string screen_height = "0";

	// Helper functions to change all the toggles to specific presets
	public void Lowest() {
		_id = "Lowest (Local)";
		character_fresnel = character_specular = character_emissive = character_normalmap = character_vertex_features = character_reflections = false;
		enviro_reflections = enviro_fresnel = enviro_specular = enviro_emissive = enviro_normalmap = enviro_fog = enviro_vertex_features = enviro_vertex_animation = false;
		enviro_detail = "Low";
		postfx_bloom = postfx_vignette = postfx_shadows = postfx_distortion = false;
		ui_shader_level = "Low";
		fx_trails = "Low";
		fx_flare = false;
		fx_particles = "Low";
		system_quality = "Fastest";
		screen_height = "720";
	}
	
	public void Low() {
		// Starts from the all-off preset, so every field not changed below keeps its lowest value.
		Lowest();
		_id = "Low (Local)";
		character_vertex_features = enviro_vertex_features = true;
		enviro_fog = true;
		postfx_vignette = true;
		fx_trails = "Medium";
		fx_particles = "Medium";
		system_quality = "Fast";
	}
	
	public void Medium() {
		_id = "Medium (Local)";
		character_fresnel = character_specular = character_emissive = character_normalmap = character_vertex_features = true;
		character_reflections = false;
		enviro_reflections = enviro_fresnel = enviro_specular = enviro_emissive = enviro_normalmap = enviro_fog = enviro_vertex_animation = false;
		postfx_bloom = postfx_vignette = enviro_vertex_features = true;
		postfx_distortion = postfx_shadows = false;
		ui_shader_level = "Medium";
		fx_trails = "Medium";
		fx_flare = false;
		fx_particles = "Low";
		system_quality = "Good";
		enviro_detail = "Medium";
		screen_height = "720";
	}
		
	public void High() {
		// Starts from the full preset and then lowers only the fields listed below.
		Highest();
		_id = "High (Local)";
		enviro_reflections = enviro_fresnel = false;
		enviro_detail = "Medium	";	// tab hack to overcome JsonFx dictionary key duplication (for now)
		postfx_shadows = false;
		system_quality = "Beautiful";
		screen_height = "720";
	}
	
	public void Highest() {
		_id = "Highest (Local)";
		character_fresnel = character_specular = character_emissive = character_normalmap = character_vertex_features = character_reflections = true;
		enviro_reflections = enviro_fresnel = enviro_specular = enviro_emissive = enviro_normalmap = enviro_fog = enviro_vertex_features = enviro_vertex_animation = true;
		enviro_detail = "High";
		postfx_bloom = postfx_vignette = postfx_distortion = true;
		postfx_shadows = false;
		ui_shader_level = "High";
		fx_trails = "High";
		fx_flare = true;
		fx_particles = "High";
		system_quality = "Fantastic";
		screen_height = "0";
	}
	
	public void Highest_720() {
		_id = "Highest @720p (Local)";
		Highest();
		screen_height = "720";
	}
	
	public void HighestPlusShadows() {
		_id = "Highest plus Shadows (Local)";
		Highest();
		postfx_shadows = true;		
		screen_height = "0";
	}

	/// <summary>
	/// Chooses a preset from systemMemorySize, which is in MB. 512 or less gives Lowest, more than
	/// 1024 gives Highest, and 513 to 1024 falls through to the GPU-name check.
	/// </summary>
	public void BestGuess()
	{
		int totalMemLevel = SystemInfo.systemMemorySize;
		
		if (totalMemLevel <= 512) {
			Lowest();
		}
		else if (totalMemLevel > 1024) {
			Highest();
		}
		else {
			if (SystemInfo.graphicsDeviceName.Contains("Apple")) {
				// Takes the first run of digits in the GPU name. With no digits the match is
				// empty, TryParse fails, and Medium is used.
				string numberString = Regex.Match(SystemInfo.graphicsDeviceName, @"\d+").Value;
				int iPhoneGen;
				// Only values from 8 to 99 inclusive pass. For example, 8 gives Highest, while 7
				// or 100 gives Medium.
				if (int.TryParse(numberString, out iPhoneGen) && iPhoneGen < 100 && iPhoneGen > 7) {	// range of 7-100 are iPhones & iPads that can handle the higher settings;  anything below highest needs medium
					Highest();
					return;
				}
			}
			Medium();	// default render settings
		}
	}
}
