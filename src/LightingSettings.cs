/*
 * Works out the scene's lighting each frame from a day cycle and a weather sequence, then layers
 * menu and startup presets over it and applies the result. Update advances a tick clock, reads
 * desiredGameplayState, which turns play time and camera distance into a time of day and a pair of
 * weathers, and blends those into a LightingState. Each Weather turns time of day into a blend of
 * its preset files. Nested ParticleEffect entries follow the blended state's effect strengths by
 * spawning, scaling and removing prefab instances. The static Instance is set in Start, so
 * mainLight returns null until then.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class LightingSettings : MonoBehaviour
{
    private static LightingSettings s_Instance;

    public static Light mainLight
    {
        get
        {
            if (s_Instance != null)
            {
                return s_Instance.directionalLight;
            }
            return null;
        }
    }

	/// <summary>
	/// Length of one full day cycle in real minutes; zero or less keeps the day fraction at 0.
	/// </summary>
	public float minutesPerDay = 2f;

	public float minutesPerWeatherChange = 1.5f;

	/// <summary>
	/// Camera travel that advances the weather by one step, the same as minutesPerWeatherChange of
	/// play time.
	/// </summary>
	public float metersPerWeatherChange = 100f;

	public float lightZRotation = 20f;

	/// <summary>
	/// Fraction of each weather slot spent blending into the next weather; 0.1 means the blend ends
	/// after the first tenth.
	/// </summary>
	public float weatherChangeLength = 0.1f;

	public LightingStateFile postRenderedHudLighting;

	public LightingStateFile startupSettings;

	public LightingStateFile shopCharacterSelectSettings;

	public LightingStateFile launcherModeLighting;

	public LightingStateFile[] defaultSettings;

	public Weather[] weathers;

	public float timeOfDayOffset = 0f;

	public float weatherTime = 0f;

	public AnimationCurve timeOfDayCycle;

	public AnimationCurve sunDirectionCycle;

	public AnimationCurve shadowStrengthCycle;

	public ParticleEffect[] particleEffects;

	/// <summary>
	/// Highest camera-distance contribution seen so far, so walking back or dying never rewinds the
	/// weather.
	/// </summary>
	private long maxWeatherDistanceTicks = 0L;

	/// <summary>
	/// Play-time clock in TimeSpan ticks, seeded in Update and advanced every frame.
	/// </summary>
	private long currentWeatherTicks;

    /// <summary>
    /// Deterministic integer hash; the final mask keeps the result non-negative, so each weather
    /// index always maps to the same pick.
    /// </summary>
    private int IntegerNoise(int n)
	{
		n = (n >> 13) ^ n;
		return (n * (n * n * 60493 + 19990303) + 1376312589) & 0x7fffffff;
	}

	public void OffsetEffects(Vector3 offset)
	{
		for (int i = 0; i < particleEffects.Length; i++)
		{
			particleEffects[i].Offset(offset);
		}
	}

	public Weather GetWeather(int weatherIndex)
	{
		// Indices up to 5 always give the first weather, so the opening stretch looks the same
		// every run.
		if (weatherIndex > 5)
		{
			int totalWeight = 0;
			foreach (Weather weather in weathers)
			{
				totalWeight += weather.chance * 2000;
			}
			// For example, chances 10 and 30 give a total of 80000, and a pick below 20000 selects
			// the first weather.
			int pick = Utils.Mod(IntegerNoise(weatherIndex), totalWeight);
			foreach (Weather weather in weathers)
			{
				pick -= weather.chance * 2000;
				if (pick < 0)
				{
					return weather;
				}
			}
		}
		// Also reached if the subtraction loop never goes below zero.
		return weathers[0];
	}

	public LightingState desiredGameplayState
	{
		get
		{
			// TimeSpan ticks are 100 ns, so the default 2 minutes is 1,200,000,000 ticks and a
			// clock at 1,800,000,000 gives a day fraction of 0.5.
			long dayTicks = TimeSpan.FromMinutes(minutesPerDay).Ticks;
			long weatherChangeTicks = TimeSpan.FromMinutes(minutesPerWeatherChange).Ticks;
			long playTicks = currentWeatherTicks;
			if (!Application.isPlaying)
			{
				playTicks = 0L;
			}
			long weatherTicks = playTicks;
			float dayFraction;
			if (dayTicks > 0)
			{
				dayFraction = (float)(playTicks % dayTicks) / dayTicks;
			}
			else
			{
				dayFraction = 0f;
			}
			long ticksPerMeter = 100000L;
			// A non-positive change time falls back to a fixed length and drops play time, so only
			// distance moves the weather.
			if (weatherChangeTicks <= 0L)
			{
				weatherChangeTicks = 100000L;
				weatherTicks = 0L;
			}
			if (metersPerWeatherChange > 0f)
			{
				// The defaults give 900,000,000 ticks over 100 m, which is 9,000,000 ticks per
				// meter.
				ticksPerMeter = (long)((float)weatherChangeTicks / metersPerWeatherChange);
				float cameraZ = MainCamera.InstancePos.z;
				// Whole distance units plus the camera's fractional z, both converted to ticks.
				long distanceTicks = Game.Instance.GetDistanceForWorldPosition(cameraZ) * ticksPerMeter + (long)(Utils.Mod(cameraZ, 1f) * ticksPerMeter);
				if (distanceTicks < maxWeatherDistanceTicks || Game.Instance.HasPlayerDied)
				{
					distanceTicks = maxWeatherDistanceTicks;
				}
				else
				{
					maxWeatherDistanceTicks = distanceTicks;
				}
				weatherTicks += distanceTicks;
			}
			long weatherIndex = weatherTicks / weatherChangeTicks;
			// Fraction of the way through the current weather slot, in [0,1) for non-negative
			// ticks.
			float weatherChangeProgress = (float)(weatherTicks - weatherIndex * weatherChangeTicks) / weatherChangeTicks;
			Weather weather = GetWeather((int)weatherIndex);
			Weather nextWeather = GetWeather((int)weatherIndex + 1);
			float timeOfDay = timeOfDayCycle.Evaluate(dayFraction);
			float sunAngle = sunDirectionCycle.Evaluate(dayFraction);
			Vector3 defaultDirection = Quaternion.Euler(sunAngle, 0f, 0f) * Quaternion.Euler(0f, 0f, lightZRotation) * Vector3.down;
			// Blends from the current weather into the next one during the first
			// weatherChangeLength of the slot, after which the next weather holds until the slot
			// ends.
			LightingState result = LightingState.Lerp(weather.GetState(timeOfDay, defaultDirection), nextWeather.GetState(timeOfDay, defaultDirection), Mathf.InverseLerp(0f, weatherChangeLength, weatherChangeProgress));
			result.shadowStrength *= shadowStrengthCycle.Evaluate(dayFraction);
			if (Game.Instance.HasPlayerDied && BiPed.Instance.unscaledTimeSinceDeath < Game.Instance.deathCamera.zoomOutAtTime)
			{
				// Ramps up over 0.2 s after death and back down over the last 0.1 s before the
				// death camera zooms out.
				float t = Mathf.InverseLerp(0f, 0.2f, BiPed.Instance.unscaledTimeSinceDeath) * Mathf.InverseLerp(Game.Instance.deathCamera.zoomOutAtTime, Game.Instance.deathCamera.zoomOutAtTime - 0.1f, BiPed.Instance.unscaledTimeSinceDeath);
				result.screenEffects = LightingState.ScreenEffects.Lerp(result.screenEffects, screenEffectDuringZoomIn, t);
			}
			float alpha = result.globalColoring.a;
			if (Application.isPlaying)
			{
				// Darkens RGB by up to half; the alpha saved above is restored afterward.
				result.globalColoring *= Mathf.Lerp(1f, 0.5f, darkenWorldAmount);
			}
			else
			{
				result.globalColoring = Color.white;
			}
			result.globalColoring.a = alpha;
			return result;
		}
	}

	public static LightingSettings Instance
	{
		get
		{
			return s_Instance;
		}
	}

	public LightingState.ScreenEffects screenEffectDuringZoomIn;

	public LightingState.ScreenEffects screenEffectAfterZoomIn;

	public int selectedIndex = 0;

    /// <summary>
    /// Update runs once right away so the lighting is applied before the first frame.
    /// </summary>
    private void Start()
    {
        s_Instance = this;
        if (Application.isPlaying)
        {
            selectedIndex = UnityEngine.Random.Range(0, 10000);
        }
        Update();
    }

    [NonSerialized]
	public LightingState m_currentState;

    private int m_frames = 0;

    public Light directionalLight;

    public Light secondaryLight;

    private LightingState m_gameplayState;

    private float darkenWorldAmount;

	private void OnDestroy()
	{
		selectedIndex = 0;
	}

	private void Update()
	{
		// Seeds the clock from the time since play started, so the weather continues from there.
		if (currentWeatherTicks == 0)
		{
			currentWeatherTicks = Inventory.Instance.StartedPlayingAtTime.TimeSince.Ticks;
		}
		double deltaTime = Time.deltaTime;
		if (Input.GetKey(KeyCode.W))
		{
			// Holding W advances the lighting clock ten times faster.
			deltaTime *= 10.0;
		}
		currentWeatherTicks += TimeSpan.FromSeconds(deltaTime).Ticks;
		if (!Application.isPlaying)
		{
			this.m_frames = 0;
		}
		float darkenTarget = 0f;
		if (Game.Instance.IsPaused)
		{
			darkenTarget = 0.5f;
		}
		else if (Game.Instance.mainButtons.shouldDarkenWorld)
		{
			darkenTarget = 1f;
		}
		// Eases toward the target at 4 units per unscaled second: 0.5 when paused, 1 when the main
		// buttons ask for darkening.
		darkenWorldAmount = Utils.MoveTowards(darkenWorldAmount, darkenTarget, Game.unscaledDeltaTime * 4f, 1f);
		m_gameplayState = desiredGameplayState;
		LightingState settings = m_gameplayState;
		bool isInCharacterSelect = Game.Instance.IsInCharacterSelect;
		float characterSelectMenuAmount = Game.Instance.characterSelectMenuAmount;
		// Blends are applied in order (character select, launcher, startup), so a later preset
		// wins over an earlier one.
		if (shopCharacterSelectSettings != null && characterSelectMenuAmount > 0f)
		{
			settings = LightingState.Lerp(settings, shopCharacterSelectSettings.settings, Game.GetDistanceForTime(characterSelectMenuAmount));
		}
		if (launcherModeLighting != null && Game.Instance.launcherInAmount > 0f)
		{
			settings = LightingState.Lerp(settings, launcherModeLighting.settings, Game.GetDistanceForTime(Game.Instance.launcherInAmount));
		}
		float startupAmount = 1f - Game.Instance.startupCameraTransitionOutAmount;
		if (startupSettings != null && startupAmount > 0f)
		{
			settings = LightingState.Lerp(settings, startupSettings.settings, Game.GetDistanceForTime(startupAmount));
		}
		m_currentState = settings;
		m_currentState.ApplyState(true);
		if (Application.isPlaying)
		{
			for (int i = 0; i < particleEffects.Length; i++)
			{
				// settings.effect is indexed alongside particleEffects, so it needs an entry for
				// each effect.
				particleEffects[i].Update(settings.effect[i]);
			}
		}
    }

	[Serializable]
	public class Weather
	{
		public LightingStateFile morning;

		public LightingStateFile midday;

		public LightingStateFile afternoon;

		public LightingStateFile night;

		/// <summary>
		/// Relative weight in GetWeather; each unit counts as 2000 in the weighted pick.
		/// </summary>
		public int chance = 10;

		public LightingState GetStateForIndex(int index, Vector3 defaultDirection)
		{
			// Wraps any index into 0 to 3, so the sequence midday, afternoon, night, midday
			// repeats.
			index = Utils.Mod(index, 4);
			LightingStateFile lightingStateFile = null;
			switch (index)
			{
			case 0:
				lightingStateFile = midday;
				break;
			case 1:
				lightingStateFile = afternoon;
				break;
			case 2:
				lightingStateFile = night;
				break;
			case 3:
				lightingStateFile = midday;
				break;
			}
			if (lightingStateFile != null)
			{
				LightingState result = lightingStateFile.settings;
				// A preset with zero direction takes the sun direction from the day cycle.
				if (result.direction == Vector3.zero)
				{
					result.direction = defaultDirection;
				}
				return result;
			}
			// A missing preset gives a default state, which is then blended like any other.
			return default(LightingState);
		}

		public LightingState GetState(float t, Vector3 defaultDirection)
		{
			// The integer part picks the slot and the fractional part the blend; t = 1.25 is
			// afternoon moved 0.25 toward night.
			int index = Mathf.FloorToInt(t);
			float fraction = t - (float)index;
			return LightingState.Lerp(GetStateForIndex(index, defaultDirection), GetStateForIndex(index + 1, defaultDirection), fraction);
		}
	}

	[Serializable]
	public class ParticleEffect
	{
        [NonSerialized]
        public GameObject activeEffect;

        public GameObject prefab;

        [NonSerialized]
        public float[] originalEmissionRates;

        [NonSerialized]
        public ParticleSystem[] activeParticleSystems;

        [NonSerialized]
        public AudioSource activeAudioSource;

        /// <summary>
        /// Scratch buffer for Offset; at most 512 particles per system are moved.
        /// </summary>
        public ParticleSystem.Particle[] tempParticles = new ParticleSystem.Particle[512];

		public void Update(float emmisionRate)
		{
			// Spawns lazily, only when the effect becomes visible.
			if (emmisionRate > 0f && activeEffect == null && prefab != null)
			{
				activeEffect = UnityEngine.Object.Instantiate(prefab);
				activeParticleSystems = activeEffect.GetComponentsInChildren<ParticleSystem>(true);
				activeAudioSource = activeEffect.GetComponentInChildren<AudioSource>();
				if (originalEmissionRates == null)
				{
					originalEmissionRates = new float[activeParticleSystems.Length];
					for (int i = 0; i < activeParticleSystems.Length; i++)
					{
						originalEmissionRates[i] = activeParticleSystems[i].emission.rate.constantMax;
					}
				}
			}
			if (activeEffect != null)
			{
				// Removal waits until emission is off and every live particle has died, so
				// particles are not cut off mid-flight.
				bool canDestroy = emmisionRate <= 0f;
				// Keeps the effect level with the camera along z.
				Utils.SetLocalZPosition(activeEffect.transform, MainCamera.InstancePos.z);
				if (activeAudioSource != null)
				{
					activeAudioSource.volume = emmisionRate;
				}
				for (int j = 0; j < activeParticleSystems.Length; j++)
				{
					ParticleSystem particleSystem = activeParticleSystems[j];
					ParticleSystem.EmissionModule emission = particleSystem.emission;
					// Scales each system's captured base rate by the requested strength, which
					// also sets the audio volume.
					emission.rate = new ParticleSystem.MinMaxCurve(originalEmissionRates[j] * emmisionRate);
					emission.enabled = (emmisionRate > 0f);
					if (particleSystem.particleCount > 0)
					{
						canDestroy = false;
					}
				}
				if (canDestroy)
				{
					UnityEngine.Object.Destroy(activeEffect);
					activeParticleSystems = null;
					activeEffect = null;
				}
			}
		}

		public void Offset(Vector3 offset)
		{
			if (activeParticleSystems != null)
			{
				for (int i = 0; i < activeParticleSystems.Length; i++)
				{
					// Only world-space particles need moving; local-space ones follow the
					// transform moved below.
					if (activeParticleSystems[i].simulationSpace == ParticleSystemSimulationSpace.World)
					{
						int particles = activeParticleSystems[i].GetParticles(tempParticles);
						for (int j = 0; j < particles; j++)
						{
							tempParticles[j].position += offset;
						}
						activeParticleSystems[i].SetParticles(tempParticles, particles);
					}
				}
			}
			if (activeEffect != null)
			{
				activeEffect.transform.position += offset;
			}
		}
	}
}
