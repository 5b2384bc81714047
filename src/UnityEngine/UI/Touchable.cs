/*
 * Subclasses the UI Text component without adding behaviour; Awake only calls the base.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
	public class Touchable : Text {
	
		protected override void Awake ()
		{
			base.Awake();
		}
	}

}
