using System;
using UnityEngine;

public class FieldOfViewSetter : MonoBehaviour
{
	[System.NonSerialized]
	public float fieldOfViewOnStart;
	public float desiredXFieldOfView;

	private Camera cam;

	void Start()
	{
		fieldOfViewOnStart = desiredXFieldOfView;
		UpdateFeildOfView();
	}

	void Update()
	{
		UpdateFeildOfView();
	}

	/// <summary>
	/// Applied again just before culling, so the current aspect ratio is used for this frame.
	/// </summary>
	void OnPreCull()
	{
		UpdateFeildOfView();
	}

	public static float GetCorrectFovForXFov( float XFov )
	{
		float invAspect = 1f / Game.aspectRatio;

		//if we're on a tablet we need to scale this wide angle to match
		if( Game.isTablet )
			XFov *= GlobalReferences.Instance.tabletFovScale;

		// When wider than tall, the horizontal angle is used as the vertical one unchanged.
		if( invAspect < 1f )
		{
			return XFov;
		}

		// Aperture is the current width of the screen
		var apertureAtUnit1 = Mathf.Tan( XFov * Mathf.Deg2Rad * 0.5f );
		var targetTan = apertureAtUnit1 * invAspect;
		return Mathf.Atan( targetTan ) * 2f * Mathf.Rad2Deg;
	}

	public void UpdateFeildOfView()
	{
		if( isActiveAndEnabled )
		{
			if( cam == null )
			{
				cam = GetComponent<Camera>();
			}

			if( cam != null )
			{
				if( cam.orthographic )
				{
					// orthographic cameras work on the Y axis?
					float invAspect = 1f / Game.aspectRatio;
					if( invAspect < 1f )
					{
						cam.orthographicSize = desiredXFieldOfView;
					}
					else
					{
						cam.orthographicSize = desiredXFieldOfView * invAspect;
					}
				}
				else
				{
					cam.fieldOfView = GetCorrectFovForXFov( desiredXFieldOfView );
				}
			}
		}
	}
}
