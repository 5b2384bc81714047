/*
 * Mirrors the main camera onto this object's camera: lens settings when both cameras exist, and
 * position, rotation and scale when the main transform exists.
 */
using UnityEngine;

public class CopyMainCamera : MonoBehaviour
{
	private void CopySettings()
	{
		Transform source = MainCamera.InstanceTransform;
		
		Camera fromCamera = MainCamera.Instance;
		Camera toCamera = GetComponent<Camera>();
		if (fromCamera != null && toCamera != null) {
			toCamera.fieldOfView = fromCamera.fieldOfView;
			toCamera.farClipPlane = fromCamera.farClipPlane;
			toCamera.nearClipPlane = fromCamera.nearClipPlane;
		}

		if (source != null)
		{
	        transform.position = source.position;
	        transform.rotation = source.rotation;
	        transform.localScale = source.localScale;
		}
    }

	void Update()
	{
		CopySettings();
	}

    /// <summary>
    /// Copies again just before this camera culls, picking up changes made after Update.
    /// </summary>
    void OnPreCull()
    {
        CopySettings();
    }
}
