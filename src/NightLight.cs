/*
 * Sets the attached Light to the lighting state's night amount times defaultIntensity each frame.
 * It switches the light off when that value is not positive or either reduced-shadow option is on.
 */
using UnityEngine;

public class NightLight : MonoBehaviour {


	public float defaultIntensity = 10f;

	Light m_light;

	void Start()
	{
		m_light = GetComponent<Light>();
	}

	void OnEnable()
	{
		Update();
	}

	void Update()
	{
		if(m_light != null)
		{
			float intensity = LightingSettings.Instance.m_currentState.nightLightAmount * defaultIntensity;
			if (Game.Instance.useLessShadows || Game.Instance.useLowResShadows)
				intensity = 0f;
			if(intensity > 0)
			{
				m_light.enabled = true;
				m_light.intensity = intensity;
			}
			else
			{
				m_light.enabled = false;
			}
		}
	}
}
