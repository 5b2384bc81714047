/*
 * Drives a second camera that copies the parent camera's lens settings and renders with a separate
 * lighting state and a short shadow distance into MainCamera.mainRenderTarget. It then optionally
 * applies blur, vignette and chromatic aberration before copying the result to the screen. Unity
 * calls OnPreCull, OnPreRender and OnPostRender in that order: the first swaps lighting and shadow
 * distance, the second sets the target, and the last restores both, post-processes and restores
 * the main camera's saved transform and field of view. Materials are built in Start through
 * CheckResources.
 */
using UnityEngine;


public class SecondaryCamera : MonoBehaviour
{
    public Shader vignetteShader;
    public Shader separableBlurShader;
    public Shader chromAberrationShader;
    public Shader convertDepthShader;
    protected bool supportHDRTextures = true;
    protected bool supportDX11 = false;
    protected bool isSupported = true;
    private Material m_VignetteMaterial;
    private Material m_SeparableBlurMaterial;
    private Material m_ChromAberrationMaterial;

    /// <summary>
    /// Reuses m2Create when it is already built from a supported s; otherwise it makes a new
    /// material that is not saved. A missing shader disables the component and an unsupported one
    /// goes through NotSupported; both return null.
    /// </summary>
    protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
    {
        if (!s)
        {
            Debug.Log("Missing shader in " + this.ToString());
            base.enabled = false;
            return null;
        }
        if (s.isSupported && m2Create && m2Create.shader == s)
        {
            return m2Create;
        }
        if (!s.isSupported)
        {
            NotSupported();
            Debug.Log(string.Concat(new object[]
            {
            "The shader ",
            s.ToString(),
            " on effect ",
            this.ToString(),
            " is not supported on this platform!"
            }));
            return null;
        }
        m2Create = new Material(s);
        m2Create.hideFlags = HideFlags.DontSave;
        if (m2Create)
        {
            return m2Create;
        }
        return null;
    }

    /// <summary>
    /// Same lookup as CheckShaderAndCreateMaterial, but it never disables the component or marks it
    /// unsupported; failures just return null.
    /// </summary>
    protected Material CreateMaterial(Shader s, Material m2Create)
    {
        if (!s)
        {
            Debug.Log("Missing shader in " + this.ToString());
            return null;
        }
        if (m2Create && (m2Create.shader == s) && (s.isSupported))
        {
            return m2Create;
        }
        if (!s.isSupported)
        {
            return null;
        }
        else
        {
            m2Create = new Material(s);
            m2Create.hideFlags = HideFlags.DontSave;
            if (m2Create)
            {
                return m2Create;
            }
            return null;
        }
    }

    private void OnEnable()
    {
        isSupported = true;
    }

    private void OnDestroy()
    {
        DestroyImmediate(m_VignetteMaterial);
        DestroyImmediate(m_SeparableBlurMaterial);
        DestroyImmediate(m_ChromAberrationMaterial);
    }

    protected bool CheckSupport()
    {
        return this.CheckSupport(false);
    }

    protected void Start()
    {
        CheckResources();
    }

    /// <summary>
    /// Resets isSupported to true and refreshes the HDR and compute flags before testing. Image
    /// effects and render textures are required, plus the Depth format when needDepth is true, in
    /// which case the camera is also asked for a depth texture.
    /// </summary>
    protected bool CheckSupport(bool needDepth)
    {
        isSupported = true;
        supportHDRTextures = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf);
        supportDX11 = SystemInfo.graphicsShaderLevel >= 50 && SystemInfo.supportsComputeShaders;

        if (!SystemInfo.supportsImageEffects || !SystemInfo.supportsRenderTextures)
        {
            NotSupported();
            return false;
        }

