/*
 * Drives the end-of-run menus through TestGame's scripted commands and checks the character
 * turntable, buying from it, the settings screen, the pause rules and the Escape key. Most tests
 * start from DeadAtTheMenu, so a run has already ended and the menu is up before any menu button
 * is clicked. Rows of the turntable are moved with fixed screen taps and read back through
 * RowCharacter. Results are read from the game's singletons (Inventory, CharacterTurnTable, BiPed,
 * the main camera) and from PlayerPrefs, after enough frames for each screen to open or close.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Boots past the tutorial, takes a step, falls over and waits for the menu after the run.
    /// </summary>
    public static TestGame DeadAtTheMenu()
    {
        var test = new TestGame();
        // The DistancePlus100 option is set first, then 60 frames pass, the step input is held for
        // 20 frames and 30 more frames run.
        test.Run("option DistancePlus100", "frames 60", "hold 20", "frames 30");
        // The short hold may or may not have killed the player; FallOver is called only when it
        // did not, so either way the run has ended here.
        if (!test.game.HasPlayerDied)
        {
            BiPed.Instance.FallOver(BiPed.DeathType.Stretch);
        }
        // The 300 frames give the death time to play out and the menu time to come up before the
        // caller clicks anything.
        test.Run("frames 300");
        return test;
    }

    /// <summary>
    /// Reads the name of the character whose slice is selected in one turntable row; in these tests
    /// row 1 is the row that the tap at 100,1000 moves and whose choice is saved as SelectedBody.
    /// </summary>
    static string RowCharacter(int row)
    {
        var state = CharacterTurnTable.Instance.scrollStates[row];
        return state.selectedSlice.characterProperties.name;
    }

    [Fact]
    public void CharacterSelectSavesTheChosenPartsAndTheNextRunWearsThem()
    {
        var test = DeadAtTheMenu();
        // Dot is character 1; unlocking only its body lets the body row land on an owned part, so
        // Accept later shows the play icon rather than the shop icon.
        CharacterProperties.GetCharacterProperties(1).GetPropertiesForSliceType(CharacterSlice.Type.Body).Unlock();
        // First visit: one tap moves the body row, Gender is toggled and Back leaves without
        // Accept.
        test.Run("click CharacterSelect", "frames 120", "tap 100 1000", "frames 90", "click Gender", "click Back", "frames 120");
        Assert.False(test.game.IsInCharacterSelect);
        // Leaving by Back keeps the gender switch but saves no body choice, which the missing
        // SelectedBody key shows.
        Assert.True(Inventory.Instance.BeFemale.Bool);
        Assert.False(PlayerPrefs.HasKey("SelectedBody"));

        test.Run("click CharacterSelect", "frames 120", "tap 100 1000", "frames 90");
        Assert.Equal("Dot", RowCharacter(1));
        // Every part on show is owned, so Accept is the play button, not the shop button.
        Assert.Contains("button: Accept (UIButtonPlayIcon)", test.Run("show"));
        test.Run("click Accept", "frames 60");
        Assert.False(test.game.IsInCharacterSelect);
        Assert.False(test.game.HasPlayerDied);
        // Accept writes the selection as legs 0, body 1, head 0: only the body row moved off the
        // first character, Pip, onto Dot at index 1.
        Assert.Equal(new[] { 0, 1, 0 }, new[] { Inventory.Instance.SelectedLegs.Value, Inventory.Instance.SelectedBody.Value, Inventory.Instance.SelectedHead.Value });
        Assert.Equal("Dot", BiPed.Instance.desiredBodySlice.properties.characterProperties.name);
        // The new body is only the desired slice at this point; the BiPed's own properties still
        // name Pip.
        Assert.Equal("Pip", BiPed.Instance.properties.characterProperties.name);
    }

    [Fact]
    public void AcceptWithALockedPartBuysThatPartOrTurnsTheRowsToItsCharacter()
    {
        var test = DeadAtTheMenu();
        var moss = CharacterProperties.GetCharacterProperties(2);
        test.Run("click CharacterSelect", "frames 120", "tap 100 1000", "frames 90");
        // Nothing is unlocked in this test, so the part the first tap reaches is locked and Accept
        // becomes the shop button.
        Assert.Contains("button: Accept (UIButtonShopIcon)", test.Run("show"));
        // A second tap moves the same row on to Moss, whose price then shows.
        test.Run("tap 100 1000", "frames 90");
        Assert.Equal("Moss", RowCharacter(1));
        Assert.Contains("text: $0.99", test.Run("show"));

        // The store answers unpaid: nothing unlocks, the purchase UI comes back, the menu stays.
        test.Run("click Accept", "frames 10");
        Assert.Equal(0, moss.numSlicesUnlocked);
        Assert.True(Inventory.Instance.canInteractWithPurchaseUI);
        Assert.True(test.game.IsInCharacterSelect);
        Assert.False(PlayerPrefs.HasKey("SelectedBody"));

        // A paid purchase unlocks the locked parts on show, here the body alone.
        UnityEngine.Purchasing.UnityPurchasing.CompleteNextPurchaseForTest();
        test.Run("click Accept", "frames 10");
        // Only the part on show was locked in Moss, so one part unlocks and the count goes from 0
        // to 1.
        Assert.True(moss.GetPropertiesForSliceType(CharacterSlice.Type.Body).isUnlocked);
        Assert.Equal(1, moss.numSlicesUnlocked);

        // Dot is won in the launcher and has no product: Accept turns every row to Dot.
        test.Run("tap 100 1200", "frames 90", "click Accept", "frames 120");
        Assert.Equal(new[] { "Dot", "Dot", "Dot" }, new[] { RowCharacter(0), RowCharacter(1), RowCharacter(2) });
        // Dot's parts are not owned, so Accept does not leave character select.
        Assert.True(test.game.IsInCharacterSelect);
    }

    [Fact]
    public void TurntableListsCharactersByUnlockedPartsThenRarityAndHidesLockedHiddenOnes()
    {
        new TestGame();
        var table = CharacterTurnTable.Instance;
        // Re-sorts before each read so every unlock below is reflected, then lists row 0's
        // characters by name.
        Func<string> order = () =>
        {
            table.SortCharacterOrder();
            return string.Join(",", table.scrollStates[0].selectableSlices.Select(s => s.characterProperties.name));
        };
        // With nothing unlocked, Moneybags (character 3) is not listed at all.
        Assert.Equal("Pip,Dot,Moss", order());

        CharacterProperties.GetCharacterProperties(2).GetPropertiesForSliceType(CharacterSlice.Type.Head).Unlock();
        // One unlocked Moss part moves Moss ahead of Dot, which has none.
        Assert.Equal("Pip,Moss,Dot", order());

        CharacterProperties.GetCharacterProperties(3).GetPropertiesForSliceType(CharacterSlice.Type.Legs).Unlock();
        // Unlocking one Moneybags part makes it appear; it has as many unlocked parts as Moss and
        // sorts after it, and both come before Dot.
        Assert.Equal("Pip,Moss,Moneybags,Dot", order());
    }

    [Fact]
    public void SetsModeNearTheListEndSkipsTheHiddenCharacterAndTurnsTheCameraAboutTheWorldUp()
    {
        var test = DeadAtTheMenu();
        var table = CharacterTurnTable.Instance;
        test.Run("click CharacterSelect", "frames 120");

        // Set mode moves every row together instead of one slice at a time.
        table.selectionType = CharacterTurnTable.SelectionType.Set;
        // Two taps on the right side step the list forward; RunLogged returns the log so a thrown
        // exception can be caught in the text.
        var log = test.RunLogged("frames 60", "tap 900 1000", "frames 90", "tap 900 1000", "frames 90");
        Assert.DoesNotContain("Exception", log);
        Assert.False(table.isMostlySlicesSelect);
        // Rows 0 and 2 both land on Moss, so Moneybags, still hidden with no unlocked parts, was
        // skipped.
        Assert.Equal("Moss", RowCharacter(0));
        Assert.Equal("Moss", RowCharacter(2));

        var lag = MainCamera.Instance.GetComponent<LagToTransform>();
        // Worked example: a 30 degree pitch gives forward (0, -0.5, 0.866); turning it 90 degrees
        // about world up gives (0.866, -0.5, 0). Turning about the camera's own up would give (1,
        // 0, 0) instead, which this check rejects.
        lag.transform.rotation = Quaternion.Euler(30f, 0f, 0f);
        var turn = Quaternion.Euler(0f, 90f, 0f);
        lag.RotateAroundPoint(turn, Vector3.zero);
        Assert.True((turn * (Quaternion.Euler(30f, 0f, 0f) * Vector3.forward) - lag.transform.forward).magnitude < 0.001f);
    }

    [Fact]
    public void MenusOpenOnlyAfterADeathAndPauseOnlyDuringARun()
    {
        var test = new TestGame();
        var game = test.game;
        test.Run("hold 20", "frames 30");
        // Menu flags set while the run is still going are ignored and the state stays Gameplay.
        game.IsInSettings = true;
        game.IsInCharacterSelect = true;
        game.IsInLauncherSelect = true;
        Assert.Equal(MenuState.Gameplay, game.menuState);

        game.IsPaused = true;
        Assert.True(game.IsPaused);
        BiPed.Instance.FallOver(BiPed.DeathType.Stretch);
        // One frame after the death the pause is already cleared.
        test.Run("frames 1");
        Assert.False(game.IsPaused);

        game.IsPaused = true;
        // Once the player is dead, pausing is refused, while opening settings is now allowed.
        Assert.False(game.IsPaused);
        game.IsInSettings = true;
        Assert.Equal(MenuState.Settings, game.menuState);
    }

    [Fact]
    public void SettingsSwitchLanguageShowCreditsAndToggleShadowsMusicAndSound()
    {
        var test = DeadAtTheMenu();
        test.Run("click Settings", "frames 120", "click Language", "frames 60", "click German", "frames 60");
        // The saved language is the enum's integer value.
        Assert.Equal((int)Translations.SupportedLanguage.German, Inventory.Instance.CurrentLanguage.Value);
        Assert.Contains("text: Sprache", test.Run("show"));

        test.Run("click Credits", "frames 60", "click Back", "frames 60");
        // Opening the credits alone sets the SeeTheDevelopers achievement flag in PlayerPrefs.
        Assert.Equal(1, PlayerPrefs.GetInt("AchievementUnlocked_SeeTheDevelopers"));

        Assert.Equal(0, QualitySettings.GetQualityLevel());
        // The three toggles are clicked in one command; two frames let them take effect.
        test.Run("click Shadows", "click Music", "click Sound", "frames 2");
        Assert.Equal(0, Inventory.Instance.DisableShadows.Value);
        // Turning shadows on raises the quality level from 0 to 1 and stores 0 in DisableShadows.
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        float music, sound;
        GlobalReferences.Instance.masterMixer.GetFloat("MusicVol", out music);
        GlobalReferences.Instance.masterMixer.GetFloat("SFXVol", out sound);
        // Muting sets both mixer groups to -80 dB, the lowest level an AudioMixer uses.
        Assert.Equal(-80f, music);
        Assert.Equal(-80f, sound);

        test.Run("click Back", "frames 60");
        Assert.False(test.game.IsInSettings);
    }

    [Fact]
    public void EscapePausesAndResumesARunAndQuitsBeforeTheFirstStep()
    {
        var test = new TestGame();
        // Before the first step Escape leaves the app, logged as the Android moveTaskToBack call,
        // and does not pause.
        Assert.Contains("Android: moveTaskToBack", test.RunLogged("key Escape"));
        Assert.False(test.game.IsPaused);

        test.Run("hold 20", "frames 10", "key Escape", "frames 10");
        Assert.True(test.game.IsPaused);
        // A pause during a run stops game time by setting timeScale to 0.
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("button: Unpause", test.Run("show"));

        test.Run("key Escape", "frames 60");
        Assert.False(test.game.IsPaused);
        Assert.True(Time.timeScale > 0f);
        Assert.Contains("button: Pause", test.Run("show"));
    }
}
