/*
 * Keeps the player's graphics level, 0 through 6, in PlayerPrefs and turns it into a
 * RenderProfile. Load takes the saved level or derives one from the server profile's id. Apply
 * saves the level, builds a profile from the saved key, stores it as the server profile, and runs
 * the RenderManager setup steps. GetProfileFromPlayerPrefs and GetGFXLevelFromProfile map between
 * levels and profiles in opposite directions.
 */
using UnityEngine;

public class PlayerGFXLevel {

    private const string kPlayerGFXLevelSetting = "PlayerGFXLevelSetting";
    /// <summary>
    /// Seven levels, 0 through 6, one per case in GetProfileFromPlayerPrefs.
    /// </summary>
    private const int kNumPlayerGFXLevelSettings = 7;
    private static int currentPlayerGFXLevel;
    public static int NumPlayerGFXLevelSettings { get { return kNumPlayerGFXLevelSettings; } }
    public static int CurrentPlayerGFXLevel {
        get {
            return currentPlayerGFXLevel;
        }
        // Changes only the in-memory level and flushes PlayerPrefs; the key is written by Save.
        // Apply still sees a new value because it calls Save first.
        set {
            currentPlayerGFXLevel = value;
            PlayerPrefs.Save();
        }
    }
    
    private static bool ProflareHasBeenShutOff = false;

    /// <summary>
    /// A saved key takes precedence over the server profile. If neither exists, an error is logged
    /// and the level keeps its current value, which is 0 on first use.
    /// </summary>
    public static void Load() {
        RenderProfile renderProfile = null;
        if( RenderProfileManager.Instance != null ) {
            renderProfile = RenderProfileManager.Instance.ServerProfile;
        }

        if (PlayerPrefs.HasKey(kPlayerGFXLevelSetting)) {
            currentPlayerGFXLevel = PlayerPrefs.GetInt(kPlayerGFXLevelSetting);
        } else if (renderProfile != null) {
            currentPlayerGFXLevel = GetGFXLevelFromProfile(RenderProfileManager.Instance.ServerProfile);
        } else {
            Debug.LogError("No player gfx level setting found.  No render profile found.");
        }
    }

    public static void Save() {
        PlayerPrefs.SetInt(kPlayerGFXLevelSetting, currentPlayerGFXLevel);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// With the key removed, the next Load derives the level from the server profile.
    /// </summary>
    static public void Delete() {
        if (PlayerPrefs.HasKey(kPlayerGFXLevelSetting)) {
            PlayerPrefs.DeleteKey(kPlayerGFXLevelSetting);
        }
        
    }

    // Load settings from PlayerPrefs, then eventually apply them to all existing / subsequent scenes
    public static void Apply() {

        // Save settings to PlayerPrefs
        PlayerGFXLevel.Save();

        // Save to the server profile since setting a new profile will overwrite the client profile.
        RenderProfile ruleSatisfiedOverrideProfile = GetProfileFromPlayerPrefs();

        // Save must run before GetProfileFromPlayerPrefs, because that method reads the key, not
        // the in-memory level. A built profile replaces ServerProfile; if none could be built, the
        // current ServerProfile is used instead.
        if( RenderProfileManager.Instance != null ) {
            if( ruleSatisfiedOverrideProfile != null ) {
                RenderProfileManager.Instance.ServerProfile = ruleSatisfiedOverrideProfile;
            }
            else {
                ruleSatisfiedOverrideProfile = RenderProfileManager.Instance.ServerProfile;
            }
        }
            
        // Null here means there is no manager, or no usable saved level and no server profile.
        if( ruleSatisfiedOverrideProfile == null ) {
            Debug.LogError("No valid profile to Apply.");
            return;
        }

        // Setup runs only when a RenderManager instance exists, in the order shaders, resolution,
        // cameras, scene.
        if (RenderManager.Instance != null) {
            // Modify the current render profile and apply it to the scene (renders on next Update / pass / etc)
            RenderManager.SetupShadersFromRenderProfile(ruleSatisfiedOverrideProfile);
            RenderManager.SetupResolutionFromRenderProfile(ruleSatisfiedOverrideProfile);
            RenderManager.SetupAnyCameraFromRenderProfile(ruleSatisfiedOverrideProfile, false);
            RenderManager.SetupSceneFromRenderProfile(ruleSatisfiedOverrideProfile);

        }
    }

    /// <summary>
    /// Builds a fresh profile from the saved key. A missing key, or a level outside 0..6, logs a
    /// message and returns null.
    /// </summary>
    public static RenderProfile GetProfileFromPlayerPrefs() {
        if (PlayerPrefs.HasKey(kPlayerGFXLevelSetting)) {
            var currentLevel = PlayerPrefs.GetInt(kPlayerGFXLevelSetting);
            var renderProfile = new RenderProfile();

            switch (currentLevel) {
                case 0: // Lowest
                renderProfile.Lowest();
                break;

                case 1: // Low
                renderProfile.Low();
                break;

                case 2: // Meduim
                renderProfile.Medium();
                break;

                case 3: // High
                renderProfile.High();
                break;

                case 4: // Highest (720p)
                renderProfile.Highest_720();
                break;

                case 5: // Highest (default resolution)
                renderProfile.Highest();
                break;

                case 6: // Highest with real time shadow casting
                renderProfile.HighestPlusShadows();
                break;

                default:
                    Debug.LogError("Unknown GFX level!"); 
                    return null;                
            }

            return renderProfile;
        } else {
            Debug.LogWarning("No player GFX level found...");
            return null;
        }
    }

    /// <summary>
    /// Maps an id back to a level by substring tests in order, so the more specific words are
    /// checked inside the broader ones: "Lowest" contains "Low" and "Highest" contains "High". An
    /// id that matches none of them returns -1.
    /// </summary>
    public static int GetGFXLevelFromProfile(RenderProfile profile) {
        var profileId = profile._id;
        if (profileId.Contains("Low")) {
            if (profileId.Contains("Lowest")) {
                return 0; // "Lowest";
            } else {
                return 1; // "Low";
            }
        } else if (profileId.Contains("Mid") || profileId.Contains("Medium")) {
            return 2; //"Medium";
        } else if (profileId.Contains("High")) {
            if (profileId.Contains("Highest")) {
                if (profile.postfx_shadows) {
                    return 6; //"Highest (with Real-time Shadows)";
                }
                else {
                    // For a Highest id without shadows, a screen_height of "720" gives 4. Any
                    // other number, or text that fails to parse and leaves 0, gives 5.
                    int ressolution;
                    int.TryParse(profile.screen_height, out ressolution);

                    if (720 == ressolution) {
                        return 4; //"Highest (720p)";
                    } else {
                        return 5; //"Highest";
                    }
                }
            } else {
                return 3; //"High";
            }
        } else if (profileId.Contains("Ultra")) {
            // Ids containing "Ultra" or "Windows" and no earlier match both map to 6.
            return 6; //Ultra is equivalent to highest with RT shadows...
        } else if (profileId.Contains("Windows")) {
            return 6; //Ultra is equivalent to highest with RT shadows...
        } else {
            Debug.LogError("Profile id is unrecognized.  Unable to get valid gfx level index.");
            return -1;
        }

    }
}
