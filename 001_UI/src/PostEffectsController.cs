using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

[ExecuteInEditMode]
[RequireComponent (typeof(Camera))]
public class PostEffectsController : PostEffectsBase 
{
	public bool enableBloom = true;

	/// If enabled a second camera (`distortionCamObject`) will be spawned that will render all objects of `distortionLayer`to a texture.
	/// From this texture the final Shader will read distortion values. So actually 2 cameras are required to properly render distorted scenes.
	public bool enableDistortion = false;
	
	public bool enableVignette = true;
	
	public bool enableShadows = true;
	public bool blitShadowsOnly = false;

	public enum Resolution {
		Low = 0,
		High = 1,
	}

	public Shader pfxShader = null;
	private Material pfxMaterial = null;

	[Range(0.0f, 1.5f)]
	public float threshold = 0.25f;
	
	[Range(0.0f, 100.0f)]
	public float intensity = 0.75f;
	
	[Range(0.25f, 5.5f)]
	public float blurSize = 1.0f;
	
	[Range (1, 4)]
	public int blurIterations = 2;

	public Color bloomColor = Color.white;
	[Range(0.0f, 10.0f)]
	public float bloomColorIntensity = 1.0f;


	[Tooltip("Center point.")]
	public Vector2 Center = new Vector2(0.5f,0.5f);

	[Range(-100f,100f)]
	[Tooltip("Smoothness of the vignette effect.")]
	public float Sharpness = 32f;

	[Range(0f,100f)]
	[Tooltip("Amount of vignetting on screen.")]
	public float Darkness = 28f;

	[Range(0f,200f)]
	[Tooltip("Expands or shrinks the overall range of tonal values in the vignette area.")]
	public float Contrast = 20f;

	[Range(0f,200f)]
	[Tooltip("Blends the contrast change toward the edges of the vignette effect.")]
	public float EdgeBlending = 0f;

	public Vector3 ContrastCoeff = new Vector3(0.5f, 0.5f, 0.5f);

	private Camera distortionCamComponent = null;
	private GameObject distortionCamObject = null;
	private Camera mainCamera = null;

	[Range(0, 32)]
	[Tooltip("Specify which Layer should be rendered to the distortion buffer.")]
	public int distortionLayer = 9;

	[Range(0, 32)]
	[Tooltip("Specify which Layer should be rendered to the distortion buffer AND normal buffer.")]
	public int distortionAndColorLayer = 10;

	[Range(1, 4)]
	[Tooltip("Controls the size of the distortion buffer: 1 = 1/1, 2 = 1/2, 3 = 1/3, 4 = 1/4")]
	public int distortionFraction = 1;

	[Range(0, 200)]
	[Tooltip("Full value for color equals one pixel of distortion, scaled by this value.")]
	public float distortionScale = 1f;

	private Matrix4x4 _ColorNormalRotationMatrix = default( Matrix4x4 );

	private RenderTexture shadowTexture = null;

	[Range(1, 4)]
	public int shadowDivisor = 1;
	private GameObject shadowObject = null;
	private Camera shadowCamera = null;

	public bool IsUsed
	{
		get
		{
			return enableBloom || enableVignette || enableDistortion || enableShadows;
		} 
	}

	public override bool CheckResources () 
    {
		CheckSupport (false);

        if (pfxShader == null)
        {
            pfxShader = Shader.Find("BELNEZA/BELNEZA_PostEffectsUltimate");
        }
        if (!pfxShader) Debug.LogError("Could not find shader");

        pfxMaterial = CheckShaderAndCreateMaterial (pfxShader, pfxMaterial);

		if (!isSupported) {
			ReportAutoDisable ();
		}

		return isSupported;
	}

	void Start()
	{
        mainCamera = gameObject.GetComponent<Camera>();
        mainCamera.depthTextureMode = DepthTextureMode.None;

        if (mainCamera != null && enableDistortion) mainCamera.depthTextureMode = DepthTextureMode.Depth;

		// The rotation matrix rows are normal ≈ (0.894, 0, -0.447), tangent ≈ (-0.183, 0.913,
		// -0.365) and up (0.5, 0.5, 1), which is left unnormalized with length 1.5.
		Vector3 up = new Vector3 (0.5f, 0.5f, 1.0f);
		Vector3 right = new Vector3 (0.0f, 1.0f, 0.0f);

		Vector3 normal = Vector3.Cross( right, up );
		normal.Normalize();
		
		Vector3 tangent = Vector3.Cross (up, normal );
		
		tangent.Normalize();
		
		_ColorNormalRotationMatrix.SetRow (0, new Vector4 (normal [0], normal [1], normal [2], 0.0f));
		_ColorNormalRotationMatrix.SetRow (1, new Vector4 (tangent [0], tangent [1], tangent [2], 0.0f));

		_ColorNormalRotationMatrix.SetRow (2, new Vector4 (up [0], up [1], up [2], 0.0f));
		_ColorNormalRotationMatrix.SetRow (3, new Vector4 (0.0f, 0.0f, 0.0f, 1.0f));
		
		enableDistortion = false;

		if (RenderGlobals.Instance != null)
		{
			RenderGlobals.Instance.RegisterPostEffectsController(this);
		}
		else
		{
			Debug.LogError("No RenderGlobals found.");
		}
	}

