/// <summary>
/// The menu the game is in. Gameplay is the state with no other menu open: the main menu before a
/// run, and the run itself.
/// </summary>
public enum MenuState
{
    Gameplay,
    CharacterSelect,
    LauncherSelect,
    Settings,
    Paused
}
