/*
 * Camera component that swaps the lighting for its own render. Before culling it applies the
 * post-rendered HUD lighting and points the main light along lightDirection. After rendering it
 * restores the current lighting state and that state's direction, so other cameras see the scene
 * lighting.
 */
using UnityEngine;

public class UICamera : MonoBehaviour
{
    private static UICamera _instance;
    public static UICamera Instance
    {
        get
        {
            if (_instance == null)
            {
                // Not cached here: until an enabled instance sets _instance, each access searches
                // the scene again.
                return FindObjectOfType<UICamera>();
            }
            else
            {
                return _instance;
            }
        }
    }

    public static Transform InstanceTransform
    {
        get { return Instance != null ? Instance.transform : null; }
    }

    public LightingSettings lighting;

    [System.NonSerialized]
    public Camera cam;

    public Vector3 lightDirection = Vector3.forward;

    void Awake()
    {
        cam = GetComponent<Camera>();
    }

    void OnEnable()
    {
        _instance = this;
    }

    void OnDisable()
    {
        _instance = null;
    }

    void OnPreCull()
    {
        lighting.postRenderedHudLighting.settings.ApplyState(false);
        LightingSettings.mainLight.transform.rotation = Quaternion.LookRotation(lightDirection);
    }

    void OnPostRender()
    {
        lighting.m_currentState.ApplyState(false);
        LightingSettings.mainLight.transform.rotation = Quaternion.LookRotation(lighting.m_currentState.direction);
    }
}
