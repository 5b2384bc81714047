/*
 * Keeps receivers in a circular doubly linked list headed by a lazily made sentinel; Update calls
 * every registered callback once per change in screen size.
 */
using UnityEngine;

public class ScreenChangeReciever
{
	private static ScreenChangeReciever s_sentinel;

	public ScreenChangeReciever Next;
	public ScreenChangeReciever Prev;
	private ChangedCallback Callback;

	private static int prevWidth = 0, prevHeight = 0;

	public static ScreenChangeReciever Sentinel
	{
		get
		{
			if (s_sentinel == null)
			{
				s_sentinel = new ScreenChangeReciever();
				s_sentinel.Next = s_sentinel;
				s_sentinel.Prev = s_sentinel;
			}
			return s_sentinel;
		}
	}

	public void Register(ChangedCallback callback)
	{
		// A null callback or an already-registered receiver is ignored; new receivers go to the
		// head, so the newest is called first.
		if (callback != null && Callback == null)
		{
			this.Callback = callback;
                
			Prev = Sentinel;
			Next = Sentinel.Next;

			Sentinel.Next.Prev = this;
			Sentinel.Next = this;
		}
	}

	public void UnRegister()
	{
		// Links neighbours past this node so iteration skips it.
		if (Callback != null)
		{
			Next.Prev = Prev;
			Prev.Next = Next;

			Prev = null;
			Next = null;
			Callback = null;
		}
	}

	public static bool Update()
	{
		// The stored size starts at 0x0, so the first call fires unless the screen is 0x0; returns
		// whether a change was seen.
		if (prevWidth != Screen.width || prevHeight != Screen.height)
		{
			prevWidth = Screen.width;
			prevHeight = Screen.height;

			for (var ptr = Sentinel.Next; ptr != Sentinel; ptr = ptr.Next)
			{
				ptr.Callback();
			}

			return true;
		}

		return false;
	}

	public delegate void ChangedCallback();
}
