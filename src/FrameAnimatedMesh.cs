/*
 * Swaps a MeshFilter's shared mesh among named frames, either by name through SetFrame or through
 * a float frame index that LateUpdate advances over autoPlayLength seconds, also in the editor.
 * AddMesh builds the list from transforms named with a "Frame_" prefix, with frame 0 kept as the
 * object's own mesh.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class FrameAnimatedMesh : MonoBehaviour
{
	[Serializable]
	public struct MeshFrame
	{
		public string name;
		public Mesh mesh;
	}

	public MeshFrame[] frames = null;

	public float autoPlayLength = 0;
	public float overrideFrame = -1;
	public bool loopAutoPlay = false;
	public bool randomStartingFrame = false;
	public bool killAfterAutoPlay = false;

	MeshFilter filter = null;

	/// <summary>
	/// The first call seeds frame 0 as "Normal" from this object's mesh. The name drops its first
	/// six characters, the length of "Frame_". The search starts at 1 so Normal stays first; e.g.
	/// adding C to [Normal, B, D] inserts at 2, and a name equal to an existing one goes after it.
	/// </summary>
	public void AddMesh(Transform fromTransform)
	{
		if (fromTransform != null)
		{
			if (frames == null || frames.Length == 0)
			{
				frames = new MeshFrame[1];
				frames[0] = new MeshFrame() { name = "Normal", mesh = Utils.GetMesh(transform) };
			}

			Mesh addFrom = Utils.GetMesh(fromTransform);

			if (addFrom != null)
			{
				string name = fromTransform.name.Substring("Frame_".Length);

				// Insert at right spot
				int indexToAdd = frames.Length;
				for (int i = 1; i < frames.Length; i++)
				{
					if (string.Compare(name, frames[i].name) < 0)
					{
						indexToAdd = i;
						break;
					}
				}

				frames = Utils.InsertAt(frames, new MeshFrame() { name = name, mesh = addFrom }, indexToAdd);
			}
		}
	}

	/// <summary>
	/// Falls back to frame 0 when no name matches.
	/// </summary>
	public void SetFrame(string name)
	{
		if (frames == null || frames.Length == 0)
			return;

		if (filter == null)
			filter = GetComponent<MeshFilter>();

		MeshFrame matchingFrame = frames[0];

		foreach (var frame in frames)
		{
			if (frame.name == name)
			{
				matchingFrame = frame;
				break;
			}
		}

		if (filter != null)
			filter.sharedMesh = matchingFrame.mesh;
	}

	public bool HasFrame(string name)
	{
		if (frames == null)
			return false;

		foreach (var frame in frames)
		{
			if (frame.name == name)
				return true;
		}

		return false;
	}

	void OnEnable()
	{
		if (autoPlayLength > 0)
			overrideFrame = 0;

		if (randomStartingFrame)
			overrideFrame = UnityEngine.Random.Range(0, frames.Length);
	}

	void LateUpdate()
	{
		// The floored index is taken before advancing, so the shown frame lags one tick; 10 frames
		// over 2 s advance 5 per second, and a negative value means no override.
		int overrideFrame = Mathf.FloorToInt(this.overrideFrame);

		if (autoPlayLength > 0)
		{
			this.overrideFrame += Time.deltaTime * (frames.Length / autoPlayLength);

			if (this.overrideFrame >= frames.Length)
			{
				if (loopAutoPlay)
				{
					this.overrideFrame = this.overrideFrame % frames.Length;
				}
				else if (killAfterAutoPlay)
				{
					Utils.DestroyObject(gameObject, true);
				}
				else
				{
					// Holds on the last frame; the Length value is clamped to Length - 1 when
					// used.
					this.overrideFrame = frames.Length;
				}
			}
		}

		if (overrideFrame >= 0)
		{
			if (filter == null)
				filter = GetComponent<MeshFilter>();

			if (filter != null)
				filter.sharedMesh = frames[Mathf.Clamp(overrideFrame, 0, frames.Length - 1)].mesh;
		}
	}
}