	void DestroyDistortionCamera()
	{
		if (distortionCamObject)
		{
			GameObject.Destroy(distortionCamObject);
		}

		distortionCamObject = null;
		distortionCamComponent = null;
	}

	void CreateDistortionCamera()
	{
		if (distortionCamObject == null)
		{
			distortionCamObject = GameObject.Find("Distortion Camera");
		}
		
		if (distortionCamObject == null)
		{
			distortionCamObject = new GameObject();
			distortionCamObject.name = "Distortion Camera";
		
			// The Camera is only added when the object is created here, not when an existing
			// "Distortion Camera" is found.
			if (distortionCamObject != null && distortionCamComponent == null)
			{
				distortionCamComponent = distortionCamObject.AddComponent<Camera>();
				distortionCamComponent.CopyFrom(mainCamera);
				distortionCamComponent.clearFlags = CameraClearFlags.SolidColor;
				// This clear colour equals the `up` vector used to build the colour-normal matrix
				// in Start.
				distortionCamComponent.backgroundColor = new Color(0.5f, 0.5f, 1.0f, 1.0f);
				distortionCamComponent.depthTextureMode = DepthTextureMode.None;

				if (distortionCamComponent == null)
				{
					Debug.LogError ("Unable to create Camera");
				}
			}
		}
	}

	/// <summary>
	/// Callback that is triggered when disabling the PostEffectsContoller component.
	/// Will clean up all created resources.
	/// </summary>
	void OnDisable ()
    {
        // CheckResources re-creates the material on the next render after this.
        if (pfxMaterial)
        {
            DestroyImmediate(pfxMaterial);
        }

		DestroyDistortionCamera();

	}

	void OnDestroy ()
    {
		// Release frees the GPU memory; Destroy removes the object itself.
		if (shadowTexture != null) {
			shadowTexture.Release ();
			Destroy (shadowTexture);
		}
	}

	void Update()
	{
		// keep the camera up2date
		if (distortionCamObject != null)
		{
			distortionCamObject.transform.position = mainCamera.transform.position;
			distortionCamObject.transform.rotation = mainCamera.transform.rotation;
		
			if (distortionCamComponent != null)
			{
				// Kept disabled so it renders only through SetupDistortion.
				distortionCamComponent.enabled = false;
			}
		}

	}

	/// <summary>
	/// Callback that is triggered before rendering the current camera.
	/// </summary>
	void OnPreRender ()
	{
		if (enableShadows) {
			if (mainCamera == null) {
				mainCamera = gameObject.GetComponent<Camera> ();
			}

			Matrix4x4 p = GL.GetGPUProjectionMatrix (mainCamera.projectionMatrix, false);
			// Without the GPU adjustment, the projection would not match the platform's clip-space
			// conventions.
			Shader.SetGlobalMatrix ("_World2Projection", p * mainCamera.worldToCameraMatrix);

			if (shadowObject == null) {
				shadowObject = new GameObject ();
				shadowObject.name = "ShadowCameraObject";

				shadowObject.transform.parent = this.gameObject.transform;
				shadowObject.transform.localPosition = Vector3.zero;
				shadowObject.transform.localRotation = Quaternion.identity;
				// The camera on this inactive object is never rendered automatically; it only
				// draws through the RenderWithShader call below.
				shadowObject.SetActive (false);
			}

			if (shadowCamera == null) {
				shadowCamera = shadowObject.AddComponent<Camera> ();
				shadowCamera.enabled = false;
			}
			int characterLayer = LayerMask.NameToLayer ("Character");

			// CopyFrom overwrites culling mask, clear flags and target texture, so the overrides
			// below must come after it each frame.
			shadowCamera.CopyFrom (mainCamera);
			shadowCamera.cullingMask = 1 << characterLayer;
			shadowCamera.clearFlags = CameraClearFlags.SolidColor;
			shadowCamera.backgroundColor = Color.black;

			// The size is fixed when the texture is first made: e.g. 1920x1080 with shadowDivisor
			// 2 gives 960x540. Later changes to the resolution or divisor do not resize it.
			if (shadowTexture == null) {
				shadowTexture = new RenderTexture (mainCamera.pixelWidth / shadowDivisor, mainCamera.pixelHeight / shadowDivisor, 0, RenderTextureFormat.Default);
			}

			if (shadowTexture == null) {
				Debug.LogError ("-=-=-=-  shadowTexture is NULL -=-=-=-");
				enableDistortion = false;
			}
			else {
				// After a Release in OnRenderImage, IsCreated is false again, so these settings
				// are reapplied and the texture is re-created before the next shadow render.
				if (!shadowTexture.IsCreated ()) {
					shadowTexture.wrapMode = TextureWrapMode.Clamp;
					shadowTexture.useMipMap = false;
					shadowTexture.antiAliasing = 4;

					shadowTexture.Create ();
				}
			}

			shadowCamera.targetTexture = shadowTexture;

			Shader shadowShader = Shader.Find ("BELNEZA/Internal/Character Shadow");
			if (shadowShader == null) {
				Debug.LogError ("-=-=-=-  BELNEZA/Internal/Character Shadow: SHADER NOT FOUND  -=-=-=-");
			}

			// With the "RenderType" replacement tag, objects whose shader has no matching
			// RenderType subshader are skipped.
			shadowCamera.RenderWithShader (shadowShader, "RenderType");

			Shader.SetGlobalTexture ("_ShadowTexture", shadowTexture);
		}
	}

