/*
 * Holds one static TranslationReference per translatable text, keyed by its own field name. The
 * static constructor uses reflection to fill every public static field of that type with a
 * reference built from the field's name, so adding a text only needs a new field declaration, and
 * renaming a field changes its key. It also collects those names into choosableTranslationKeys,
 * behind two fixed entries.
 */
using System.Collections.Generic;

public class Strings
{
    static Strings()
    {
        List<string> newList = new List<string>();
        // The two fixed entries come first, so field names start at index 2 of
        // choosableTranslationKeys.
        newList.Add(" - ");
        newList.Add("???");

        System.Type myType = typeof(Strings);

        // GetFields returns fields in no guaranteed order, so the order of names in the array is
        // not tied to the order of declarations.
        System.Reflection.FieldInfo[] fields = myType.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
        foreach (System.Reflection.FieldInfo stringMember in fields)
        {
            // The type check leaves out choosableTranslationKeys itself, which is also public and
            // static but is a string array.
            if (stringMember.FieldType == typeof(TranslationReference))
            {
                stringMember.SetValue(null, new TranslationReference(stringMember.Name, true));
                newList.Add(stringMember.Name);
            }
        }

        // Assigned after the loop, so the array is built once, when the class is first used.
        choosableTranslationKeys = newList.ToArray();
    }
    
    /// <summary>
    /// Each field below gets its value from the static constructor; none is assigned at
    /// declaration.
    /// </summary>
    public static TranslationReference WinAPrize;
    public static TranslationReference TutorialText;
    public static TranslationReference TutorialTextHold;
    public static TranslationReference TutorialTextHoldNotTooMuch;
    public static TranslationReference TutorialTextCrack;
    public static TranslationReference RestorePurchases;
    public static TranslationReference Credits;
    public static TranslationReference PrivacyPolicy;
    public static TranslationReference Buy;
    public static TranslationReference Faster;
    public static TranslationReference CoinsToGo;
    public static TranslationReference NewBest;
    public static TranslationReference BestScore;
    public static TranslationReference EarnCoins;
    public static TranslationReference OtherPlayerTopScoreFormat;
    public static TranslationReference CoinsEarnedFromAd;
    public static TranslationReference SpecialDelivery;
    public static TranslationReference SpecialDeliveryReadyIn;
    public static TranslationReference YouGotNCoins;
    public static TranslationReference CharacterAmountUnlockedFormating;
    public static TranslationReference NewPieceUnlocked;
    public static TranslationReference GotSamePiece;
    public static TranslationReference DeliveryReadyNotification;
    public static TranslationReference Checkpoint;
    public static TranslationReference ComboPointsFormat;
    public static TranslationReference NumberOfCoinsEarned;
    public static TranslationReference Start;
    public static TranslationReference Combo;
    public static TranslationReference Settings;
    public static TranslationReference NearbyScoreIsOn;
    public static TranslationReference NearbyScoreGot;
    public static TranslationReference TweetTextLowScore;
    public static TranslationReference TweetTextHighScore;
    public static TranslationReference TweetTextOkayScore;
    public static TranslationReference TweetTextBestScore;
    public static TranslationReference RarityUncommon;
    public static TranslationReference RarityRare;
    public static TranslationReference DisableShadows;
    public static TranslationReference Language;
    public static TranslationReference LocaleLanguageName;
    public static TranslationReference Ok;
    public static TranslationReference Cancel;
    public static TranslationReference ShareGif;
    public static TranslationReference FailedToUploadGIF;
    public static TranslationReference GenericCheckConnectionMessage;

    public static TranslationReference AppStoreDescription;
    public static TranslationReference AppStoreName;
    public static TranslationReference AppStoreKeywords;

    public static TranslationReference GooglePlayDescription;
    public static TranslationReference GooglePlayLocaleIds;
    public static TranslationReference GooglePlayShortDescription;
    public static TranslationReference GooglePlayYoutubeVideo;
    public static TranslationReference IAPDescriptionFormat;
    public static string[] choosableTranslationKeys;
}
