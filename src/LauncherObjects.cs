/*
 * Keeps the animator's LaunchType integer in step with selectedType. On enable and disable it
 * hides children whose names start with Launcher and moves them to local (0,0,-10).
 */
using UnityEngine;

public class LauncherObjects : MonoBehaviour {

    int m_selectedType;
    public int selectedType
    {
        get
        {
            return m_selectedType;
        }
        set
        {
            m_selectedType = value;

            if (animator == null)
                animator = GetComponent<Animator>();

            // Writes are skipped until the animator is initialized; OnEnable reassigns the stored
            // value so it reaches the animator then.
            if (animator != null && animator.isInitialized)
            {
                animator.SetInteger("LaunchType", m_selectedType);
            }
        }
    }

	// Use this for initialization
	public void OnEnable ()
	{
        selectedType = m_selectedType;

        ResetChildren();
    }

    void ResetChildren()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            if (child.name.StartsWith("Launcher"))
            {
                child.gameObject.SetActive(false);
                child.localPosition = Vector3.forward * -10;
            }
        }
    }

    public void OnDisable()
    {
        // Setting the type to 0 and clearing the Launcher trigger stops the last type or trigger
        // from carrying into the next enable.
        this.selectedType = 0;
        this.animator.ResetTrigger("Launcher");
        ResetChildren();
    }

    public void HitPlayer()
    {
        GetComponentInParent<CharacterLauncherMachine>().HitPlayer();
    }

    public Transform cameraLookat;
    public Transform cameraPosition;
    Animator animator;

    public void CameraShake(float startRadius)
    {
        MainCamera.AddCameraShake(startRadius, 0, 0.5f, 0);
    }

    public void StopTime(float forSeconds)
    {
        Game.Instance.StopTime(forSeconds);
    }
}