	/// <summary>
	/// Callback for processing the image at the end of the rendering process.
	/// </summary>
	/// <param name='source'>
	/// Source.
	/// </param>
	/// <param name='destination'>
	/// Destination.
	/// </param>
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		// If resources are unsupported, the frame still reaches the screen unprocessed.
		if (CheckResources() == false)
		{
			Graphics.Blit (source, destination);
            Debug.LogError("-=-=-=-  PFX SHADER NOT SUPPORTED  -=-=-=-");
            return;
		}

		// Freed while shadows are off; OnPreRender re-creates it before the next frame that
		// draws into it.
		if (!enableShadows) {
			if (shadowTexture)
				shadowTexture.Release ();
		}

		Shader.SetGlobalMatrix ("_ColorNormalRotationMatrix", _ColorNormalRotationMatrix);

		RenderTexture bloomRenderBuffer1 = null;
		RenderTexture bloomRenderBuffer2 = null;

		enableDistortion = false;
		if (!SystemInfo.SupportsRenderTextureFormat (RenderTextureFormat.ARGBHalf))
		{
			enableDistortion = false;
		}

		// Bloom and distortion are applied only on the vignette path; with the vignette off the
		// frame is copied unchanged.
		if (enableVignette)
		{
			if (enableBloom)
			{
				if (enableDistortion)
				{
					SetupDistortion(source, ref bloomRenderBuffer2);
					SetupBloom(source, ref bloomRenderBuffer1, bloomRenderBuffer2);
					SetupVignette();

					Graphics.Blit(source, destination, pfxMaterial, 4); // vignette and bloom and distortion
				}
				else
				{
					SetupBloom(source, ref bloomRenderBuffer1);
					SetupVignette();

					Graphics.Blit(source, destination, pfxMaterial, 3); // vignette and bloom and shadows
				}
			}
			else
			{				
				SetupVignette();
				Graphics.Blit (source, destination, pfxMaterial, 2); // vignette and shadows
			}
		}
		else
		{
			Graphics.Blit (source, destination);
		}

		// Both buffers belong to this frame and are released only after the final blit has read
		// them.
		if (bloomRenderBuffer1 != null)
		{
			RenderTexture.ReleaseTemporary(bloomRenderBuffer1);
		}

