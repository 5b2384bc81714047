/*
 * Refers to a translated string by key, resolving it lazily to an index in Translations and
 * caching that index until the translations' generation id changes.
 */
using UnityEngine;

[System.Serializable]
public class TranslationReference : ISerializationCallbackReceiver
{
	public static TranslationReference Empty = new TranslationReference();

	[SerializeField]
	string key;
	
	/// <summary>
	/// Zero means not yet resolved; OnAfterDeserialize resets it so that a loaded reference looks
	/// its key up again.
	/// </summary>
	int generationId;
	int stringIndex;
	bool allowCreation;

	public string Key { get { return key; } }
	
	public int StringIndex
	{
		get
		{
			if(string.IsNullOrEmpty(key))
			{
				// An empty key resolves to -1 without consulting Translations.
				stringIndex = -1;
			}
			else if(generationId == 0 || generationId != Translations.Instance.GenerationId)
			{
				generationId = Translations.Instance.GenerationId;
				stringIndex = Translations.Instance.GetTranslationIndex(key, allowCreation);
			}
			return stringIndex;
		}
	}
	
	public string Translation
	{
		get { return Translations.Instance.GetTranslation(StringIndex, Translations.SupportedLanguage.Unknown); }
	}

	public string GetTranslationForLanguage(Translations.SupportedLanguage lang)
	{
		return Translations.Instance.GetTranslation(StringIndex, lang);
	}
	
	public string Formated(params object[] args)
	{
		// Throws a FormatException if Translation has more placeholders than the supplied
		// arguments.
		return string.Format(Translation, args);
	}
	
	public TranslationReference() {}
	
	public TranslationReference(string key, bool allowCreation)
	{
		this.key = key;
		this.allowCreation = allowCreation;
	}
	public void OnBeforeSerialize()
	{
	}

	public void OnAfterDeserialize()
	{
		generationId = 0;
	}
}
