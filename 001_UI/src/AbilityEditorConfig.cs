/*
 * Supplies background colours for the sections of an ability editor GUI. Colour fields are looked
 * up by a string layout id in GetTexture, which hands the matching colour to GUIUtils.MakeTexture
 * at a 2 by 2 size. BeginBackgroundColor uses that texture as the background of a "box" style and
 * opens a GUILayout vertical group, and EndBackgroundColor closes it, so the two calls must be
 * paired within one GUI pass. GetConfig reads the instance from a prefab under Resources.
 */
using UnityEngine;
using System.Collections.Generic;
using BELNEZA.Keystone;

public class AbilityEditorConfig : MonoBehaviour
{

	/// <summary>
	/// Colour values are set on the prefab that GetConfig loads, and each one is read by exactly
	/// one case in GetTexture.
	/// </summary>
	public Color ActivationTriggersBackgroundColor;
	public Color GameplaySettingsBackgroundColor;
	public Color AnimationSettingsBackgroundColor;
	public Color EmpowerSettingsBackgroundColor;
	public Color ComboSettingsBackgroundColor;
	public Color PropertySettingsBackgroundColor;
	public Color ECFXSettingsBackgroundColor;
	public Color PropertyDependenciesBackgroundColor;



	public Color PropertyActivationBackgroundColor;
	public Color PropertyDeactivationBackgroundColor;
	public Color PropertyGameplayBackgroundColor;
	public Color PropertyAnimationBackgroundColor;
	public Color PropertyECFXActivationBackgroundColor;
	public Color PropertyECFXDeactivationBackgroundColor;
	public Color PropertyTitleBackgroundColor;

	/// <summary>
	/// These ids are what callers pass to GetTexture and BeginBackgroundColor, and each maps to one
	/// colour field above.
	/// </summary>
	public const string ACTIVATION_TRIGGERS_LAYOUT = "activation_triggers_layout";
	public const string GAMEPLAY_SETTINGS_LAYOUT = "gameplay_settings_layout";
	public const string ANIMATION_SETTINGS_LAYOUT = "animation_settings_layout";
	public const string COMBO_SETTINGS_LAYOUT = "combo_settings_layout";
	public const string EMPOWER_SETTINGS_LAYOUT = "empower_settings_layout";
	public const string PROPERTY_SETTINGS_LAYOUT = "property_settings_layout";
	public const string ECFX_SETTINGS_LAYOUT = "ecfx_settings_layout";
	public const string PROPERTY_DEPENDENCIES_LAYOUT = "property_dependencies_layout";

	public const string PROPERTY_ACTIVATION_LAYOUT = "property_activation_layout";
	public const string PROPERTY_DEACTIVATION_LAYOUT = "property_deactivation_layout";
	public const string PROPERTY_GAMEPLAY_LAYOUT = "property_gameplay_layout";
	public const string PROPERTY_ANIMATION_LAYOUT = "property_animation_layout";
	public const string PROPERTY_ECFX_ACTIVATION_LAYOUT = "property_ecfx_activation_layout";
	public const string PROPERTY_ECFX_DEACTIVATION_LAYOUT = "property_ecfx_deactivation_layout";
	public const string PROPERTY_TITLE_LAYOUT = "property_title_layout";


	private static Dictionary<string, int> mOrderMap;

	/// <summary>
	/// For example, "combo_settings_layout" yields a 2 by 2 texture made from
	/// ComboSettingsBackgroundColor. An id not among the constants falls through to null.
	/// </summary>
	public Texture2D GetTexture(string id)
	{
		switch (id)
		{
			case COMBO_SETTINGS_LAYOUT:
				return GUIUtils.MakeTexture(2, 2, ComboSettingsBackgroundColor);
			case ACTIVATION_TRIGGERS_LAYOUT:
				return GUIUtils.MakeTexture(2, 2, ActivationTriggersBackgroundColor);
			case EMPOWER_SETTINGS_LAYOUT:
				return GUIUtils.MakeTexture(2, 2, EmpowerSettingsBackgroundColor);
			case ANIMATION_SETTINGS_LAYOUT:
				return GUIUtils.MakeTexture(2, 2, AnimationSettingsBackgroundColor);
			case GAMEPLAY_SETTINGS_LAYOUT:
				return GUIUtils.MakeTexture(2, 2, GameplaySettingsBackgroundColor);
			case PROPERTY_SETTINGS_LAYOUT:
				return GUIUtils.MakeTexture(2, 2, PropertySettingsBackgroundColor);
			case ECFX_SETTINGS_LAYOUT:
				return GUIUtils.MakeTexture(2, 2, ECFXSettingsBackgroundColor);
			case PROPERTY_DEPENDENCIES_LAYOUT:
				return GUIUtils.MakeTexture(2, 2, PropertyDependenciesBackgroundColor);
			case PROPERTY_ACTIVATION_LAYOUT:
				return GUIUtils.MakeTexture(2, 2, PropertyActivationBackgroundColor);
			case PROPERTY_DEACTIVATION_LAYOUT:
				return GUIUtils.MakeTexture(2, 2, PropertyDeactivationBackgroundColor);
			case PROPERTY_GAMEPLAY_LAYOUT:
				return GUIUtils.MakeTexture(2, 2, PropertyGameplayBackgroundColor);
			case PROPERTY_ANIMATION_LAYOUT:
				return GUIUtils.MakeTexture(2, 2, PropertyAnimationBackgroundColor);
			case PROPERTY_ECFX_ACTIVATION_LAYOUT:
				return GUIUtils.MakeTexture(2, 2, PropertyECFXActivationBackgroundColor);
			case PROPERTY_ECFX_DEACTIVATION_LAYOUT:
				return GUIUtils.MakeTexture(2, 2, PropertyECFXDeactivationBackgroundColor);
			case PROPERTY_TITLE_LAYOUT:
				return GUIUtils.MakeTexture(2, 2, PropertyTitleBackgroundColor);
		}

		return null;
	}

	public static void BeginBackgroundColor(string id, AbilityEditorConfig config)
	{
		Texture2D texture = config.GetTexture(id);

		// If the id is unknown the texture is null, yet the group still opens, and the destroy
		// step below is skipped.
		GUIStyle backgroundStyle = new GUIStyle("box");
		backgroundStyle.normal.background = texture;

		// This opens the group that EndBackgroundColor closes; an unmatched Begin or End leaves
		// GUILayout nesting unbalanced.
		GUILayout.BeginVertical(backgroundStyle);
		// The texture is destroyed within this call, straight after the group opens, so none of
		// these textures outlive a call.
		if (texture != null)
			DestroyImmediate(texture);
	}

	public static void EndBackgroundColor()
	{
		GUILayout.EndVertical();
	}

	public static AbilityEditorConfig GetConfig()
	{
			// The path is relative to a Resources folder and is loaded on every call with no
			// caching. If no GameObject prefab exists there, Resources.Load returns null and the
			// next line throws.
			GameObject go = Resources.Load("Configs/AbilityEditorConfig") as GameObject;
			return go.GetComponent<AbilityEditorConfig>();
		
	}


}
