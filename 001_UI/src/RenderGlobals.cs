/*
 * Keeps the scene's global shader state in step each frame: directional lights, up to eight point
 * lights, shimmer, fog, shadow, vertex-light and post-effect values are pushed through
 * Shader.SetGlobal* calls in LateUpdate. Awake does the setup: it registers the static instance,
 * finds or creates the child light objects and caches the point-light property names that
 * LateUpdate reads. Point lights enter through SetupPointLight into two capped buckets, and
 * UpdatePointLights packs them into fixed slots. Post-effect values go to whichever controller
 * EnablePostEffectsOnUICamera last chose (UI camera or SuperCam), driven by a request count. The
 * nested mixer classes blend per-channel overrides over base values.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

[ExecuteInEditMode]
public class RenderGlobals : MonoBehaviour
{
	/// <summary>
	/// Backing field for TurnOffCharacterLights; LateUpdate copies it into the isTurnedOff flag of
	/// the active character light pair every frame.
	/// </summary>
	private bool turnOffCharacterLights;
	/// <summary>
	/// Setting true enables six global "_OFF" keywords. Setting false does not disable them here;
	/// it re-applies the server render profile through RenderManager, and does nothing when no
	/// profile is available.
	/// </summary>
	public bool TurnOffCharacterLights {
		get{ return turnOffCharacterLights; }
		set{ 
			turnOffCharacterLights = value;

			if (turnOffCharacterLights)
			{
				Shader.EnableKeyword("CHR_REFLECTION_OFF");
				Shader.EnableKeyword("CHR_FRESNEL_OFF");
				Shader.EnableKeyword("CHR_SPECULAR_OFF");
				Shader.EnableKeyword("CHR_NORMALMAP_OFF");
				Shader.EnableKeyword("CHR_LIGHT_WRAP_OFF");
				Shader.EnableKeyword("CHR_EMISSIVE_OFF");
			}
			else
			{
                if (RenderProfileManager.Instance != null && RenderProfileManager.Instance.ServerProfile != null)
                {
                    RenderManager.SetupShadersFromRenderProfile(RenderProfileManager.Instance.ServerProfile);
                }
                else
                {
                }
            }
		} 
	}

    /// <summary>
    /// Starts UNINITIALIZED and is resolved once in LateUpdate when mode data first appears; this
    /// class never writes it again afterwards.
    /// </summary>
    private RG_GameModeType gameModeType = RG_GameModeType.UNINITIALIZED;
    public RG_GameModeType GameModeType {
		get { return gameModeType; }
	}

	/// <summary>
	/// Proxies the active post-effects controller; reads false and drops writes while no controller
	/// is active.
	/// </summary>
	public bool EnableShadows
	{
		get
		{
			if (ActivePostEffectsController != null)
			{
				return ActivePostEffectsController.enableShadows;
			}
			return false;
		}
		set
		{
			if (ActivePostEffectsController != null)
			{
				ActivePostEffectsController.enableShadows = value;
			}
			else
			{
			}
		}
	}

	/// <summary>
	/// Same proxy rule as EnableShadows: false and ignored writes while no controller is active.
	/// </summary>
	public bool BlitShadowsOnly
	{
		get
		{
			if (ActivePostEffectsController != null)
			{
				return ActivePostEffectsController.blitShadowsOnly;
			}
			return false;
		}
		set
		{
			if (ActivePostEffectsController != null)
			{
				ActivePostEffectsController.blitShadowsOnly = value;
			}
			else
			{
			}
		}
	}



	/// <summary>
	/// Recomputed from the clock in every LateUpdate, so a value set in the inspector does not
	/// last.
	/// </summary>
	public float _ShimmerPosition = 0;
	public float _ShimmerBias = 0.99f;
	public float _ShimmerPower = 2.0f;
	public float _ShimmerSpeed = 2.3f;

	public Vector4 _ShadowParameters = new Vector4(0.6f, 0.0f, 0.0f, 0.0f);
	public Vector4 _WideColorMultiply = new Vector4(1.1f, 1.07f, 1.085f, 1.0f);
	public Vector4 _WideColorAdd = new Vector4(-0.05f, -0.05f, -0.05f, 0.0f);

	public float LightProbesMultiplier = 1.0f;


	public Color ParticleTint = new Color(1.0f, 1.0f, 1.0f, 1.0f);

	public Color FogColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
	public Vector4 FogParameters = new Vector4(10f, 100f, 100f, 0.0f);

	public GameObject ShadowPlane;
	public Cubemap ReflectionMap;

	/// <summary>
	/// Subtracting this recentres a colour so that 0.5 grey becomes zero, the neutral point for
	/// vertex-light values.
	/// </summary>
	Vector4 vector4Half = new Vector4(0.5f, 0.5f, 0.5f, 0.5f);
	Vector4 vector4Temp = new Vector4();

	public float GlobalVertexLightMul = 1f;
	public float UIVertexLightMul = 1f;
	public float SkyboxVertexLightMul = 1f;

	public Color   GlobalVertexLightColor  = new Color(0.5f,0.5f,0.5f,1);
	public Color   UIVertexLightColor      = new Color(0.5f,0.5f,0.5f,1);
	public Color   SkyboxVertexLightColor  = new Color(0.5f,0.5f,0.5f,1);

	public float   VignetteDarkness = 20.1f;
	public float   BloomIntensity = 0.28f;
	public float   DistortionIntensity = 50;
	
	/// <summary>
	/// The fields marked NonSerialized are runtime-only; they are rebuilt with these defaults and
	/// are not saved with the scene.
	/// </summary>
	[System.NonSerialized]
	public float UIEffectsMasterMix = 0f;
	[System.NonSerialized]
	public VertexLightMixer GlobalVertexLightMixer = new VertexLightMixer("GlobalVertexLightMixer");
	[System.NonSerialized]
	public VertexLightMixer UIVertexLightMixer = new VertexLightMixer("UIVertexLightMixer");
	[System.NonSerialized]
	public PostEffectsMixer VignetteMixer = new PostEffectsMixer("VignetteMixer");
	[System.NonSerialized]
	public PostEffectsMixer BloomMixer = new PostEffectsMixer("BloomMixer");
	[System.NonSerialized]
	public PostEffectsMixer DistortionMixer = new PostEffectsMixer("DistortionMixer");

	[System.NonSerialized]
	public PostEffectsMixer UIVignetteMixer = new PostEffectsMixer("UIVignetteMixer");
	
	[System.NonSerialized]
	public PostEffectsMixer UIBloomMixer = new PostEffectsMixer("UIBloomMixer");

	/// <summary>
	/// Receives the shadow, bloom, vignette and distortion writes; only EnablePostEffectsOnUICamera
	/// assigns a non-null value.
	/// </summary>
	[System.NonSerialized]
	private PostEffectsController ActivePostEffectsController;

	[System.NonSerialized]
	private PostEffectsController SuperCamPostEffectsController;

	[System.NonSerialized]
	private PostEffectsController UICameraPostEffectsController;

	/// <summary>
	/// While true, the UI camera controller is never selected, whatever the request count.
	/// </summary>
	public bool forceUIPfxOff = true;
	/// <summary>
	/// Number of outstanding requests for post effects on the UI camera; it never goes below zero.
	/// </summary>
	private int pfxOnUICameraRequests = 0;

	public bool PfxOnUICamera
	{
		get {
			return (pfxOnUICameraRequests != 0);
		}
		set
		{
			// Each true adds one request and each false removes one. Example: true, true, false
			// leaves 1, so UI effects stay wanted; a false at 0 stays at 0.
			pfxOnUICameraRequests = value ? pfxOnUICameraRequests + 1 : pfxOnUICameraRequests - 1;
			pfxOnUICameraRequests = pfxOnUICameraRequests < 0 ? 0 : pfxOnUICameraRequests;
			EnablePostEffectsOnUICamera(pfxOnUICameraRequests != 0);
		}
	}

	public int PfxOnUICameraRequests
	{
		get { return pfxOnUICameraRequests; }
	}

	/// <summary>
	/// The setter re-runs controller selection using the current request state.
	/// </summary>
	public bool ForceUIPfxOff
	{
		get { return forceUIPfxOff; }
		set
		{	
			forceUIPfxOff = value;
			EnablePostEffectsOnUICamera(PfxOnUICamera);
		}
	}

	/// <summary>
	/// Set by the first SetupSingleton call; later instances do not replace it. OnDestroy clears
	/// it.
	/// </summary>
	private static RenderGlobals _instance;
	
	public static RenderGlobals Instance
	{
		get { return _instance; }
	}

	public Vector4 windDirection = new Vector4();

	public List<EnvironmentPointLightController> EnvironmentPointLights = new List<EnvironmentPointLightController>();
	public List<CharacterPointLightController> CharacterPointLights = new List<CharacterPointLightController>();

	/// <summary>
	/// The two matrices each hold four light positions, one per row, which gives the
	/// kMaxNumPointLights slots. The colour matrices use the same layout, and the intensity and
	/// multiplier vectors hold one component per light.
	/// </summary>
	Matrix4x4[] PointLightPositions =
	new Matrix4x4[2] { new Matrix4x4(), new Matrix4x4() };

	Matrix4x4[] PointLightColors = 
	new Matrix4x4[2] { new Matrix4x4(), new Matrix4x4() };

	Vector4[] PointLightIntensities =
	new Vector4[2] { new Vector4(), new Vector4() };

	Vector4[] PointLightMultipliers =
	new Vector4[2] { new Vector4(), new Vector4() };

	/// <summary>
	/// Indexed [data set, kind], with kinds 0..3 being positions, colours, intensities and
	/// multipliers. InitialSetup fills it, and it must be filled before LateUpdate uploads
	/// anything.
	/// </summary>
	string[,] pointLightShaderPropertyNames = new string[2,4];

	private const int k_PointLightPositionsIndex = 0;
	private const int k_PointLightColorsIndex = 1;
	private const int k_PointLightIntensitiesIndex = 2;
	private const int k_PointLightMultipliersIndex = 3;

	/// <summary>
	/// Child object names that FindOrCreateDirectionalLight searches for. The PVP lights reuse the
	/// normal character property prefixes, so whichever pair LateUpdate updates writes the same
	/// shader properties.
	/// </summary>
	private const string kEnvironmentLightName = "Environment Light";
	private const string kCharacterLight1Name = "Character Light 1";
	private const string kCharacterLight2Name = "Character Light 2";
	private const string kPVP_CharacterLight1Name = "PVP Character Light 1";
	private const string kPVP_CharacterLight2Name = "PVP Character Light 2";
	private const string kParticleLightName = "Particle Light";
	private const string kWindDirectionLightName = "Wind Direction";
	private const string kUILightName = "UI Light";
    private const string kShadowLightName = "Shadow Light";

	/// <summary>
	/// Each shader property name is a prefix plus a suffix, e.g. "_EnvironmentLight" + "Direction"
	/// = "_EnvironmentLightDirection".
	/// </summary>
	private const string kEnvironmentLightPropertyPrefix = "_EnvironmentLight";
	private const string kCharacterLight1PropertyPrefix = "_CharacterLight1";
	private const string kCharacterLight2PropertyPrefix = "_CharacterLight2";
	private const string kParticleLightPropertyPrefix = "_ParticleLight";
	private const string kWindPropertyPrefix = "_Wind";
	private const string kUILightPropertyPrefix = "_UILight";
    private const string kShadowLightPropertyPrefix = "_ShadowLight";

	private const string kDirectionPropertySuffix = "Direction";
	private const string kDiffuseColorPropertySuffix = "DiffuseColor";
	private const string kSpecularColorPropertySuffix = "SpecularColor";

	public DirectionalLightController EnvironmentDirectionalLight;
	public DirectionalLightController CharacterDirectionalLight1;
	public DirectionalLightController CharacterDirectionalLight2;
	public DirectionalLightController PVP_CharacterDirectionalLight1;
	public DirectionalLightController PVP_CharacterDirectionalLight2;
	public DirectionalLightController ParticleDirectionalLight;
	public DirectionalLightController WindDirectionalLight;
	public DirectionalLightController UIDirectionalLight;
    public DirectionalLightController ShadowDirectionalLight;

	/// <summary>
	/// These counts must agree: 2 data sets × 4 rows = 8 slots = 3 environment + 5 character
	/// lights.
	/// </summary>
	public const int kNumPointLightDataSets = 2;
	public const int kMaxNumPointLights = 8;
	public const int kNumEnvironmentPointLights = 3;
	public const int kNumCharacterPointLights = 5;

	[HideInInspector]
	public SortedList<string, bool> GeneralShaderKeywords;

	[HideInInspector]
	public SortedList<string, bool> EnvironmentShaderKeywords;

	[HideInInspector]
	public SortedList<string, bool> CharacterShaderKeywords;

	public Camera mainCamera;

	/// <summary>
	/// Read by SetShaderGlobals. The reflection values apply only when the server profile turns
	/// reflections off.
	/// </summary>
	public float enviroSpecularCompensation = 0.0f;
	public float enviroReflectionCompensation = 0.0f;
	public float enviroNormalmapCompensation = 0.0f;
	public float characterSpecularCompensation = 0.0f;
	public float characterReflectionCompensation = 0.0f;
	public float characterNormalmapCompensation = 0.0f;


	/// <summary>
	/// Index into the mixers' arrays, with NUM_CHANNELS as the count (3). Channels are blended in
	/// this order, so at full mix AILMENT overrides HIT, which overrides MOVE.
	/// </summary>
	public enum OverrideChannel
	{
		MOVE = 0,
		HIT = 1,
		AILMENT = 2,
		NUM_CHANNELS
	}

	public enum RG_GameModeType
	{
		UNINITIALIZED = 0,
		NORMAL = 1,
		PVP = 2
	}

	/// <summary>
	/// Blends a vertex-light colour in recentred space, where 0.5 grey is zero, with up to one
	/// override per channel.
	/// </summary>
	public class VertexLightMixer : UnityEngine.Object{
		public string name;
		public VertexLightMixer(string name) {
			this.name = name;
		}

		/// <summary>
		/// Defaults are grey, multiplier 1 and mix 0, so every channel has no effect until
		/// SetOverrideChannel gives it a mix.
		/// </summary>
		Color[] colorOverride   = Enumerable.Repeat(new Color(0.5f,0.5f,0.5f,1),(int)OverrideChannel.NUM_CHANNELS).ToArray<Color>();
		float[] multiplyOverride= Enumerable.Repeat(1f,(int)OverrideChannel.NUM_CHANNELS).ToArray<float>();
		float[] overrideMix     = Enumerable.Repeat(0f,(int)OverrideChannel.NUM_CHANNELS).ToArray<float>();

		Vector4 vector4Half = new Vector4(0.5f, 0.5f, 0.5f, 0.5f);

		Vector4 vector4Temp = new Vector4();
		Vector4 vector4Temp2 = new Vector4();
		
		/// <summary>
		/// Recentres and scales the base, then lerps toward each active override in channel order.
		/// Example: base (0.7,0.5,0.5,1) × 2 gives (0.4,0,0,1); a grey override × 1 gives
		/// (0,0,0,0.5); mix 0.5 yields (0.2,0,0,0.75).
		/// </summary>
		public Vector4 Evaluate(Color baseColor, float baseMultiply) {
			vector4Temp.Set(baseColor.r,
			                baseColor.g,
			                baseColor.b,
			                baseColor.a);
			vector4Temp -= vector4Half;
			vector4Temp = vector4Temp * baseMultiply;

			for (int i = 0; i < (int)OverrideChannel.NUM_CHANNELS; ++i) {
				// A zero mix would leave the value unchanged, so those channels are skipped.
				if (overrideMix[i] != 0)
				{
					vector4Temp2.Set(colorOverride[i].r,
					                 colorOverride[i].g,
					                 colorOverride[i].b,
					                 colorOverride[i].a);
					vector4Temp2 -= vector4Half;
					vector4Temp2 = vector4Temp2 * multiplyOverride[i];
					
					vector4Temp = vector4Temp + (vector4Temp2 - vector4Temp) * overrideMix[i];
				}
			}

			return vector4Temp;
		}

		/// <summary>
		/// Only the mix weights are cleared; stored colours and multipliers stay until the next
		/// SetOverrideChannel.
		/// </summary>
		public void ClearOverrideMixes() {
			for (int i = 0; i < (int)OverrideChannel.NUM_CHANNELS; ++i) {
				overrideMix[i] = 0;
			}
		}
		
		public void SetOverrideChannel(OverrideChannel channel, Color color, float multiplier, float mix) {
			int channelIndex = (int)channel;
			colorOverride[channelIndex] = color;
			multiplyOverride[channelIndex]= multiplier;
			overrideMix[channelIndex]    = mix;
		}
	}

	/// <summary>
	/// Scalar counterpart of VertexLightMixer for post-effect values, without recentring.
	/// </summary>
	public class PostEffectsMixer : UnityEngine.Object{
		public string name;
		public PostEffectsMixer(string name) {
			this.name = name;
		}
		float[] overrideValue  = Enumerable.Repeat(0f,(int)OverrideChannel.NUM_CHANNELS).ToArray<float>();
		float[] overrideMix    = Enumerable.Repeat(0f,(int)OverrideChannel.NUM_CHANNELS).ToArray<float>();
		
		/// <summary>
		/// Chains the lerps in channel order. Example: base 20, MOVE (0, mix 0.5) gives 10, then
		/// HIT (40, mix 0.25) gives 17.5. Mathf.Lerp clamps each mix to 0..1.
		/// </summary>
		public float Evaluate(float baseValue) {
			
			float evaluated = baseValue;
			
			for (int i = 0; i < (int)OverrideChannel.NUM_CHANNELS; ++i) {
				evaluated = Mathf.Lerp(evaluated, overrideValue[i], overrideMix[i]);
			}
			
			return evaluated;
		}
		
		public void ClearOverrideMixes() {
			for (int i = 0; i < (int)OverrideChannel.NUM_CHANNELS; ++i) {
				overrideMix[i] = 0;
			}
		}
		
		public void SetOverrideChannel(OverrideChannel channel, float oValue, float mix) {
			int channelIndex = (int)channel;
			overrideValue[channelIndex] = oValue;
			overrideMix[channelIndex]    = mix;
		}
	}

	/// <summary>
	/// With ExecuteInEditMode this also runs in the editor, so setup can create child light objects
	/// there.
	/// </summary>
	void Awake()
	{
		InitialSetup();
	}

	/// <summary>
	/// Editor Reset only registers the singleton; it does no light or shader setup.
	/// </summary>
	void Reset()
	{
		SetupSingleton();
	}

    private void SetupSingleton()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
        }
    }

	/// <summary>
	/// Clearing the switch after a level load re-applies the server profile keywords when a profile
	/// exists.
	/// </summary>
	void OnLevelWasLoaded()
	{
		TurnOffCharacterLights = false;
	}

	/// <summary>
	/// The order matters: the PVP lights are seeded from the normal character lights, so those must
	/// exist first. The property-name table must be built before any LateUpdate.
	/// </summary>
	private void InitialSetup()
	{
		SetupSingleton();

		name = "RenderGlobals";

		FindOrCreateDirectionalLight(ref EnvironmentDirectionalLight, kEnvironmentLightName, kEnvironmentLightPropertyPrefix);
		FindOrCreateDirectionalLight(ref CharacterDirectionalLight1, kCharacterLight1Name, kCharacterLight1PropertyPrefix);
		FindOrCreateDirectionalLight(ref CharacterDirectionalLight2, kCharacterLight2Name, kCharacterLight2PropertyPrefix);
		FindOrCreateDirectionalLight(ref ParticleDirectionalLight, kParticleLightName, kParticleLightPropertyPrefix);
		FindOrCreateDirectionalLight(ref WindDirectionalLight, kWindDirectionLightName, kWindPropertyPrefix);
		FindOrCreateDirectionalLight(ref UIDirectionalLight, kUILightName, kUILightPropertyPrefix);
        FindOrCreateDirectionalLight(ref ShadowDirectionalLight, kShadowLightName, kShadowLightPropertyPrefix);

		// True only when the PVP light was just created, so copying seeds a fresh object and
		// leaves an existing PVP child untouched.
		if (FindOrCreateDirectionalLight(ref PVP_CharacterDirectionalLight1, kPVP_CharacterLight1Name, kCharacterLight1PropertyPrefix))
		{
			CharacterDirectionalLight1.CopyLightValuesTo(PVP_CharacterDirectionalLight1);
		}

		if (FindOrCreateDirectionalLight(ref PVP_CharacterDirectionalLight2, kPVP_CharacterLight2Name, kCharacterLight2PropertyPrefix))
		{
			CharacterDirectionalLight2.CopyLightValuesTo(PVP_CharacterDirectionalLight2);
		}


		// Falls back to a child named "ShadowPlane" when none is assigned.
		if (ShadowPlane == null)
		{
			Transform shadowPlaneTransform = transform.Find("ShadowPlane");

			if (shadowPlaneTransform != null)
			{
				ShadowPlane = shadowPlaneTransform.gameObject;
			}
		}

		if (ShadowPlane != null)
		{
			MeshRenderer renderer = ShadowPlane.GetComponent<MeshRenderer>();

			if (renderer != null)
			{
				// The plane is hidden and loses its material; LateUpdate uses it only for its
				// world-to-local matrix.
				renderer.enabled = false;
				renderer.material = null;
			}
		}


		// Replacing the lists forgets lights registered earlier without resetting their
		// lightBucket.
		EnvironmentPointLights = new List<EnvironmentPointLightController>();
		CharacterPointLights = new List<CharacterPointLightController>();

		SetShaderGlobals();

		for (int i = 0; i < kNumPointLightDataSets; i++)
		{
			// For i = 1 this gives "_PointLightPositions1" and the matching names for the second
			// block of four lights.
			pointLightShaderPropertyNames[i,0] = "_PointLightPositions" + i.ToString();
			pointLightShaderPropertyNames[i,1] = "_PointLightColors" + i.ToString();
			pointLightShaderPropertyNames[i,2] = "_PointLightIntensities" + i.ToString();
			pointLightShaderPropertyNames[i,3] = "_PointLightMultipliers" + i.ToString();
		}

		// Clears the request count and the cached controllers, then, since enable is false,
		// selects the SuperCam controller if one can be found.
		pfxOnUICameraRequests = 0;
		ActivePostEffectsController = null;
		SuperCamPostEffectsController = null;
		UICameraPostEffectsController = null;
		EnablePostEffectsOnUICamera(false);
	}

	/// <summary>
	/// Registers every controller FindObjectsOfType returns, in that order. Because the buckets
	/// evict their oldest entry, only the last three environment and last five character lights
	/// stay registered.
	/// </summary>
	public void GatherPointLightsInScene()
	{
		EnvironmentPointLightController[] environmentPointLights = FindObjectsOfType<EnvironmentPointLightController>();

		foreach (EnvironmentPointLightController projection in environmentPointLights)
		{
			SetupPointLight(projection);
		}

		CharacterPointLightController[] sceneCharacterPointLights = FindObjectsOfType<CharacterPointLightController>();

		foreach (CharacterPointLightController projection in sceneCharacterPointLights)
		{
			SetupPointLight(projection);
		}
	}

	/// <summary>
	/// Uses the named child's component when the child exists. If the reference is still null, it
	/// creates a new child holding the controller. The property names are set on every call, and
	/// the return is true only when a light was created.
	/// </summary>
	private bool FindOrCreateDirectionalLight(ref DirectionalLightController lightRef, string lightName, string propertyPrefix)
	{
		Transform lightInstance = transform.Find(lightName);
		bool needsCopyLightValues = false;

		if (lightInstance != null)
		{
			lightRef = lightInstance.gameObject.GetComponent<DirectionalLightController>();
		}

		if (lightRef == null)
		{
			// Placed at the world origin before parenting; SetParent keeps world position, so it
			// stays there.
			GameObject lightGameObject = new GameObject();
			lightGameObject.transform.position = Vector3.zero;
			DirectionalLightController lightInfo = lightGameObject.AddComponent<DirectionalLightController>();

			lightGameObject.name = lightInfo.label = lightName;
			lightRef = lightInfo;

			lightGameObject.transform.SetParent(gameObject.transform);

			needsCopyLightValues = true;
		}

		if (lightRef != null)
		{
			lightRef.SetShaderPropertyNames(propertyPrefix+kDirectionPropertySuffix, 
			                                propertyPrefix+kDiffuseColorPropertySuffix, 
			                                propertyPrefix+kSpecularColorPropertySuffix);
		}

		return needsCopyLightValues;
	}

	void Update()
	{
		// Rotation is forced back to identity every frame, whatever other code sets.
		transform.rotation = Quaternion.identity;
	}

	/// <summary>
	/// Runs after all Update calls, so lights moved during Update are uploaded with their new
	/// positions this frame.
	/// </summary>
	public void LateUpdate()
	{
		Shader.DisableKeyword("WIDE_COLORS_ON");

		Shader.SetGlobalVector("_ShadowParameters",_ShadowParameters);
		if (ShadowPlane != null)
		{
			Shader.SetGlobalMatrix("_WorldToShadowPlaneMatrix",ShadowPlane.GetComponent<Renderer>().worldToLocalMatrix);
		}
		
		Shader.SetGlobalFloat("_ShimmerBias", _ShimmerBias);
		Shader.SetGlobalFloat("_ShimmerPower", _ShimmerPower);
		Shader.SetGlobalFloat("_ShimmerSpeed", _ShimmerSpeed);
		// Time modulo 1.57 keeps the sine argument in [0, 1.57), so the position runs from 0
		// toward −_ShimmerSpeed and then jumps back. Example: at 0.785 s with speed 2.3, sin ≈
		// 0.707 gives ≈ −1.63.
		_ShimmerPosition = -Mathf.Sin(Time.realtimeSinceStartup % 1.57f) * _ShimmerSpeed;
		Shader.SetGlobalFloat("_ShimmerPosition", _ShimmerPosition);


		// The slot arrays must be filled before the loop below uploads them.
		UpdatePointLights();

		for (int i = 0; i < kNumPointLightDataSets; i++)
		{
			Shader.SetGlobalMatrix(pointLightShaderPropertyNames[i,0], PointLightPositions[i]);
			Shader.SetGlobalMatrix(pointLightShaderPropertyNames[i,1], PointLightColors[i]);
			Shader.SetGlobalVector(pointLightShaderPropertyNames[i,2], PointLightIntensities[i]);
			Shader.SetGlobalVector(pointLightShaderPropertyNames[i,3], PointLightMultipliers[i]);
		}
        
		// The fight type is not known yet when the scene starts, so determine it once the mode data is available
        if ( gameModeType == RG_GameModeType.UNINITIALIZED &&
             GameModeManager.Instance != null &&
		     GameModeManager.Instance.CurrentModeData != null )
        {
            // A mode that is not a battle counts as NORMAL, and any fight type other than NORMAL
            // counts as PVP.
            BattleMode.ModeData battleModeData = GameModeManager.Instance.CurrentModeData as BattleMode.ModeData;
            if (battleModeData == null)
            {
                gameModeType = RG_GameModeType.NORMAL;
            }
            else
            {
                gameModeType = battleModeData.FightType == BattleManager.FightType.NORMAL ? RG_GameModeType.NORMAL : RG_GameModeType.PVP;
            }
		}

		// Only one character pair is updated each frame; both pairs share property names, so the
		// updated pair decides the shader values.
		if (gameModeType == RG_GameModeType.PVP)
		{
			PVP_CharacterDirectionalLight1.isTurnedOff = TurnOffCharacterLights;
			PVP_CharacterDirectionalLight2.isTurnedOff = TurnOffCharacterLights;

			PVP_CharacterDirectionalLight1.UpdateDirectionalLight();
			PVP_CharacterDirectionalLight2.UpdateDirectionalLight();
		}
		else
		{
			CharacterDirectionalLight1.isTurnedOff = TurnOffCharacterLights;
			CharacterDirectionalLight2.isTurnedOff = TurnOffCharacterLights;

			CharacterDirectionalLight1.UpdateDirectionalLight();
			CharacterDirectionalLight2.UpdateDirectionalLight();
		}
      
        EnvironmentDirectionalLight.UpdateDirectionalLight();

		ParticleDirectionalLight.UpdateDirectionalLight();
		WindDirectionalLight.UpdateDirectionalLight();
		UIDirectionalLight.UpdateDirectionalLight();
        ShadowDirectionalLight.UpdateDirectionalLight();

		UpdatePostEffects();
		UpdateVertexLights();

		Shader.SetGlobalColor("_FogColor", FogColor);
		Shader.SetGlobalVector("_FogParameters",FogParameters);

		Shader.SetGlobalColor("_ParticleTint", ParticleTint);

		if (mainCamera != null)
		{
			Shader.SetGlobalMatrix("_Camera2World", mainCamera.cameraToWorldMatrix);
		}
	}

	/// <summary>
	/// The global and UI colours go through their mixers. The skybox colour gets the same
	/// recentre-and-scale without overrides, so 0.5 grey gives zero at any multiplier.
	/// </summary>
	public void UpdateVertexLights()
	{
		Vector4 temp = GlobalVertexLightMixer.Evaluate(GlobalVertexLightColor, GlobalVertexLightMul);
		
		Shader.SetGlobalColor("_GlobalVertexLight",      temp);
		
		vector4Temp.Set(SkyboxVertexLightColor.r,
		                SkyboxVertexLightColor.g,
		                SkyboxVertexLightColor.b,
		                SkyboxVertexLightColor.a);
		vector4Temp -= vector4Half;
		vector4Temp = vector4Temp * SkyboxVertexLightMul;
		Shader.SetGlobalColor("_SkyboxVertexLight",    vector4Temp);
		
		Shader.SetGlobalColor("_UIVertexLight",          UIVertexLightMixer.Evaluate(UIVertexLightColor, UIVertexLightMul));
	}
	
	/// <summary>
	/// Sorts controllers by object name; a name without "SuperCam" or "UICamera" is ignored.
	/// Re-running selection lets the new controller become active right away.
	/// </summary>
	public void RegisterPostEffectsController(PostEffectsController pfxc) {
		if (pfxc != null)
		{
			if (pfxc.gameObject.name.Contains("SuperCam"))
			{
				SuperCamPostEffectsController = pfxc;
				
				EnablePostEffectsOnUICamera(PfxOnUICamera);
			}
			else if (pfxc.gameObject.name.Contains("UICamera"))
			{
				UICameraPostEffectsController = pfxc;
				
				EnablePostEffectsOnUICamera(PfxOnUICamera);
			}
            else
            {
            }
		}
	}
	
	/// <summary>
	/// Prefers the camera tagged MainCamera when it has a controller. Otherwise the first camera in
	/// Camera.allCameras whose name contains "SuperCam" ends the search, even if it has no
	/// controller.
	/// </summary>
	private PostEffectsController FindSuperCamPostEffectsController() {
		
		// if main camera has pfx, return that
		if (Camera.main != null && Camera.main.GetComponent<PostEffectsController>() != null)
		{
			return Camera.main.GetComponent<PostEffectsController>();
		}
		
		// else look for it in scene
		Camera[] cameras = Camera.allCameras;
		for (int i = 0; i < cameras.Length; i++)
		{
			if (cameras[i].gameObject.name.Contains("SuperCam"))
			{
				return cameras[i].gameObject.GetComponent<PostEffectsController>();
			}
		}
		
		// couldn't find it, return null
		return null;
	}
	
	/// <summary>
	/// Tries the window manager's UI camera, then a camera whose name contains "UICamera", then the
	/// path "MainUI/UICamera". Any step that finds a match returns its component, which may be
	/// null.
	/// </summary>
	private PostEffectsController FindUICameraPostEffectsController() {
		if (BELNEZA.Keystone.UI.WindowsManager.Instance != null)
		{
			if (BELNEZA.Keystone.UI.WindowsManager.Instance.GetUICamera() != null)
			{
				return BELNEZA.Keystone.UI.WindowsManager.Instance.GetUICamera().GetComponent<PostEffectsController>();
			}
		}
		else
		{
		}
		
		// look for it in scene
		Camera[] cameras = Camera.allCameras;
		for (int i = 0; i < cameras.Length; i++)
		{
			if (cameras[i].gameObject.name.Contains("UICamera"))
			{
				return cameras[i].gameObject.GetComponent<PostEffectsController>();
			}
		}
		
		// give it one last-ditch chance to find it
		GameObject go = GameObject.Find("MainUI/UICamera");
		if (go != null)
		{
			return go.GetComponent<PostEffectsController>();
		}
		
		// couldn't find it, return null
		return null;
	}
	
	/// <summary>
	/// The UI controller wins only if enable is true, the force flag is off and a UI controller
	/// exists; it then disables the SuperCam controller. Otherwise the SuperCam controller becomes
	/// active and the UI one is disabled. If neither is found, the active controller is left as it
	/// was.
	/// </summary>
	public void EnablePostEffectsOnUICamera(bool enable) {
		if (enable && !forceUIPfxOff)
		{
			if (UICameraPostEffectsController == null)
			{
				UICameraPostEffectsController = FindUICameraPostEffectsController();
			}
            
			if (UICameraPostEffectsController != null)
			{
				ActivePostEffectsController = UICameraPostEffectsController;
				ActivePostEffectsController.enabled = true;
				
				if (SuperCamPostEffectsController != null)
				{
					SuperCamPostEffectsController.enabled = false;
				}
				
				return;
			}
		}
		
		if (SuperCamPostEffectsController == null)
		{
			SuperCamPostEffectsController = FindSuperCamPostEffectsController();
		}
		
		if (SuperCamPostEffectsController != null)
		{
			ActivePostEffectsController = SuperCamPostEffectsController;
			ActivePostEffectsController.enabled = true;
			
			if (UICameraPostEffectsController != null)
			{
				UICameraPostEffectsController.enabled = false;
			}
		}
		else
		{
		}
	}


	/// <summary>
	/// Example: bloom 0.28 with no regular overrides, a UI mixer override of 1 at mix 1, and a
	/// master mix of 0.5 gives Lerp(0.28, 1, 0.5) = 0.64.
	/// </summary>
	public void UpdatePostEffects()
	{
		if (ActivePostEffectsController != null)
		{
			ActivePostEffectsController.distortionScale = DistortionMixer.Evaluate(DistortionIntensity);
			ActivePostEffectsController.intensity = Mathf.Lerp(BloomMixer.Evaluate(BloomIntensity),
                                                               UIBloomMixer.Evaluate(BloomIntensity),
                                                               UIEffectsMasterMix);
			ActivePostEffectsController.Darkness = Mathf.Lerp(VignetteMixer.Evaluate(VignetteDarkness),
                                                              UIVignetteMixer.Evaluate(VignetteDarkness),
                                                              UIEffectsMasterMix);
		}
	}



	/// <summary>
	/// Environment lights fill slots from 0, character lights follow, and all remaining slots up to
	/// 8 are cleared. UpdateFromPointLight ignores any index of 8 or more.
	/// </summary>
	public void UpdatePointLights()
	{
		int lightIndex = 0;

		foreach (EnvironmentPointLightController light in EnvironmentPointLights)
		{
			UpdateFromPointLight(light, lightIndex);

			++lightIndex;
		}

		foreach (CharacterPointLightController light in CharacterPointLights)
		{
			UpdateFromPointLight(light, lightIndex);
			
			++lightIndex;
		}
        
		for (; lightIndex < kMaxNumPointLights; ++lightIndex)
		{
			UpdateFromPointLight(null, lightIndex);
		}
	}

	/// <summary>
	/// Buckets are first-in-first-out: with A, B, C registered, adding D removes A (its bucket
	/// becomes NONE) and leaves B, C, D. A light already registered is left as it is.
	/// </summary>
	public void SetupPointLight(EnvironmentPointLightController pointLight)
	{
		if (!EnvironmentPointLights.Contains(pointLight))
		{
			if (EnvironmentPointLights.Count >= kNumEnvironmentPointLights)
			{
				RemovePointLight(EnvironmentPointLights[0]);
			}

			EnvironmentPointLights.Add(pointLight);
			pointLight.lightBucket = PointLightController.LightBucket.ENVIRONMENT;
			pointLight.hasBeenSetup = true;
		}
		else
		{
		}
	}

	/// <summary>
	/// Same first-in-first-out rule as the environment bucket, capped at kNumCharacterPointLights.
	/// </summary>
	public void SetupPointLight(CharacterPointLightController pointLight)
	{
		if (!CharacterPointLights.Contains(pointLight))
		{
			if (CharacterPointLights.Count >= kNumCharacterPointLights)
			{
				RemovePointLight(CharacterPointLights[0]);
			}
			
			CharacterPointLights.Add(pointLight);
			pointLight.lightBucket = PointLightController.LightBucket.CHARACTER;
			pointLight.hasBeenSetup = true;
		}
		else
		{
		}
	}

	/// <summary>
	/// Resets the bucket only for a registered light; an unregistered light is not changed.
	/// </summary>
	public void RemovePointLight(EnvironmentPointLightController pointLight)
	{
		if (EnvironmentPointLights.Contains(pointLight))
		{
			pointLight.lightBucket = PointLightController.LightBucket.NONE;
			EnvironmentPointLights.Remove(pointLight);
		}
		else
		{
		}
	}

	public void RemovePointLight(CharacterPointLightController pointLight)
	{
		if (CharacterPointLights.Contains(pointLight))
		{
			pointLight.lightBucket = PointLightController.LightBucket.NONE;
			CharacterPointLights.Remove(pointLight);
		}
		else
		{
		}
	}

	/// <summary>
	/// Slot index maps to matrix and row: index 5 gives matrix 1, row 1. The multiplier is stored
	/// as its reciprocal, so a multiplier of 4 uploads 0.25.
	/// </summary>
	void UpdateFromPointLight(PointLightController pointLight, int index)
	{
		if (index < 0 || index >= kMaxNumPointLights)
		{
			return;
		}

		int matrixIndex = index / 4;
		int rowIndex = index % 4;

		if (pointLight != null && pointLight.enabled)
		{
			PointLightPositions[matrixIndex].SetRow(rowIndex, pointLight.transform.position);
			PointLightColors[matrixIndex].SetRow(rowIndex, pointLight.currentColor);
			PointLightIntensities[matrixIndex][rowIndex] = pointLight.currentIntensity;
			PointLightMultipliers[matrixIndex][rowIndex] = 1.0f / pointLight.multiplier;
		}
		else
		{
			// Missing or disabled lights are written as black with zero intensity, so a stale
			// value never remains in a slot.
			PointLightPositions[matrixIndex].SetRow(rowIndex, Vector4.zero);
			PointLightColors[matrixIndex].SetRow(rowIndex, Color.black);
			PointLightIntensities[matrixIndex][rowIndex] = 0.0f;
			PointLightMultipliers[matrixIndex][rowIndex] = 0.0f;
		}
	}

	/// <summary>
	/// In this file it is called only from InitialSetup, so later changes to LightProbesMultiplier,
	/// ReflectionMap or the compensation values are not pushed until it runs again. Fog and tint
	/// are also pushed every LateUpdate.
	/// </summary>
	public void SetShaderGlobals()
	{
		Shader.SetGlobalFloat("_LightProbesMultiplier", LightProbesMultiplier);

		Shader.SetGlobalColor("_FogColor", FogColor);
		Shader.SetGlobalVector("_FogParameters",FogParameters);
		Shader.SetGlobalColor("_ParticleTint", ParticleTint);

		if (ReflectionMap == null) {
			// Builds a 1×1 cubemap with white written to each face's single pixel and stores it in
			// ReflectionMap, so later calls reuse it.
			ReflectionMap = new Cubemap(1,TextureFormat.ARGB32,false);
			ReflectionMap.SetPixel(CubemapFace.NegativeX,0,0,new Color(1,1,1));
			ReflectionMap.SetPixel(CubemapFace.NegativeY,0,0,new Color(1,1,1));
			ReflectionMap.SetPixel(CubemapFace.NegativeZ,0,0,new Color(1,1,1));
			ReflectionMap.SetPixel(CubemapFace.PositiveX,0,0,new Color(1,1,1));
			ReflectionMap.SetPixel(CubemapFace.PositiveY,0,0,new Color(1,1,1));
			ReflectionMap.SetPixel(CubemapFace.PositiveZ,0,0,new Color(1,1,1));
		}
		Shader.SetGlobalTexture("_ReflectionMap",ReflectionMap);

		// Lost Light Comp
		// x = Reflection
		// y = Specular
		// z = Normalmap
		// w = Null
		
		Vector4 envLostLightCompensation = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
		Vector4 charLostLightCompensation = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
		
		// Reflection compensation applies only when a server profile exists and disables
		// reflections; in every other case x is 0.
		if ( RenderProfileManager.Instance != null &&
		     RenderProfileManager.Instance.ServerProfile != null &&
		     RenderProfileManager.Instance.ServerProfile.enviro_reflections == false )
		{
			envLostLightCompensation.x = enviroReflectionCompensation;
		}
        else
		{
			envLostLightCompensation.x = 0.0f;
		}
		if ( RenderProfileManager.Instance != null &&
		     RenderProfileManager.Instance.ServerProfile != null &&
		     RenderProfileManager.Instance.ServerProfile.character_reflections == false )
		{
			charLostLightCompensation.x = characterReflectionCompensation;
		}
        else
		{
            charLostLightCompensation.x = 0.0f;
		}
		
		envLostLightCompensation.y = enviroSpecularCompensation;
		envLostLightCompensation.z = enviroNormalmapCompensation;
		envLostLightCompensation.w = 0.0f;
		
		Shader.SetGlobalVector("_EnviroLostLightCompensation", envLostLightCompensation);
		
		charLostLightCompensation.y = characterSpecularCompensation;
		charLostLightCompensation.z = characterNormalmapCompensation;
		charLostLightCompensation.w = 0.0f;
		
		Shader.SetGlobalVector("_CharacterLostLightCompensation", charLostLightCompensation);
	}

	/// <summary>
	/// Zeroes the shared shader globals and clears the static instance.
	/// </summary>
	void OnDestroy()
	{
		ResetShaders();
		_instance = null;
	}

	/// <summary>
	/// Writes zero or black to the fog, tint, light-probe, vertex-light and directional-light
	/// globals and unbinds the reflection map.
	/// </summary>
	private void ResetShaders()
	{
		Shader.SetGlobalMatrix("_PointLightPositions", Matrix4x4.zero);
		Shader.SetGlobalMatrix("_PointLightColors", Matrix4x4.zero);
		Shader.SetGlobalVector("_PointLightIntensities", Vector4.zero);
		Shader.SetGlobalVector("_PointLightMultipliers", Vector4.zero);

		Shader.SetGlobalVector("_EnvironmentLightDirection", Vector4.zero);
		Shader.SetGlobalColor("_EnvironmentLightDiffuseColor", Vector4.zero);
		Shader.SetGlobalColor("_EnvironmentLightSpecularColor", Color.black);

		Shader.SetGlobalVector("_CharacterLight1Direction", Vector4.zero);
		Shader.SetGlobalColor("_CharacterLight1DiffuseColor", Color.black);
		Shader.SetGlobalColor("_CharacterLight1SpecularColor", Color.black);

		Shader.SetGlobalVector("_CharacterLight2Direction", Vector4.zero);
		Shader.SetGlobalColor("_CharacterLight2DiffuseColor", Vector4.zero);
		Shader.SetGlobalColor("_CharacterLight2SpecularColor", Color.black);

		Shader.SetGlobalVector("_UILightDirection", Vector4.zero);
		Shader.SetGlobalColor("_UILightDiffuseColor", Vector4.zero);

		Shader.SetGlobalColor("_ParticleLightSpecularColor", Color.black);

		Shader.SetGlobalColor("_GlobalVertexLight", Color.black);

		Shader.SetGlobalFloat("_LightProbesMultiplier", 0.0f);

		Shader.SetGlobalColor("_FogColor", Color.black);
		Shader.SetGlobalColor("_ParticleTint", Color.black);
		Shader.SetGlobalVector("_FogParameters",Vector4.zero);

		Shader.SetGlobalTexture("_ReflectionMap",null);
	}
}
