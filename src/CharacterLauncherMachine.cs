using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The win-a-prize machine. Once launcher select has fully come in, it takes
/// MainButtons.coinsNeededForNextPrize coins and fires a random slice of a launcher character at
/// the player (too few coins: nothing is spent and the menu is left). The draw is seeded by the
/// saved RandomValueForNextCharacterUnlock, rarer characters are less likely, and a repeat is only
/// possible once a new piece has been won since the last repeat. HitPlayer, sent by the launch
/// animation, reveals the piece and swings the camera to the final view; a press then leaves.
/// </summary>
public class CharacterLauncherMachine : MonoBehaviour
{
    public Transform defaultCameraPosition;
    public Transform defaultCameraLookat;
    public Transform finalCameraPosition;
    public Transform finalCameraLookat;

    public float defaultCameraDrag = 0.9f;
    public float defaultCameraAcceleration = 1f;
    public float finalCameraDrag = 0.8f;
    public float finalCameraAcceleration = 0.5f;
    public float timeToFinalCamera = 1f;

    public FontRenderer resultText;
    public FontRenderer amountUnlockedText;
    public int coinsBackForSamePiece = 25;

    [NonSerialized] public float animatedAmountToFinalCamera;

    LauncherObjects launcher;
    CharacterSliceProperties prize;
    bool prizeIsNew;
    bool hasLaunched;
    bool hasHitPlayer;
    bool inputWasHeld;

    float finalCameraAmount
    {
        get { return Game.GetDistanceForTime(animatedAmountToFinalCamera); }
    }

    /// <summary>
    /// During the launch the camera follows the launcher's own animated camera, when it has one.
    /// </summary>
    Transform startCameraPosition
    {
        get { return hasLaunched && launcher != null && launcher.cameraPosition != null ? launcher.cameraPosition : defaultCameraPosition; }
    }

    Transform startCameraLookat
    {
        get { return hasLaunched && launcher != null && launcher.cameraLookat != null ? launcher.cameraLookat : defaultCameraLookat; }
    }

    public Vector3 currentCameraPosition
    {
        get { return Vector3.Lerp(startCameraPosition.position, finalCameraPosition.position, finalCameraAmount); }
    }

    public Vector3 currentCameraLookat
    {
        get { return Vector3.Lerp(startCameraLookat.position, finalCameraLookat.position, finalCameraAmount); }
    }

    public float currentCameraDrag
    {
        get { return Mathf.Lerp(defaultCameraDrag, finalCameraDrag, finalCameraAmount); }
    }

    public float currentCameraAcceleration
    {
        get { return Mathf.Lerp(defaultCameraAcceleration, finalCameraAcceleration, finalCameraAmount); }
    }

    void OnEnable()
    {
        ShowResult(false);
    }

    void Update()
    {
        var game = Game.Instance;
        bool isInLauncher = game.IsInLauncherSelect;

        if (!isInLauncher && hasLaunched)
        {
            hasLaunched = false;
            hasHitPlayer = false;
            prize = null;
            ShowResult(false);
        }

        if (isInLauncher && !hasLaunched && game.launcherInAmount >= 1f)
        {
            Launch();
        }

        animatedAmountToFinalCamera = Mathf.MoveTowards(animatedAmountToFinalCamera, isInLauncher && hasHitPlayer ? 1f : 0f, Game.unscaledDeltaTime / timeToFinalCamera);

        bool inputHeld = game.IsInputHeld;
        if (isInLauncher && hasHitPlayer && animatedAmountToFinalCamera >= 1f && inputHeld && !inputWasHeld)
        {
            game.IsInLauncherSelect = false;
        }
        inputWasHeld = inputHeld;
    }

