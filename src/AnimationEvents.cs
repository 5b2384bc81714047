/*
 * Invokes the click event of the first entry whose name matches, so an unmatched name does
 * nothing.
 */
using UnityEngine;
using System;

public class AnimationEvents : MonoBehaviour
{
	[Serializable]
	public class Event
	{
		public string name;
		public UnityEngine.UI.Button.ButtonClickedEvent trigger;
	}
	
	public Event[] events = null;
	
	public void TriggerEvent(string name)
	{
		foreach(var e in events)
		{
			if(e.name == name)
			{
				e.trigger.Invoke();
				break;
			}
		}
	}
}
