/// <summary>
/// The page shown inside the settings menu.
/// </summary>
public enum SettingsSubState
{
    Main,
    Language,
    Credits
}
