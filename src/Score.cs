/*
 * Tracks the running score, spawns combo popups, and each LateUpdate moves the score counter, coin
 * counter and best-score label between an in-game layout and a menu layout. Points arrive through
 * GiveCombo, AddStep or direct writes to score, and the setter compares each new value against
 * Inventory's best score. LateUpdate reads game state such as death, stepping, pause and the
 * camera blend. It drives both NumericCounters and the PositionInFrontOfCamera, calling its
 * UpdateTransform before the local positions are lerped. ResetScore clears the score and the best
 * flags without going through the setter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Score : MonoBehaviour
{
    /// <summary>
    /// Combo texts in spawn order; entries become null once Unity destroys them, and LateUpdate
    /// trims them from the front.
    /// </summary>
    [System.NonSerialized]
    public List<FontRenderer> spawnedComboTexts = new List<FontRenderer>();

    private int m_score;
    public float comboSoundVolume = 0.75f;

    /// <summary>
    /// Not a scene lookup: it returns the Score held by Game.Instance, so it follows whatever that
    /// field points at.
    /// </summary>
    public static Score Instance
    {
        get
        {
            return Game.Instance.score;
        }
    }
    public bool isNewBest { get; private set; }
    /// <summary>
    /// A write that leaves the value unchanged does nothing. If the stored best is 0 at the moment
    /// of a write, bestWasZero latches and isNewBest stays false, so a first-ever run raises the
    /// best without shouldShowNewBest turning true. Example: best 120 and score going from 119 to
    /// 125 calls SetMax(125) and sets isNewBest.
    /// </summary>
    public int score
    {
        get
        {
            return m_score;
        }
        set
        {
            if (m_score != value)
            {
                m_score = value;
                if (Inventory.Instance.BestScore.Value == 0)
                {
                    bestWasZero = true;
                }
                if (m_score > Inventory.Instance.BestScore.Value)
                {
                    Inventory.Instance.BestScore.SetMax(m_score);
                    if (!bestWasZero)
                    {
                        isNewBest = true;
                    }
                }
                UpdateText();
            }
        }
    }
    /// <summary>
    /// Reads 0 until the player has started stepping, so a score left over from before the run
    /// starts is not shown.
    /// </summary>
    public static int effectiveScore
    {
        get
        {
            if (Game.Instance.HasPlayerStartedStepping)
            {
                return Score.Instance.score;
            }
            return 0;
        }
    }
    private NumericCounter counter;
    public FontRenderer comboTextPrefab;
    public Transform comboTextSpawnPos;
    public PositionInFrontOfCamera cameraPositioner;
    public Transform coinCounterTransform;
    public NumericCounter coinCounter;
    /// <summary>
    /// Set by the score setter when the stored best was 0, and cleared only by ResetScore.
    /// </summary>
    public bool bestWasZero;
    public FontRenderer bestScoreText;

    private void UpdateText()
    {
    }
    public float finalDistanceInFrontOfCamera = 2f;
    public float finalFontSize = 3f;
    public float normalFontSize = 3f;
    public float finalFontVariation = 1.2f;
    public float finalFontVariationSpeed = 1f;

    /// <summary>
    /// The popup, its colours and its sound appear only for a positive value, but the score and the
    /// share data are updated for any value. The text animates in now, starts animating out after 2
    /// s and is destroyed at 3.5 s. The sound comes from a clamped lookup at value - 1, so a combo
    /// worth 3 plays comboSounds[2] when that exists.
    /// </summary>
    public void GiveCombo(int value, int comboNumber, float zPos)
    {
        if (value > 0)
        {
            float unscaledTime = Game.unscaledTime;
            FontRenderer fontRenderer = UnityEngine.Object.Instantiate(comboTextPrefab);
            fontRenderer.numberToInsert = value;
            // Adds zPos to the prefab's own local z instead of replacing it.
            Utils.SetLocalZPosition(fontRenderer.transform, zPos + fontRenderer.transform.localPosition.z);
            var comboColor = Game.Instance.GetColorForCombo(comboNumber);
            // The fill is the combo colour halfway to white; the outline is the combo colour
            // scaled to 75%.
            fontRenderer.color = Color.Lerp(comboColor, Color.white, 0.5f);
            fontRenderer.outlineColor = comboColor * 0.75f;
            fontRenderer.animateInStartingAtUnscaledTime = unscaledTime;
            fontRenderer.animateOutStartingAtUnscaledTime = unscaledTime + 2f;
            spawnedComboTexts.Add(fontRenderer);
            UnityEngine.Object.Destroy(fontRenderer.gameObject, 3.5f);
            Utils.PlayUI(Utils.GetClampedElementOrDefault(comboSounds, value - 1), comboSoundVolume);

        }
        score += value;
        RealtimeScoreSharing.UpdateShareData();
    }
    public void AddStep(int value)
    {
        score += value;
        RealtimeScoreSharing.UpdateShareData();
    }
    /// <summary>
    /// Requires a NumericCounter among the children; its starting font size is kept as
    /// normalFontSize.
    /// </summary>
    private void Awake()
    {
        counter = GetComponentInChildren<NumericCounter>();

        normalFontSize = counter.fontSize;

        if (cameraPositioner == null)
        {
            cameraPositioner = GetComponentInParent<PositionInFrontOfCamera>();
        }
        // Assigns the field directly so the setter's best-score check does not run at startup.
        this.m_score = 0;
        this.UpdateText();
    }
    /// <summary>
    /// Writes m_score directly, bypassing the setter, so neither the best score nor UpdateText is
    /// touched.
    /// </summary>
    public void ResetScore()
    {
        counter.drawZero = false;
        this.m_score = 0;
        isNewBest = false;
        bestWasZero = false;
        counter.Reset();
    }

    public bool shouldPopIntoFinalForm
    {
        get
        {
            // True once the player is dead and more than 1 s of unscaled time has passed since
            // death.
            return Game.Instance.HasPlayerDied && BiPed.Instance.unscaledTimeSinceDeath > 1f;
        }
    }

    public bool shouldShowNewBest
    {
        get
        {
            return isNewBest && Game.Instance.HasPlayerDied && BiPed.Instance.unscaledTimeSinceDeath > 1f;
        }
    }

    public float scaleWhenInGame;
    public float scaleWhenInMenu;
    public Vector3 screenPosWhenInGame;
    public Vector3 screenPosWhenInMenu;
    public Transform menuFinalPosition;
    public Transform coinFinalPosition;
    public Transform menuTransform;
    public float coinCounterHeight;
    public float coinCounterOffscreenHeight;
    private float coinCounterInAmount;
    private bool hasReachedFullMenuSincePlayerDied;
    private float coinsLastWantedInAtTime = -1000f;





    public void LateUpdate()
    {
        // Every text is appended in spawn order with the same 3.5 s lifetime, so destroyed ones,
        // which compare equal to null, collect at the front.
        while (spawnedComboTexts.Count > 0 && spawnedComboTexts[0] == null)
        {
            spawnedComboTexts.RemoveAt(0);
        }

        bool showMenu = Game.Instance.HasPlayerDied;

        float cameraLerpBetweenInGameAndMenu = Game.Instance.currentCameraLerpBetweenInGameAndMenu;

        // While the player is alive with points on the board, the counter is held in its in-game
        // layout whatever the camera blend is.
        if (!showMenu && effectiveScore > 0)
        {
            cameraLerpBetweenInGameAndMenu = 0f;
        }
        // The latch is set once the blend passes 0.99 while dead or outside gameplay, and it is
        // cleared whenever live gameplay resumes.
        if (showMenu || !Game.Instance.IsInGameplay)
        {
            if (cameraLerpBetweenInGameAndMenu > 0.99f)
            {
                hasReachedFullMenuSincePlayerDied = true;
            }
        }
        else
        {
            hasReachedFullMenuSincePlayerDied = false;
        }


        // && binds tighter than ||, so the menu layout is used in the first 0.4 s after a reset
        // before any step, when dead with a zero score, or after the full-menu latch.
        bool diedRecently = Game.Instance.unscaledTimeSinceReset < 0.4f && !Game.Instance.HasPlayerStartedStepping || ((showMenu && m_score == 0) || hasReachedFullMenuSincePlayerDied);

        // The menu layout snaps the blend to 1 and hides the coin counter at once instead of
        // sliding it.
        if (diedRecently)
        {
            cameraPositioner.cameraType = PositionInFrontOfCamera.CameraType.Menu;
            counter.drawZero = true;
            cameraLerpBetweenInGameAndMenu = 1f;
            coinCounterInAmount = 0f;
        }
        else
        {
            cameraPositioner.cameraType = PositionInFrontOfCamera.CameraType.Main;
            counter.drawZero = false;
            // A positive score while no step has been taken is left over from a previous run, so
            // it is cleared here.
            if (!Game.Instance.HasPlayerStartedStepping && m_score > 0)
            {
                this.ResetScore();
            }
        }

        // Any transient collected coin keeps refreshing this time; the coin counter then stays
        // wanted for 1.5 s afterwards, or for as long as the game is paused.
        if (Game.Instance.totalNumberOfTransientCollectedCoinEntities > 0)
        {
            coinsLastWantedInAtTime = Game.unscaledTime;
        }

        bool coinCounterWantIn = Game.unscaledTime - coinsLastWantedInAtTime < 1.5f || Game.Instance.IsPaused;

        // Moves at 2 units per unscaled second, so a full slide in or out takes 0.5 s.
        coinCounterInAmount = Mathf.MoveTowards(coinCounterInAmount, coinCounterWantIn ? 1f : 0f, Game.unscaledDeltaTime * 2f);



        // The score counter's alignment goes from 0.5 in game to 0 in the menu, and the coin
        // counter's from 0.5 to 1.
        counter.alignment = Mathf.Lerp(0.5f, 0f, cameraLerpBetweenInGameAndMenu);
        coinCounter.alignment = Mathf.Lerp(0.5f, 1f, cameraLerpBetweenInGameAndMenu);
        counter.fontSize = Mathf.Lerp(scaleWhenInGame, scaleWhenInMenu, cameraLerpBetweenInGameAndMenu);

        if (effectiveScore == 0)
        {
            counter.alsoDrawAtScale = 0f;
        }
        else
        {
            // When dead, this grows by up to 25%, from 0.075 to 0.09375, over the first 0.125 s
            // after death, shaped by Game.GetDistanceForTime; InverseLerp clamps its input to
            // 0..1.
            counter.alsoDrawAtScale = 0.075f;

            if (showMenu)
            {
                counter.alsoDrawAtScale *= Mathf.Lerp(1f, 1.25f, Game.GetDistanceForTime(Mathf.InverseLerp(0f, 0.125f, BiPed.Instance.unscaledTimeSinceDeath)));
            }
        }

        cameraPositioner.offsetFromCamera = Vector3.Lerp(screenPosWhenInGame, screenPosWhenInMenu, cameraLerpBetweenInGameAndMenu);

        // Runs after this frame's camera type and offset are set and before the local positions
        // below are written.
        cameraPositioner.UpdateTransform();

        float coinCounterHeightAmount = Mathf.Lerp(coinCounterOffscreenHeight, coinCounterHeight, Utils.LinearInverse(Game.GetDistanceForTimeHalf(Utils.LinearInverse(coinCounterInAmount))));


        // The target is menuFinalPosition expressed in menuTransform's local space and multiplied
        // by its localScale, reached when the blend is 1.
        transform.localPosition = Vector3.Lerp(Vector3.zero, Vector3.Scale(menuTransform.InverseTransformPoint(menuFinalPosition.position), menuTransform.localScale), cameraLerpBetweenInGameAndMenu);
        coinCounterTransform.localPosition = Vector3.Lerp(Vector3.up * coinCounterHeightAmount, Vector3.Scale(menuTransform.InverseTransformPoint(coinFinalPosition.position), menuTransform.localScale), cameraLerpBetweenInGameAndMenu);


        // When fully in the menu with the menu object inactive, a zero font size hides the score
        // counter, and the next line then deactivates the coin counter too.
        if (cameraLerpBetweenInGameAndMenu >= 1f && !menuTransform.gameObject.activeSelf)
        {
            counter.fontSize = 0f;
        }
        coinCounterTransform.gameObject.SetActive(counter.fontSize > 0f);

        if (bestScoreText != null)
        {
            bestScoreText.numberToInsert = Inventory.Instance.BestScore.Value;
            // Places the label after the score's digits: the digit count is floor(log10) + 1, and
            // Max(1, …) keeps a zero score at one digit. Example: score 1234 and font size 3 give
            // 4 digits and x = 3 × 8 × 4 + 0.25 = 96.25.
            Utils.SetLocalXPosition(bestScoreText.transform, counter.fontSize * 8f * ((int)Mathf.Log10(Mathf.Max(1, effectiveScore)) + 1) + 0.25f);
        }
    }


    private float m_fontSizeVel;
    private float pulseTimer;


    public AudioClip[] comboSounds;
}
