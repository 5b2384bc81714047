/*
 * Swaps a mesh's materials for cutout variants and drives a mask strength on them while a recent
 * intersection, recorded in a static timestamp shared by all instances, coincides with the object
 * sitting past x = 0.25. Start builds a parallel array of cutout materials once. LateUpdate then
 * ramps the strength each frame and restores the original materials as soon as it is back at zero.
 */
using System;
using UnityEngine;

public class CutHoleIfInFrontOfCamera : MonoBehaviour
{
	public MeshRenderer m_renderer;
	/// <summary>
	/// Shared by every instance, so one recorded intersection affects all of them; starting at -100
	/// keeps the 3-second window closed at launch.
	/// </summary>
	public static float lastIntersectionAtTime = -100f;

	[System.NonSerialized]
	public float onAmount;

	private Material[] originalMaterials;
	private Material[] newMaterials;

	private MaterialPropertyBlock m_propertBlock;

	void Start()
	{
		if( m_renderer == null )
		{
			m_renderer = GetComponent<MeshRenderer>();
		}
		originalMaterials = m_renderer.sharedMaterials;
		newMaterials = new Material[originalMaterials.Length];
		for( int i = 0; i < newMaterials.Length; i++ )
		{
			newMaterials[i] = GlobalReferences.Instance.GetCuttoutVersionOfMaterial( originalMaterials[i] );
		}
	}

	void LateUpdate()
	{
		float timeSinceIntersection = Game.unscaledTime - lastIntersectionAtTime;

		if( transform.position.x > 0.25f && timeSinceIntersection < 3f )
		{
			// Rises at 4 per second and reaches the 0.5 cap in 0.125 s; the fall below runs at
			// 0.25 per second, so it takes 2 s to get from 0.5 back to 0.
			onAmount = Mathf.MoveTowards( onAmount, 0.5f, Game.unscaledDeltaTime * 4f );
		}
		else
		{
			onAmount = Mathf.MoveTowards( onAmount, 0f, Game.unscaledDeltaTime * 0.25f );
		}

		if( onAmount > 0f )
		{
			if( m_propertBlock == null )
			{
				m_propertBlock = new MaterialPropertyBlock();
			}

			m_propertBlock.SetFloat( "_CuttoutMaskScalar", onAmount );
			m_renderer.SetPropertyBlock( m_propertBlock );
			m_renderer.sharedMaterials = newMaterials;
		}
		else
		{
			m_renderer.SetPropertyBlock( null );
			m_renderer.sharedMaterials = originalMaterials;
		}
	}
}