        if (needDepth && !SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Depth))
        {
            NotSupported();
            return false;
        }

        if (needDepth)
            GetComponent<Camera>().depthTextureMode |= DepthTextureMode.Depth;

        return true;
    }

    protected bool CheckSupport(bool needDepth, bool needHdr)
    {
        if (!CheckSupport(needDepth))
            return false;

        if (needHdr && !supportHDRTextures)
        {
            NotSupported();
            return false;
        }

        return true;
    }

    public bool Dx11Support()
    {
        return supportDX11;
    }

    protected void ReportAutoDisable()
    {
        Debug.LogWarning("The image effect " + this.ToString() + " has been disabled as it's not supported on the current platform.");
    }

    private bool CheckShader(Shader s)
    {
        Debug.Log("The shader " + s.ToString() + " on effect " + this.ToString() + " is not part of the Unity 3.2+ effects suite anymore. For best performance and quality, please ensure you are using the latest Standard Assets Image Effects (Pro only) package.");
        if (!s.isSupported)
        {
            NotSupported();
            return false;
        }
        else
        {
            return false;
        }
    }

    protected void NotSupported()
    {
        enabled = false;
        isSupported = false;
        return;
    }

    public enum AberrationMode
    {
        Simple,
        Advanced,
    }

    /// <summary>
    /// CheckSupport resets isSupported first, so it ends false only if platform support or a
    /// shader's support failed during this call; a missing shader disables the component without
    /// changing it.
    /// </summary>
    public bool CheckResources()
    {
        CheckSupport(false);

        m_VignetteMaterial = CheckShaderAndCreateMaterial(vignetteShader, m_VignetteMaterial);
        m_SeparableBlurMaterial = CheckShaderAndCreateMaterial(separableBlurShader, m_SeparableBlurMaterial);
        m_ChromAberrationMaterial = CheckShaderAndCreateMaterial(chromAberrationShader, m_ChromAberrationMaterial);

        if (!isSupported)
            ReportAutoDisable();
        return isSupported;
    }


    private Camera parentCamera;
    private Camera myCamera;

    private void Awake()
    {
        // Starts the search at the parent because GetComponentInParent also checks the object
        // itself and would return this camera.
        parentCamera = transform.parent.GetComponentInParent<Camera>();
        myCamera = GetComponent<Camera>();
    }
    /// <summary>
    /// Holds the quality shadow distance between OnPreCull and OnPostRender.
    /// </summary>
    private float prevShadowDistance = 18f;




    void OnPreCull()
    {
        if (LightingSettings.mainLight != null)
        {
            // The main light's rotation is saved before the HUD lighting state is applied and is
            // put back afterwards, so only that state's other settings take effect.
            Quaternion mainLightRot = LightingSettings.mainLight.transform.rotation;
            LightingSettings.Instance.postRenderedHudLighting.settings.ApplyState(true);
            LightingSettings.mainLight.transform.rotation = mainLightRot;
            myCamera.fieldOfView = parentCamera.fieldOfView;
            myCamera.farClipPlane = parentCamera.farClipPlane;
            myCamera.nearClipPlane = parentCamera.nearClipPlane;
        }

        prevShadowDistance = QualitySettings.shadowDistance;
        // Shadows for this camera are limited to 3 units; OnPostRender restores the saved value.
        QualitySettings.shadowDistance = 3f;

        MainCamera.s_Instance.UpdateAndCaptureSharingFrame();
    }

    void OnPreRender()
    {
        myCamera.clearFlags = CameraClearFlags.SolidColor;
        // Set again every frame because OnPostRender detaches the target texture.
        myCamera.targetTexture = MainCamera.mainRenderTarget;
    }

    void OnPostRender()
    {
        if (LightingSettings.mainLight != null)
        {
            // Reapplies the current lighting state in place of the one OnPreCull applied.
            LightingSettings.Instance.m_currentState.ApplyState(true);
        }

        QualitySettings.shadowDistance = prevShadowDistance;

        RenderTexture target = myCamera.targetTexture;
        myCamera.targetTexture = null;

        if (target != null)
        {
            if (DebugOptions.PostProcessing)
            {
                var effects = LightingSettings.Instance.m_currentState.screenEffects;
                var blurIntensity = effects.blur;
                var vignetteAmount = effects.vignette;
                var chromaticAberration = effects.chromaticAberration;

                var blurSpread = 2f;

                // Post-processing runs only when aberration is positive or when blur or vignette
                // is non-zero.
                var hasBlurOrVignette = Mathf.Abs(blurIntensity) > 0f || Mathf.Abs(vignetteAmount) > 0f;

                if (chromaticAberration > 0f || hasBlurOrVignette)
                {
                    var width = target.width;
                    var height = target.height;

                    // Aspect correction for the shaders: the longer axis is scaled up by the
                    // ratio, moved halfway back towards 1 and doubled. Example: 1920 × 1080 gives
                    // a ratio of 1.778, then (1.778,1,1,1), then (1.389,1,1,1), then
                    // (2.778,2,2,2).
                    float screenAspectRatio = (1f * width) / (1f * height);

                    Vector4 screenScale = Vector4.one;

                    if (screenAspectRatio > 1.0f)
                    {
                        screenScale.x *= screenAspectRatio;
                    }
                    else
                    {
                        screenScale.y *= 1.0f / screenAspectRatio;
                    }

                    screenScale = Vector4.Lerp(screenScale, Vector4.one, 0.5f);
                    screenScale *= 2f;

                    RenderTexture normalTexture = RenderTexture.GetTemporary(width, height, 0, target.format);

                    RenderTexture blurredTexture = null;

                    if (Mathf.Abs(blurIntensity) > 0f)
                    {
                        // The blur works at half resolution: pass 0 of the aberration material
                        // copies the frame down, then two rounds each blur vertically and then
                        // horizontally.
                        blurredTexture = RenderTexture.GetTemporary(width / 2, height / 2, 0, target.format);

                        Graphics.Blit(target, blurredTexture, m_ChromAberrationMaterial, 0);

                        for (int i = 0; i < 2; ++i)
                        {
                            // The vertical offset is blurSpread / 512 ≈ 0.0039 in texture space;
                            // the horizontal one below is divided by the aspect ratio so the blur
                            // spans the same screen distance on both axes.
                            m_SeparableBlurMaterial.SetVector("offsets", new Vector4(0.0f, blurSpread * 1.0f / 512f, 0.0f, 0.0f));

                            RenderTexture temp = RenderTexture.GetTemporary(width / 2, height / 2, 0, target.format);
                            Graphics.Blit(blurredTexture, temp, m_SeparableBlurMaterial);
                            // Each temporary is released as soon as the next pass has read it, so
                            // at most two half-size textures are held at once.
                            RenderTexture.ReleaseTemporary(blurredTexture);

                            m_SeparableBlurMaterial.SetVector("offsets", new Vector4(blurSpread * 1.0f / 512f / screenAspectRatio, 0.0f, 0.0f, 0.0f));

                            blurredTexture = RenderTexture.GetTemporary(width / 2, height / 2, 0, target.format);
                            Graphics.Blit(temp, blurredTexture, m_SeparableBlurMaterial);
                            RenderTexture.ReleaseTemporary(temp);
                        }
                    }

                    if (hasBlurOrVignette)
                    {
                        // 1/(1 − x) − 1 maps 0 to 0 and grows without bound as x nears 1; for
                        // example 0.5 gives 1 and 0.75 gives 3.
                        m_VignetteMaterial.SetFloat("_Intensity", 1f / (1f - vignetteAmount) - 1f);
                        m_VignetteMaterial.SetFloat("_Blur", 1f / (1f - blurIntensity) - 1f);
                        m_VignetteMaterial.SetFloat("_VignetteRadius", effects.vignetteRadius);
                        m_VignetteMaterial.SetTexture("_VignetteTex", blurredTexture);
                        m_VignetteMaterial.SetVector("_ScreenScale", screenScale);

                        Graphics.Blit(target, normalTexture, m_VignetteMaterial, 0);
                    }
                    else
                    {
                        Graphics.Blit(target, normalTexture);
                    }


                    m_ChromAberrationMaterial.SetVector("_ScreenScale", screenScale);
                    m_ChromAberrationMaterial.SetFloat("_ChromaticAberration", chromaticAberration);
                    // Clamp wrap keeps offset samples near the edges from reading the opposite
                    // side of the image.
                    normalTexture.wrapMode = TextureWrapMode.Clamp;
                    // Pass 1 applies the aberration and writes the result back into target.
                    Graphics.Blit(normalTexture, target, m_ChromAberrationMaterial, 1);

                    RenderTexture.ReleaseTemporary(normalTexture);
                    RenderTexture.ReleaseTemporary(blurredTexture);
                }
            }
            
            // Copies the finished image to the screen whether or not post-processing ran.
            Graphics.Blit(target, (RenderTexture)null);
        }

        // Restores the main camera's field of view and transform from cameraStateWas and clears
        // the override state.
        MainCamera.s_Instance.fovSetter.desiredXFieldOfView = MainCamera.cameraStateWas.fov;
        MainCamera.InstanceTransform.position = MainCamera.cameraStateWas.pos;
        MainCamera.InstanceTransform.rotation = MainCamera.cameraStateWas.rot;
        MainCamera.overrideCameraState = default(CameraState);
    }


}
