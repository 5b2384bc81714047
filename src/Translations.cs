using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Translations : ScriptableObject, ISerializationCallbackReceiver
{
    public enum SupportedLanguage
    {
        Unknown = -1,
        English = 0,
        French = 1,
        Italian = 2,
        German = 3,
        Spanish = 4,
        ChineseSimplified = 5,
        ChineseTraditional = 6,
        Japanese = 7,
        Korean = 8,
        Indonesian = 9,
        PortugueseBrazil = 10,
        Turkish = 11,
        Russian = 12,
        Count
    }

    public const int NumSupportedLanguages = (int)SupportedLanguage.Count;

    [System.NonSerialized]
    public SupportedLanguage _deviceLanguage = SupportedLanguage.Unknown;

    public SupportedLanguage deviceLanguage
    {
        get
        {
            if (_deviceLanguage == SupportedLanguage.Unknown)
            {
                switch (Application.systemLanguage)
                {
                    case SystemLanguage.English:
                        _deviceLanguage = SupportedLanguage.English;
                        break;
                    case SystemLanguage.French:
                        _deviceLanguage = SupportedLanguage.French;
                        break;
                    case SystemLanguage.Italian:
                        _deviceLanguage = SupportedLanguage.Italian;
                        break;
                    case SystemLanguage.German:
                        _deviceLanguage = SupportedLanguage.German;
                        break;
                    case SystemLanguage.Spanish:
                        _deviceLanguage = SupportedLanguage.Spanish;
                        break;
                    case SystemLanguage.ChineseSimplified:
                        _deviceLanguage = SupportedLanguage.ChineseSimplified;
                        break;
                    case SystemLanguage.ChineseTraditional:
                    case SystemLanguage.Chinese:
                        _deviceLanguage = SupportedLanguage.ChineseTraditional;
                        break;
                    case SystemLanguage.Japanese:
                        _deviceLanguage = SupportedLanguage.Japanese;
                        break;
                    case SystemLanguage.Korean:
                        _deviceLanguage = SupportedLanguage.Korean;
                        break;
                    case SystemLanguage.Indonesian:
                        _deviceLanguage = SupportedLanguage.Indonesian;
                        break;
                    case SystemLanguage.Portuguese:
                        _deviceLanguage = SupportedLanguage.PortugueseBrazil;
                        break;
                    case SystemLanguage.Turkish:
                        _deviceLanguage = SupportedLanguage.Turkish;
                        break;
                    case SystemLanguage.Russian:
                        _deviceLanguage = SupportedLanguage.Russian;
                        break;
                    default:
                        _deviceLanguage = SupportedLanguage.English;
                        break;
                }
            }

            if (_deviceLanguage == SupportedLanguage.Unknown)
            {
                _deviceLanguage = SupportedLanguage.English;
            }

            return _deviceLanguage;
        }
    }

    public SupportedLanguage currentLanguage
    {
        get
        {
            int index = Inventory.Instance.CurrentLanguage.Value;
            if (index < 0 || index >= NumSupportedLanguages)
            {
                return deviceLanguage;
            }
            return (SupportedLanguage)index;
        }
        set
        {
            int index = (int)value;
            if (index >= 0 && index < NumSupportedLanguages)
            {
                Inventory.Instance.CurrentLanguage.Value = index;
            }
        }
    }

    public void CycleLanguage()
    {
        Inventory.Instance.CurrentLanguage.Value = ((int)currentLanguage + 1) % NumSupportedLanguages;
    }

    [SerializeField]
    private List<string> translationKeys = new List<string>();

    public int NumTranslations
    {
        get { return translationKeys.Count; }
    }

    public string GetTranslationKey(int stringIndex)
    {
        return translationKeys.GetElementOrDefault(stringIndex);
    }

    [System.Serializable]
    public class Language
    {
        public bool showInEditor = false;
        public string name;
        public string localeID;
        public string appStoreLocaleID;
        public List<string> strings = new List<string>();

        public string GetString(int stringIndex)
        {
            if (stringIndex >= 0 && stringIndex < strings.Count)
            {
                return strings[stringIndex];
            }
            return string.Empty;
        }

        public void SetString(int stringIndex, string value)
        {
            if (stringIndex >= 0 && stringIndex < strings.Count)
            {
                strings[stringIndex] = value;
                Translations.Instance.SetDirtyEditor();
            }
        }
    }

    private static Translations __instance = null;
    public static Translations Instance
    {
        get
        {
            if (__instance == null)
            {
                __instance = Resources.Load("Translations") as Translations;
            }

            return __instance;
        }
    }

    public int GenerationId = 1;
    public List<Language> languages = new List<Language>();

    public Language GetLanguage(SupportedLanguage language)
    {
        return languages.GetElementOrDefault((int)language);
    }

    public bool IsTranslated(int stringIndex, SupportedLanguage forLanguage = SupportedLanguage.Unknown)
    {
        string str = GetTranslation(stringIndex, forLanguage);
        return (!string.IsNullOrEmpty(str) && !str.StartsWith("Untranslated"));
    }

    public string GetTranslation(int stringIndex, SupportedLanguage language = SupportedLanguage.Unknown)
    {
        if (language == SupportedLanguage.Unknown)
        {
            language = currentLanguage;
        }

        Language lang = GetLanguage(language);
        if (lang != null)
        {
            return lang.GetString(stringIndex);
        }
        else
        {
            return string.Empty;
        }
    }

    public void SetDirtyEditor()
    {
#if UNITY_EDITOR
        UnityEditor.EditorUtility.SetDirty(this);
#endif
    }

    public int GetTranslationIndex(string key, bool createIfNotThere = false)
    {
        int result = -1;
        if (!string.IsNullOrEmpty(key))
        {
            for (int index = 0; index < translationKeys.Count; index++)
            {
                if (translationKeys[index] == key)
                {
                    result = index;
                    break;
                }
            }

            if (createIfNotThere && result < 0)
            {
                GenerationId++;
                result = translationKeys.Count;
                translationKeys.Add(key);
                foreach (Language language in languages)
                {
                    language.strings.Add("Untranslated " + language.name + " " + key);
                }
                SetDirtyEditor();
            }
        }
        return result;
    }

    public void RemoveTranslationKey(int index)
    {
        if (index >= 0 && index < translationKeys.Count)
        {
            GenerationId++;
            translationKeys.RemoveAt(index);
            foreach (Language language in languages)
            {
                language.strings.RemoveAt(index);
            }
            SetDirtyEditor();
        }
    }

    public void OnBeforeSerialize()
    {

    }

    public void OnAfterDeserialize()
    {
        List<Language> newLanguages = new List<Language>();

        bool migratedLanguages = false;

        for (int newLanguageIndex = 0; newLanguageIndex < NumSupportedLanguages; newLanguageIndex++)
        {
            SupportedLanguage newLanguageIndexAsSupportedLanguage = (SupportedLanguage)(newLanguageIndex);
            string newLanguageName = newLanguageIndexAsSupportedLanguage.ToString();
            Language matchingLanguage = null;

			for (int oldLanguageIndex = 0; oldLanguageIndex < languages.Count; oldLanguageIndex++)
            {
                if (languages[oldLanguageIndex].name == newLanguageName)
                {
                    if (oldLanguageIndex != newLanguageIndex)
                    {
                        migratedLanguages = true;
                    }
                    matchingLanguage = languages[oldLanguageIndex];
                }
            }

            // Didn't find the exact match, so add a new one
            if (matchingLanguage == null)
            {
                migratedLanguages = true;
                matchingLanguage = new Language();
                matchingLanguage.name = newLanguageName;
                for (int i = 0; i < translationKeys.Count; i++)
                {
                    matchingLanguage.strings.Add("Untranslated " + newLanguageName + " " + translationKeys[i]);
                }
            }

            newLanguages.Add(matchingLanguage);
        }

        if (migratedLanguages)
        {
            ++GenerationId;
            languages = newLanguages;
        }
    }

}
