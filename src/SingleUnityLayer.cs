/*
 * Stores one Unity layer index and returns it as a single-bit mask, so layer 5 gives 32.
 */
using System;
using UnityEngine;

[Serializable]
public class SingleUnityLayer
{
	[SerializeField]
	private int m_LayerIndex;

	public int LayerIndex
	{
		get
		{
			return this.m_LayerIndex;
		}
	}

	/// <summary>
	/// Values outside 1..31 are ignored, and the previous index is kept.
	/// </summary>
	public void Set(int _layerIndex)
	{
		if (_layerIndex > 0 && _layerIndex < 32)
		{
			this.m_LayerIndex = _layerIndex;
		}
	}

	public int Mask
	{
		get
		{
			return 1 << this.m_LayerIndex;
		}
	}
}
