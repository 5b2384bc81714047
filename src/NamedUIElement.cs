/*
 * Adds itself once to the main buttons' named list on Awake, and reports alternateName, or the
 * object name when that is empty.
 */
using UnityEngine;

public class NamedUIElement : MonoBehaviour
	{
		public Vector3 positionalOffsetWhenDissaperaing;
		public string alternateName = string.Empty;
		public string uiName => string.IsNullOrEmpty(alternateName) ? this.transform.name : alternateName;

		void Awake()
		{
			Game.Instance.mainButtons.namedUIElements.AddUnique(this);
		}
	}