    void Launch()
    {
        hasLaunched = true;

        var inventory = Inventory.Instance;
        var random = new System.Random(inventory.RandomValueForNextCharacterUnlock.Value);
        prize = inventory.Coins.Value >= MainButtons.coinsNeededForNextPrize ? PickPrize(random, inventory) : null;
        if (prize == null)
        {
            Game.Instance.IsInLauncherSelect = false;
            return;
        }

        inventory.Coins.Value -= MainButtons.coinsNeededForNextPrize;
        inventory.WinAPrizePurchaseCount.Value++;
        inventory.WinAPrizeSeenCountSinceAvaiable.Value = 0;
        inventory.RandomValueForNextCharacterUnlock.Value = random.Next(0, int.MaxValue);

        prizeIsNew = !prize.isUnlocked;
        if (prizeIsNew)
        {
            prize.Unlock();
            inventory.CharacterUnlockCount.Value++;
        }
        else
        {
            inventory.LastGotRepeatAtUnlockCount.Value = inventory.CharacterUnlockCount.Value;
        }

        if (launcher == null)
        {
            launcher = GetComponentInChildren<LauncherObjects>();
        }
        if (launcher != null)
        {
            launcher.selectedType = 1 + prize.TypeIndex;
            launcher.GetComponent<Animator>().SetTrigger("Launcher");
        }
    }

    /// <summary>
    /// Each slice weighs half as much per rarity step of its character (common 1, uncommon 1/2,
    /// rare 1/4). Only locked slices are drawn until a new piece has been won since the last
    /// repeat; with every slice unlocked, any slice is drawn.
    /// </summary>
    static CharacterSliceProperties PickPrize(System.Random random, Inventory inventory)
    {
        var allSlices = new List<CharacterSliceProperties>();
        var lockedSlices = new List<CharacterSliceProperties>();
        for (int i = 0; i < CharacterProperties.NumCharacters; i++)
        {
            var character = CharacterProperties.GetCharacterProperties(i);
            if (character == null || !character.canBeUnlockedInLauncher)
            {
                continue;
            }
            for (int type = 0; type < CharacterTurnTable.NumSliceTypes; type++)
            {
                var slice = character.GetPropertiesForSliceType((CharacterSlice.Type)type);
                if (slice != null)
                {
                    allSlices.Add(slice);
                    if (!slice.isUnlocked)
                    {
                        lockedSlices.Add(slice);
                    }
                }
            }
        }

        bool canRepeat = lockedSlices.Count == 0 || inventory.CharacterUnlockCount.Value > inventory.LastGotRepeatAtUnlockCount.Value;
        var choices = canRepeat ? allSlices : lockedSlices;

        float totalWeight = 0f;
        foreach (var slice in choices)
        {
            totalWeight += Weight(slice);
        }
        float pick = (float)random.NextDouble() * totalWeight;
        foreach (var slice in choices)
        {
            pick -= Weight(slice);
            if (pick < 0f)
            {
                return slice;
            }
        }
        return choices.Count > 0 ? choices[choices.Count - 1] : null;
    }

    static float Weight(CharacterSliceProperties slice)
    {
        return Mathf.Pow(0.5f, slice.characterProperties.rarity);
    }

    /// <summary>
    /// Called by the launch animation's event (through LauncherObjects) when the prize reaches
    /// the player. A repeated piece pays coinsBackForSamePiece to the post-launch counter.
    /// </summary>
    public void HitPlayer()
    {
        if (prize == null || hasHitPlayer)
        {
            return;
        }
        hasHitPlayer = true;
        ShowResult(true);

        if (!prizeIsNew && coinsBackForSamePiece > 0)
        {
            Game.Instance.AddCollectedCoin(finalCameraLookat.position, Quaternion.identity, Coin.Destination.CoinCounter_PostLaunch, coinsBackForSamePiece, 0.05f, true);
        }
    }

    void ShowResult(bool show)
    {
        if (resultText != null)
        {
            resultText.gameObject.SetActive(show);
            if (show)
            {
                resultText.translationKey = prizeIsNew ? Strings.NewPieceUnlocked : Strings.GotSamePiece;
            }
        }
        if (amountUnlockedText != null)
        {
            amountUnlockedText.gameObject.SetActive(show);
            if (show)
            {
                amountUnlockedText.SetActualText(Strings.CharacterAmountUnlockedFormating.Formated(prize.characterProperties.numSlicesUnlocked, CharacterTurnTable.NumSliceTypes));
            }
        }
    }
}
