/*
 * Picks the supported language whose entry name matches this GameObject's name and shows that
 * language's own name on a child font renderer. On click it stores the language as the current one
 * and ends language selection.
 */
using UnityEngine;

public class LanguageChangeButton : MonoBehaviour {

    Translations.SupportedLanguage language;
	// Use this for initialization
	void Start () {
        // If no name matches, language keeps its default zero value; if several match, the last
        // one wins.
        for (Translations.SupportedLanguage l = Translations.SupportedLanguage.English; l < Translations.SupportedLanguage.Count; ++l)
        {
            var actualLang = Translations.Instance.GetLanguage(l);
            if (actualLang.name == name)
            {
                this.language = l;
            }
        }

        FontRenderer fontRend = GetComponentInChildren<FontRenderer>();
        if (fontRend != null)
        {
            fontRend.SetActualText(Strings.LocaleLanguageName.GetTranslationForLanguage(this.language));
        }

        MeshButton button = GetComponent<MeshButton>();
        if (button != null)
        {
            button.onClick.AddListener(ChangeToThisLanguage);
        }
	}

    public void ChangeToThisLanguage()
    {
        Inventory.Instance.CurrentLanguage.Value = (int)language;
        Game.Instance.IsSelectingLanguage = false;
    }
}