		if (bloomRenderBuffer2 != null)
		{
			RenderTexture.ReleaseTemporary(bloomRenderBuffer2);
		}
	}

	void SetupVignette ()
	{			
		// Scales the inspector values to shader units: the defaults 32, 28, 20 and 0 become 0.32,
		// 0.56, 0.2 and 0.
		pfxMaterial.SetVector ("_VignetteParameters", new Vector4 (Sharpness * 0.01f, Darkness * 0.02f, Contrast * 0.01f, EdgeBlending * 0.01f));
		pfxMaterial.SetVector ("_VignetteCoeffs", ContrastCoeff);		
		pfxMaterial.SetVector ("_VignetteCenter", Center);
	}

	/// <summary>
	/// Setup the bloom values and create the resulting `bloomTex`.
	/// </summary>
	/// <param name="source">The rendered image.</param>
	/// <param name="bloomTex">This is the render texture the final result gets rendered to.</param>
	/// <param name="distortionTex">Optional distortion RenderTexture.</param>
	void SetupBloom (RenderTexture source, ref RenderTexture bloomTex, RenderTexture distortionTex = null)
	{
		int divider = 4;
		float relativeBlurSize = 0.5f;
		// With blurSize 1.0, the spread is 0.6 * 0.5 = 0.3.
		float bloomBlurValue = blurSize * 0.6f;

		// set global values
		pfxMaterial.SetVector ("_BloomParameters", new Vector4 (bloomBlurValue * relativeBlurSize, bloomColorIntensity, threshold, intensity));
		pfxMaterial.SetColor ("_BloomColor", bloomColor);

		if (distortionTex != null)
		{
			pfxMaterial.SetTexture("_Distortion", distortionTex);
		}

		source.filterMode = FilterMode.Bilinear;
		// For example, 1920x1080 gives a 480x270 bloom buffer.
		int width = source.width / divider;
		int height = source.height / divider;
		
		bloomTex = RenderTexture.GetTemporary (width, height, 0, source.format);
		bloomTex.filterMode = FilterMode.Bilinear;

		// Shader pass: 5 = Bloom - Distortion
		if (distortionTex != null)
		{
			Graphics.Blit (source, bloomTex, pfxMaterial, 5);
		}
		// Shader pass 1 = Bloom - Threshold & Downsampling
		else
		{
			Graphics.Blit (source, bloomTex, pfxMaterial, 1);
		}

		// blur: we do a blur render pass for each iteration					
		for (int i = 0; i < blurIterations; i++)
		{
			// Each pass widens the spread by one: 0.3, then 1.3 for two iterations.
			pfxMaterial.SetVector ("_BloomParameters", new Vector4 (bloomBlurValue * relativeBlurSize + (i * 1.0f), bloomColorIntensity, threshold, intensity));

			// temp texture
			RenderTexture blurTexTemp = RenderTexture.GetTemporary (width, height, 0, source.format);
			blurTexTemp.filterMode = FilterMode.Bilinear;

			// Shader pass 0 = Bloom - Gaussian filtering
			Graphics.Blit (bloomTex, blurTexTemp, pfxMaterial, 0);
			
			// The previous buffer is freed once blurred, so only the last one survives. With zero
			// iterations, the threshold result is used directly.
			RenderTexture.ReleaseTemporary(bloomTex);
			
			// your bloom texture now equals your temp texture
			bloomTex = blurTexTemp;
		}

		// Put it all together
		pfxMaterial.SetTexture ("_Bloom", bloomTex);						
		// Reset to the un-offset spread so the final composite does not use the last iteration's
		// value.
		pfxMaterial.SetVector ("_BloomParameters", new Vector4 (bloomBlurValue * relativeBlurSize, bloomColorIntensity, threshold, intensity));
	}

	///Setup texture and parameters for distortion effect.
	/// The distortion texture is drawn by a second camera using a specific `distortionLayer` mask.
	/// The resulting texture is used to define the color offset of the final image.
	void SetupDistortion (RenderTexture source, ref RenderTexture temp)
	{
		if (distortionCamComponent == null)
		{
			return;
		}

		// render to our depth and color buffers
		distortionCamComponent.cullingMask = (1 << distortionLayer) | (1 << distortionAndColorLayer);

		// Try to create the buffer for our distortion pass
		if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf))
		{
			// For example, distortionFraction 2 on 1920x1080 gives 960x540. The caller releases
			// this buffer.
			temp = RenderTexture.GetTemporary(source.width / distortionFraction, source.height / distortionFraction, 0, RenderTextureFormat.ARGBHalf);
		}
		else
		{
			// Though distortion should already be disabled by now, try our best to avoid unreadable errors
			Debug.LogError("ARGBHalf is not supported on this device - distortion should already be disabled, but it is not");
			distortionScale = Mathf.Min(distortionScale, 100.0f);
			temp = RenderTexture.GetTemporary(source.width / distortionFraction, source.height / distortionFraction, 0, source.format);
			enableDistortion = false;
		}

		if (temp == null)
		{
			Debug.LogError ("-=-=-=-  tempTexture is NULL -=-=-=-");
			enableDistortion = false;
		}

		distortionCamComponent.targetTexture = temp;

		Shader distortionShader = Shader.Find("BELNEZA/Internal/BELNEZA_DistortionLayer");
		if (distortionShader == null)
		{
			Debug.LogError ("-=-=-=-  BELNEZA/Internal/BELNEZA_DistortionLayer: SHADER NOT FOUND  -=-=-=-");
		}

		distortionCamComponent.RenderWithShader(distortionShader, "RenderType");

		pfxMaterial.SetVector ("_DistortionParameters", new Vector4(distortionScale,0,0,0));
		pfxMaterial.SetTexture ("_Distortion", temp);
	}
}
