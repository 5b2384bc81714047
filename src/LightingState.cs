/*
 * Holds one full lighting setup: lights, ambient trilight colours, background gradient, fog,
 * shader globals, particle-effect weights and screen effects. Lerp returns either endpoint
 * unchanged when t is outside (0,1); otherwise it blends the fields, linearly for colours and
 * floats and spherically for the light direction. ApplyState writes ambient and skybox render
 * settings, global shader values and the scene's main and secondary lights. When asked, it also
 * writes fog, background colours and the main light's direction.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

[Serializable]
public struct LightingState
{
    public Color lightColour;
    public float lightStrength;
    public Color secondaryLightColour;
    public float secondaryLightStrength;
    public Color skyColor;
    public Color equatorColor;
    public Color groundColor;
    public Color backgroundBottomGradient;
    public Color backgroundTopGradient;
    public Color backgroundGroundColor;
    public Color fogColor;
    public float fogStartDistance;
    public float fogEndDistance;

    public float ambience;
    public Color globalColoring;
    public float darkReduction;
    public float shadowStrength;
    public float distantShadowness;
    public float roadHeightOffset;
    public float windowReflectiveness;

    public Vector3 direction;

    public float nightLightAmount;

    [Serializable]
	public struct ParticleEffect
	{
		/// <summary>
		/// Must match the indexer cases below, where 0 to 6 map to rain through citySounds; Lerp
		/// loops over this count.
		/// </summary>
		public const int numEffects = 7;

		public float rain;
		public float snow;
		public float dust;
		public float lava;
		public float birds;
		public float clouds;
        public float citySounds;

		/// <summary>
		/// Gives index access so effects can be blended in a loop. Indices outside 0 to 6 read as
		/// 0, and writes to them are ignored.
		/// </summary>
		public float this[int i]
		{
			get
			{
				switch (i)
				{
					default:
						return 0;
					case 0:
						return rain;
					case 1:
						return snow;
					case 2:
						return dust;
					case 3:
						return lava;
					case 4:
						return birds;
					case 5:
						return clouds;
                    case 6:
                        return citySounds;
				}
			}
			set
			{
				switch (i)
				{
					default:
						break;
					case 0:
						rain = value;
						break;
					case 1:
						snow = value;
						break;
					case 2:
						dust = value;
						break;
					case 3:
						lava = value;
						break;
					case 4:
						birds = value;
						break;
					case 5:
						clouds = value;
						break;
                    case 6:
                        citySounds = value;
                        break;
				}
			}
		}

		/// <summary>
		/// Blends effect by effect; for example, rain 0 and 1 at t 0.25 gives 0.25. Mathf.Lerp
		/// clamps t to [0,1].
		/// </summary>
		public static ParticleEffect Lerp(ParticleEffect a, ParticleEffect b, float t)
		{
			ParticleEffect p = new ParticleEffect();
			for (int i=0; i < numEffects; ++i)
				p[i] = Mathf.Lerp(a[i], b[i], t);
			return p;
		}
    }
	public ParticleEffect effect;
    [NonSerialized]
    public ParticleEffect effectB;

	[Serializable]
	public struct ScreenEffects
	{
		public float chromaticAberration;
		public float vignette;
        public float vignetteRadius;
        public float blur;

		/// <summary>
		/// Blends all four screen-effect values, with t clamped to [0,1] by Mathf.Lerp.
		/// </summary>
		public static ScreenEffects Lerp(ScreenEffects a, ScreenEffects b, float t)
		{
			return new ScreenEffects()
			{
				chromaticAberration = Mathf.Lerp(a.chromaticAberration, b.chromaticAberration, t),
				vignette = Mathf.Lerp(a.vignette, b.vignette, t),
                blur = Mathf.Lerp(a.blur, b.blur, t),
                vignetteRadius = Mathf.Lerp(a.vignetteRadius, b.vignetteRadius, t),
            };
		}
	}
	public ScreenEffects screenEffects;
    
    public static LightingState Lerp(LightingState a, LightingState b, float t)
    {
        // Outside (0,1) an endpoint is returned whole, so t of 0 or 1 matches a or b exactly.
        if (t <= 0)
            return a;
        if (t >= 1)
            return b;
        // Colours and scalars blend linearly, while direction uses Vector3.Slerp so the light
        // turns along an arc. For example, halfway between straight down and straight forward
        // points 45 degrees down.
        return new LightingState()
        {
            lightColour = Color.Lerp(a.lightColour, b.lightColour, t),
            lightStrength = Mathf.Lerp(a.lightStrength, b.lightStrength, t),
            secondaryLightColour = Color.Lerp(a.secondaryLightColour, b.secondaryLightColour, t),
            secondaryLightStrength = Mathf.Lerp(a.secondaryLightStrength, b.secondaryLightStrength, t),
            skyColor = Color.Lerp(a.skyColor, b.skyColor, t),
            equatorColor = Color.Lerp(a.equatorColor, b.equatorColor, t),
            groundColor = Color.Lerp(a.groundColor, b.groundColor, t),
            backgroundBottomGradient = Color.Lerp(a.backgroundBottomGradient, b.backgroundBottomGradient, t),
            backgroundTopGradient = Color.Lerp(a.backgroundTopGradient, b.backgroundTopGradient, t),
            backgroundGroundColor = Color.Lerp(a.backgroundGroundColor, b.backgroundGroundColor, t),
            fogColor = Color.Lerp(a.fogColor, b.fogColor, t),
            fogStartDistance = Mathf.Lerp(a.fogStartDistance, b.fogStartDistance, t),
            fogEndDistance = Mathf.Lerp(a.fogEndDistance, b.fogEndDistance, t),
            ambience = Mathf.Lerp(a.ambience, b.ambience, t),
            globalColoring = Color.Lerp(a.globalColoring, b.globalColoring, t),
            darkReduction = Mathf.Lerp(a.darkReduction, b.darkReduction, t),
            shadowStrength = Mathf.Lerp(a.shadowStrength, b.shadowStrength, t),
            distantShadowness = Mathf.Lerp(a.distantShadowness, b.distantShadowness, t),
            windowReflectiveness = Mathf.Lerp(a.windowReflectiveness, b.windowReflectiveness, t),
            roadHeightOffset = Mathf.Lerp(a.roadHeightOffset, b.roadHeightOffset, t),
            direction = Vector3.Slerp(a.direction, b.direction, t),
            screenEffects = ScreenEffects.Lerp(a.screenEffects, b.screenEffects, t),
            effect = ParticleEffect.Lerp(a.effect, b.effect, t),
            nightLightAmount = Mathf.Lerp(a.nightLightAmount, b.nightLightAmount, t),
        };
    }

    public void ApplyState(bool changeEnvironmentalSettings = true)
    {
        RenderSettings.ambientMode = AmbientMode.Trilight;
        // Ambient colours are scaled by ambience; for example, ambience 0.5 halves skyColor.
        RenderSettings.ambientSkyColor = this.skyColor * ambience;
        RenderSettings.ambientEquatorColor = this.equatorColor * ambience;
        RenderSettings.ambientGroundColor = this.groundColor * ambience;
        RenderSettings.skybox = GlobalReferences.Instance.skyboxMaterial;

        RenderSettings.fogMode = FogMode.Linear;
        // Built-in fog stays off. Fog comes from the _fogColor, _fogStartDistance and
        // _fogEndDistance shader globals and the _FOG_ON keyword set below.
        RenderSettings.fog = false;

        Shader.SetGlobalColor("_globalColoring", globalColoring);
        Shader.SetGlobalFloat("_darkReduction", darkReduction);
        Shader.SetGlobalFloat("_distantShadowness", distantShadowness);
        Shader.SetGlobalFloat("_WindowReflectiveness", windowReflectiveness);

        // Passing false leaves fog, background colours and the main light's direction as they
        // were. Colours, strengths and the other shader globals still update.
        if (changeEnvironmentalSettings)
        {
            Shader.SetGlobalColor("_fogColor", this.fogColor);
            Shader.SetGlobalFloat("_fogStartDistance", this.fogStartDistance);
            Shader.SetGlobalFloat("_fogEndDistance", this.fogEndDistance);
            Shader.SetGlobalColor("_TopSkyboxColor", this.backgroundTopGradient);
            Shader.SetGlobalColor("_BottomSkyboxColor", this.backgroundBottomGradient);
            Shader.SetGlobalColor("_GroundColor", this.backgroundGroundColor);
            // The fog colour's alpha alone switches fog; a zero alpha disables the keyword
            // whatever the distances are.
            bool isFoggy = fogColor.a > 0;
            if (isFoggy)
                Shader.EnableKeyword("_FOG_ON");
            else
                Shader.DisableKeyword("_FOG_ON");
        }
        
        // Light changes are skipped when no LightingSettings instance exists or a light reference
        // is null.
        if (LightingSettings.Instance != null)
        {
            var l = LightingSettings.Instance.directionalLight;
            if (l != null)
            {
                l.color = this.lightColour;
                l.intensity = this.lightStrength;
                l.shadowStrength = this.shadowStrength;
                if (changeEnvironmentalSettings)
                {
                    // LookRotation points the main light along direction.
                    l.transform.rotation = Quaternion.LookRotation(this.direction);
                }
            }
            var l2 = LightingSettings.Instance.secondaryLight;
            if (l2 != null)
            {
                l2.color = this.secondaryLightColour;
                l2.intensity = this.secondaryLightStrength;
                // The secondary light's GameObject is active only while its strength is above
                // zero.
                l2.gameObject.SetActive(secondaryLightStrength > 0);
            }
		}
	}
}
