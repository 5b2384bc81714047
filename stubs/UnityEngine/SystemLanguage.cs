// Stand-in for UnityEngine.SystemLanguage: the device languages src maps to its own languages.
namespace UnityEngine
{
    public enum SystemLanguage
    {
        Chinese,
        English,
        French,
        German,
        Indonesian,
        Italian,
        Japanese,
        Korean,
        Portuguese,
        Russian,
        Spanish,
        Turkish,
        ChineseSimplified,
        ChineseTraditional,
        Unknown,
    }
}
