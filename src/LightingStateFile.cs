/*
 * Stores one LightingState as an asset that can be created from the editor's Create menu.
 */
using UnityEngine;

[CreateAssetMenu]
public class LightingStateFile : ScriptableObject
{
	public LightingState settings;
}
