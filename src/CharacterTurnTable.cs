using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Audio;
using System.Linq;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;

public class CharacterTurnTable : MonoBehaviour
{
    /// <summary>
    /// Number of rows; bit masks over slice types use 1 &lt;&lt; NumSliceTypes, so 3 types give 8
    /// combinations (0 to 7).
    /// </summary>
    public const int NumSliceTypes = 3;

    /// <summary>
    /// How many characters on each side of a row's selection are considered for spawning; the
    /// actual cut-off is also limited by listCap in UpdateTurntable.
    /// </summary>
    public const int extrasToSpawnOnEachSide = 3;
    /// <summary>
    /// Approximation of Euler's number, used in the closed-form friction step where velocity decays
    /// as e^(frictionLog * ticks).
    /// </summary>
    public const float e = 2.7182817f;

    [SerializeField]
    private float m_distanceBetweenCharacters;
    public float distanceBetweenCharacters
    {
        get
        {
            // Widens the spacing on landscape screens only, for example 1.0 at aspect 1.78 becomes
            // 1.78, while portrait (aspect at or below 1) keeps the serialized value.
            float a = m_distanceBetweenCharacters;
            float aspectForScaling = Game.aspectRatio;
            if (aspectForScaling > 1f)
                a *= aspectForScaling;
            return a;
        }
    }

    public float exponentialSeperation = 0f;
    public float exponentialSeperationStartDistance;

    public float titleBaseHeight;
    public Vector3 setsAxis;
    public Vector3 slicesAxis;
    public Vector3 setsCameraAxis;
    public Vector3 slicesCameraAxis;

    public float bottomBackingLayerBoxHeight = 0.75f;
    public float distanceBetweenBackingLayerBoxes = 1f;
    public float backingLayerBoxesZPos = -1.9f;
    public float distanceBetweenLines = 0.21499997f;
    public float relativeArrowX = 0.55f;
    public float sliceArrowScale = 1f;
    public float setArrowScale = 0.4f;

    public Color unlockedBackingColor = new Color(1f, 1f, 0f);
    public Color suggestedPurchaseBackingColor = new Color(0f, 0f, 1f);
    public Color suggestedPremiumPurchaseBackingColor = new Color(0f, 0f, 1f);
    public Color lockedBackingColor = new Color(0f, 0f, 1f);
    public Color lockedPremiumBackingColor = new Color(0f, 0f, 1f);

    public Transform buttonsCanvas;
    public RectTransform characterInfoContainer;
    public float cameraHeight = 1f;
    public float cameraDistance = 4f;
    public float moveSelectedTowardsCameraDistance = 1.5f;
    public float lockedButtonXPos = 0.5f;

    public RectTransform leftSetArrowPos;
    public RectTransform rightSetArrowPos;

    public FontRenderer selectedCharacterFont;
    public FontRenderer shownPurchasableSliceTypesFont;
    public FontRenderer shownPurchasableDescriptionFont;
    public FontRenderer extraCoinsFromPurchaseText;

    public Vector3 setsCameraPosition
    {
        get
        {
            // The camera sits cameraDistance out along the axis perpendicular to setsCameraAxis on
            // the horizontal plane and cameraHeight up; origin is added later in
            // desiredCameraPosition.
            return GetOutwardAxis(setsCameraAxis.normalized) * cameraDistance + Vector3.up * cameraHeight;
        }
    }
    public Vector3 slicesCameraPosition
    {
        get
        {
            return GetOutwardAxis(slicesCameraAxis.normalized) * cameraDistance + Vector3.up * cameraHeight;
        }
    }

    public float distanceBewteenBackLayers = 0f;
    public float[] arrowHeights;

    public Color playButtonColor;
    public Color buyButtonColor;
    public Color premiumButtonColor;
    public Color goToSuggestedPurchaseButtonColor;

    public Color[] backingColorTints;
    public MeshButton buyButton;
    public MeshButton genderChangeButton;

    public Color[] rarityFontColors;

    public TranslationReference cantBeUnlockedTranslation;
    static TranslationReference[] _sliceTypeComboStrings;
    public static TranslationReference[] sliceTypeComboStrings
    {
        get
        {
            // Built once and cached. Index 0 (no slice types) stays null, and indices 1 to 7 each
            // hold a translation key for that set of slice types.
            if (_sliceTypeComboStrings == null)
            {
                int numCombinations = 1 << NumSliceTypes;
                string[] names = System.Enum.GetNames(typeof(CharacterSlice.Type));
                _sliceTypeComboStrings = new TranslationReference[numCombinations];
                for (int comboIndex = 1; comboIndex < numCombinations; comboIndex++)
                {
                    string key = "SliceTypeCombo_";
                    // Appends enum names from the highest bit down. For example combo 5 (bits 0
                    // and 2) gives "SliceTypeCombo_" + names[2] + names[0], so each key has one
                    // fixed order no matter which bit was set first.
                    for (int typeIndex = NumSliceTypes - 1; typeIndex >= 0; typeIndex--)
                    {
                        int mask = 1 << typeIndex;
                        if ((comboIndex & mask) != 0)
                            key += names[typeIndex];
                    }
                    _sliceTypeComboStrings[comboIndex] = new TranslationReference(key, true);
                }
            }
            return _sliceTypeComboStrings;
        }
    }

    public bool canConfirmSelection
    {
        get
        {
            // Confirming needs the menu fully shown (exactly 1) and every row's selected slice to
            // exist, be fully zoomed in and be unlocked. UpdateTurntable caps zoom at 0.99 while a
            // slice is lifted, which keeps this false until it lands.
            if (Game.Instance.characterSelectMenuAmount == 1f)
            {
                for (int sliceTypeIndex = 0; sliceTypeIndex < NumSliceTypes; sliceTypeIndex++)
                {
                    CharacterSlice slice = GetSelectedSlice((CharacterSlice.Type) sliceTypeIndex);
                    if (slice == null || slice.zoomedInAmount < 1f || !slice.properties.isUnlocked)
                        return false;
                }
                return true;
            }
            return false;
        }
    }
    public void SaveSelection()
    {
        int sliceTypeIndex = 0;
        // Walks scrollStates in type order. It stores the character index of the selected slice,
        // not the row's list position, so the saved value survives re-sorting. Rows with nothing
        // selected keep their old saved value.
        foreach (CharacterTurnTable.SliceScrollState state in scrollStates)
        {
            CharacterSlice slice = GetSelectedSlice((CharacterSlice.Type)sliceTypeIndex);
            if (slice != null)
                state.savedIndex.Value = slice.characterIndex;
            sliceTypeIndex++;
        }
    }
    public void BackoutFromMenu()
    {
        Game.Instance.IsInCharacterSelect = false;
    }
    public bool allSlicesAreAtFinalDestination
    {
        get
        {
            for (int sliceTypeIndex = 0; sliceTypeIndex < NumSliceTypes; sliceTypeIndex++)
            {
                // Zero means the row's projected landing index equals its current index.
                // UpdateTurntable also clamps and zeroes this offset when a row is pulled past an
                // end.
                if (scrollStates[sliceTypeIndex].willLandAtSelectionOffset != 0)
                    return false;
            }
            return true;
        }
    }
    public bool charactersAreSettled
    {
        get
        {
            for (int i = 0; i < NumSliceTypes; i++)
            {
                // isSettled also requires near-zero velocity and list offset and no finger down,
                // so this is stricter than allSlicesAreAtFinalDestination.
                if (!scrollStates[i].isSettled)
                    return false;
            }
            return true;
        }
    }
    public bool willAllLandOnSlicesFromTheSameCharacter
    {
        get
        {
            // Compares rows by projected landing list index. Rows share one characterOrder list,
            // so equal indices mean slices of the same character.
            for (int i = 1; i < NumSliceTypes; i++)
            {
                if (scrollStates[i].willLandAtIndex != scrollStates[0].willLandAtIndex)
                    return false;
            }
            return true;
        }
    }
    public bool willAllBeUnlocked
    {
        get
        {
            for (int i = 0; i < NumSliceTypes; i++)
            {
                if (!scrollStates[i].willLandOnUnlocked)
                    return false;
            }
            return true;
        }
    }
    public int suggestedPurchasableSelectionIndex
    {
        get
        {
            // Prefers the row the player last moved fastest, if its selection is locked (or
            // empty). Otherwise it scans from the highest slice type down. It returns -1 when
            // every row's selection is unlocked, and callers treat a negative value as nothing to
            // buy.
            SliceScrollState state = scrollStates.GetElementOrDefault(lastSliceTypeWithAnyVelocity);
            if (state != null && !state.isSelectedUnlocked)
                return state.selectedIndex;

            for (int sliceTypeIndex = NumSliceTypes - 1; sliceTypeIndex >= 0; sliceTypeIndex--)
            {
                if (!scrollStates[sliceTypeIndex].isSelectedUnlocked)
                    return scrollStates[sliceTypeIndex].selectedIndex;
            }
            return -1;
        }
    }

    public int lockedCombinationIndexOfSuggestedPurchase
    {
        get
        {
            int selectedIndex = suggestedPurchasableSelectionIndex;

            // Sets bit i for each row sitting on the suggested list index with a locked slice. For
            // example, rows 0 and 2 locked at index 4 with row 1 unlocked give 0b101 = 5. A result
            // of 0 is how UpdateTurntable decides no purchase UI is needed.
            int purchaseMask = 0;
            for (int i = 0; i < NumSliceTypes; i++)
            {
                if (scrollStates[i].selectedIndex == selectedIndex && !scrollStates[i].isSelectedUnlocked)
                    purchaseMask |= 1 << i;
            }
            return purchaseMask;
        }
    }

    float purchasableFlashingTimer = 0f;
    public bool isFlashingPurchase
    {
        get
        {
            // True during the first half of every second of the timer; UpdateTurntable uses it to
            // alternate the suggested backing colour and the inverted buy button.
            return (purchasableFlashingTimer % 1f) <= 0.5f;
        }
    }
    public void AcceptCharacter()
    {
        // The camera position is kept relative to the turntable so it can be restored after
        // ReloadScene, which may move things.
        Vector3 oldCameraPos = MainCamera.InstancePos - transform.position;
        Game game = Game.Instance;
        if (game.IsInCharacterSelect)
        {
            int selectedIndex = suggestedPurchasableSelectionIndex;
            if (selectedIndex >= 0)
            {
                // Looks the character up in row 0. Every row's selectableSlices follows the same
                // characterOrder, so the index gives the same character in any row.
                CharacterSliceProperties property = scrollStates[0].selectableSlices.GetElementOrDefault(selectedIndex);
                if (property != null)
                {
                    // Points the info panel and buy button at the first row sitting on the
                    // suggested index, so the UI keeps describing this character while the
                    // purchase or scroll runs.
                    for (int i = 0; i < NumSliceTypes; i++)
                    {
                        if (scrollStates[i].selectedIndex == selectedIndex)
                        {
                            lastSliceTypeWithAnyVelocity = i;
                            break;
                        }
                    }

                    // If the locked combination has a product it is bought. Otherwise all rows
                    // scroll to that character so the player sees it as a whole.
                    Product combo = property.characterProperties.GetPurchaseProductForLockedCombination(lockedCombinationIndexOfSuggestedPurchase);
                    if (combo != null)
                    {
                        Inventory.Instance.PurchaseProduct(combo);
                    }
                    else
                    {
                        for (int sliceTypeIndex = 0; sliceTypeIndex < NumSliceTypes; sliceTypeIndex++)
                        {
                            scrollStates[sliceTypeIndex].ScrollToSelectionIndex(selectedIndex);
                        }
                    }
                    
                }
            }
            else if (canConfirmSelection)
            {
                // Order matters: the selection is saved before the scene reload, and the camera is
                // put back last so the reload doesn't overwrite it.
                SaveSelection();
                game.ReloadScene();
                game.IsInCharacterSelect = false;
                game.chosenCameraIndex = 0;
                MainCamera.InstancePos = oldCameraPos;
            }
        }
    }
    public void Reload()
    {
        BiPed.DestroyActiveDeadInstance();
        // Shifts every alive slice by the turntable's offset and then zeroes the turntable, so
        // slices keep their place relative to it while the whole rig returns to the world origin.
        // The single UpdateTurntable then lays them out again.
        Vector3 moveAmount = -transform.position;
        for (int i = 0; i < aliveSlices.Count; i++)
        {
            aliveSlices[i].Move(moveAmount);
        }
        transform.position = Vector3.zero;
        UpdateTurntable();
    }

    public Vector3 cameraLookat;

    public enum SelectionType { Slice, Set }
    public SelectionType selectionType = SelectionType.Slice;
    public bool IsSelectingSets
    {
        get { return selectionType == SelectionType.Set; }
        set
        {
            SelectionType newType = value ? SelectionType.Set : SelectionType.Slice;
            if (newType != selectionType)
            {
                // The woosh only plays when the menu is more than half in, so changes made while
                // it is hidden or closing stay silent.
                if (Game.Instance.characterSelectMenuAmount > 0.5f)
                    Utils.PlayUI(value ? GlobalReferences.Instance.uiCameraWooshLeft : GlobalReferences.Instance.uiCameraWooshRight, 0.3f);
                selectionType = newType;
            }
        }
    }
    public bool IsSelectingSlices
    {
        get { return selectionType == SelectionType.Slice; }
        set { IsSelectingSets = !value; }
    }
    public float selectionTypeTransitionAmount { get; private set; }
    public float genderTransitionAmount { get; private set; }
    public bool isMostlyFemales
    {
        get
        {
            return genderTransitionAmount > 0.5f;
        }
    }
    public float slicesSelectionAmountIn
    {
        get
        {
            // Goes from 1 at transition 0 down to 0 at transition 0.5. Together with
            // setsSelectionAmountIn, both read 0 at the midpoint, so neither mode counts as fully
            // in during the swap.
            return Mathf.InverseLerp(0.5f, 0f, selectionTypeTransitionAmount);
        }
    }
    public float setsSelectionAmountIn
    {
        get
        {
            return Mathf.InverseLerp(0.5f, 1f, selectionTypeTransitionAmount);
        }
    }
    public bool isMostlySlicesSelect
    {
        get
        {
            // Switches at the halfway point of the transition. UpdateTurntable watches this flip
            // to rotate the lagging camera by 90 degrees.
            return selectionTypeTransitionAmount < 0.5f;
        }
    }

    public Vector3 origin
    {
        get
        {
            return Game.startCharacterOffset + transform.position;
        }
    }
    public Vector3 desiredCameraPosition
    {
        get
        {
            // Until the transition crosses halfway, the target is the new mode's camera position
            // rotated back by 90 degrees about vertical. After the crossing the rotation drops,
            // and UpdateTurntable turns the lagging camera by the same 90 degrees around origin,
            // so the camera sweeps without a jump.
            Vector3 pos = IsSelectingSlices ? slicesCameraPosition : setsCameraPosition;
            if (selectionType == SelectionType.Set && isMostlySlicesSelect)
            {
                pos = Quaternion.Euler(0f, -90f, 0f) * pos;
            }
            else if (selectionType == SelectionType.Slice && !isMostlySlicesSelect)
            {
                pos = Quaternion.Euler(0f, 90f, 0f) * pos;
            }
            return pos + origin;
        }
    }
    public Vector3 desiredCameraLookat
    {
        get
        {
            return cameraLookat + origin;
        }
    }

    /// <summary>
    /// Row index of the last per-row tap that landed inside a row's band; not serialized.
    /// </summary>
    [System.NonSerialized]
    public int lastMovedSliceType = 0;
    public SliceScrollState[] scrollStates = new SliceScrollState[NumSliceTypes];
    /// <summary>
    /// Row the info panel and purchase logic follow. UpdateTurntable switches it to whichever row
    /// is moving noticeably faster.
    /// </summary>
    public int lastSliceTypeWithAnyVelocity = 0;

    public static CharacterTurnTable Instance { get { return Game.Instance.characterTurnTable; } }

    /// <summary>
    /// Per-row scroll state. selectedIndex is a position in the sorted list, and listPosition is a
    /// fractional offset from it, kept within about half a step once stepping has run. Positive
    /// listPosition leans toward higher indices.
    /// </summary>
    public class SliceScrollState
    {
        /// <summary>
        /// History of recent per-frame drag deltas. While dragging, velocity is the average of the
        /// current delta and the previous three.
        /// </summary>
        public float[] velocities = new float[4];

        /// <summary>
        /// Inventory value holding a character index, not a list position. UpdateTurntable maps it
        /// back to a list position when the menu is hidden.
        /// </summary>
        public InventoryItem savedIndex;

        public int selectedIndex = 0;
        public CharacterSliceProperties selectedSliceWhenEnteringShop;
        public float listPosition = 0;
        public float cappedListPosition = 0;
        public float velocity = 0;
        public float totalMouseMoveDistance = 0;
        public int indexWhenStartedTouching = 0;
        public float listPositionWhenTouchingStarted = 0;
        public Vector3 previousMousePosition;
        public Vector3 startTouchPos;
        public bool canConfirmSelection = false;
        /// <summary>
        /// Whole-step offset from selectedIndex where the current motion is projected to stop.
        /// UpdateTurntable sets it each frame, clamped so selectedIndex plus offset stays within
        /// the scroll bounds.
        /// </summary>
        public int willLandAtSelectionOffset = 0;
        public bool inputTaken = false;
        public bool inputDown = false;
        public bool lastMoveWasFromDrag = false;
        /// <summary>
        /// Scroll bounds in list positions. UpdateTurntable resets them only on a new tap or when
        /// every row is at its destination, so they never change in mid-flight.
        /// </summary>
        public int maxScrollIndex = 0;
        public int minScrollIndex = 0;

        public ArrowState leftArrowState = new ArrowState();
        public ArrowState rightArrowState = new ArrowState();
        public CharacterSliceProperties[] selectableSlices = { };

        public CharacterSliceProperties selectedSlice
        {
            get { return selectableSlices.GetElementOrDefault(selectedIndex); }
        }
        public CharacterSliceProperties willLandAtSlice
        {
            get { return selectableSlices.GetElementOrDefault(willLandAtIndex); }
        }
        public bool isSelectedUnlocked
        {
            get
            {
                CharacterSliceProperties selected = selectedSlice;
                return selected != null && selected.isUnlocked;
            }
        }

        public bool willLandOnUnlocked
        {
            get
            {
                CharacterSliceProperties slice = willLandAtSlice;
                return slice != null && slice.isUnlocked;
            }
        }
        public bool isValidTapPress
        {
            get
            {
                return inputDown && !inputTaken;
            }
        }

        public bool isSettled
        {
            get
            {
                // Needs all four conditions at once: no pending whole steps, no finger down, and
                // both velocity and fractional offset under 0.01.
                return (willLandAtSelectionOffset == 0 && !inputDown && Mathf.Abs(velocity) < 0.01f && Mathf.Abs(listPosition) < 0.01f);
            }
        }

        public float GetDifferenceToOtherState(SliceScrollState otherState)
        {
            return GetDifferenceToIndex(otherState.selectedIndex, otherState.listPosition);
        }

        public float GetDifferenceToIndex(int toIndex, float withOffset = 0f)
        {
            // Signed distance in list steps including fractions. For example, this row at 3 + 0.2
            // against another at 2 + 0.5 gives 1 - 0.3 = 0.7, so this row is ahead.
            return selectedIndex - toIndex + (listPosition - withOffset);
        }

        public int willLandAtIndex
        {
            get
            {
                int index = selectedIndex;
                // The sentinel is skipped so a not-yet-computed offset never gets added. The
                // result is always clamped into the current scroll bounds.
                if (willLandAtSelectionOffset != InvalidWillLandAtSelectionOffset)
                    index += willLandAtSelectionOffset;
                return Mathf.Clamp(index, minScrollIndex, maxScrollIndex);
            }
        }
        public void ScrollToSelectionIndex(int newSelectedIndex)
        {
            // Clears any drag so the release logic in UpdateTurntable won't overwrite the new
            // target.
            inputDown = false;
            inputTaken = false;
            // Picks the velocity that friction brings to rest exactly on the target. With k =
            // frictionLog, a row travels -v/k before stopping. For example, listPosition 0.2 and
            // an offset of 2 give v = -1.8k ≈ 0.092, and the stop point is 0.2 + 1.8 = 2.0.
            velocity = (listPosition - (newSelectedIndex - selectedIndex)) * CharacterTurnTable.frictionLog;
            willLandAtSelectionOffset = newSelectedIndex - selectedIndex;
            lastMoveWasFromDrag = false;
        }
    }

    public struct CharacterSliceSlotKey
    {
        public CharacterSlice.Type type;
        public int characterIndex;
        public bool female;
        public CharacterSliceSlotKey(int t, int i, bool f)
        {
            type = (CharacterSlice.Type)t;
            characterIndex = i;
            female = f;
        }
    }

    public CharacterSlice GetSlice(int sliceTypeIndex, int characterIndex, bool female, bool createIfNull)
    {
        // Out-of-range type or character gives null rather than an index error.
        if (sliceTypeIndex < 0 || sliceTypeIndex >= NumSliceTypes)
            return null;
        if (characterIndex < 0 || characterIndex >= CharacterProperties.NumCharacters)
            return null;

        // The cache is allocated lazily with one slot per type, character and gender (0 male, 1
        // female).
        if (slices == null)
        {
            slices = new CharacterSlice[NumSliceTypes, CharacterProperties.NumCharacters, 2];
        }
        CharacterSlice slice = slices[sliceTypeIndex, characterIndex, female ? 1 : 0];
        if (slice == null && createIfNull)
        {
            // New slices are registered in aliveSlices. UpdateTurntable destroys them again on the
            // first frame they are not stamped with expectedToBeAliveOnFrame.
            slice = CharacterSlice.CreateSlice((CharacterSlice.Type)sliceTypeIndex, characterIndex, female);
            slices[sliceTypeIndex, characterIndex, female ? 1 : 0] = slice;
            aliveSlices.Add(slice);
        }
        return slice;
    }

    public CharacterSlice GetSliceBySelectedIndex(int sliceTypeIndex, int selectedIndex, bool female, bool createIfNull)
    {
        if (sliceTypeIndex >= 0 && sliceTypeIndex < NumSliceTypes)
        {
            CharacterTurnTable.SliceScrollState state = scrollStates[sliceTypeIndex];
            if (state != null)
            {
                // Turns a list position into a character through the row's sorted
                // selectableSlices. Empty or out-of-range entries give null.
                CharacterSliceProperties slice = state.selectableSlices.GetElementOrDefault(selectedIndex);
                if (slice != null)
                {
                    return GetSlice(sliceTypeIndex, slice.characterIndex, female, createIfNull);
                }
            }
        }
        return null;
    }

    public CharacterSlice GetMatchingSlice(CharacterSlice forSlice, int matchingType)
    {
        if (forSlice != null)
        {
            CharacterTurnTable.SliceScrollState fromState = scrollStates.GetElementOrDefault((int)forSlice.type);
            CharacterTurnTable.SliceScrollState toState = scrollStates.GetElementOrDefault(matchingType);
            if (fromState != null && toState != null)
            {
                // Finds the slice in another row that sits in the same screen column.
                // unlockedIndex is the slice's list position, and the rows' selection difference
                // shifts it. For example, at position 5 with its row on 5 and the other row on 3,
                // this gives 5 + (3 - 5) = 3. It never creates a slice.
                int selectedIndex = forSlice.properties.unlockedIndex + (toState.selectedIndex - fromState.selectedIndex);
                return GetSliceBySelectedIndex(matchingType, selectedIndex, forSlice.beFemale, false);
            }
        }
        return null;
    }

    public CharacterSlice GetSelectedSlice(CharacterSlice.Type sliceType)
    {
        int sliceTypeIndex = (int)sliceType;
        if (scrollStates != null && sliceTypeIndex >= 0 && sliceTypeIndex < NumSliceTypes && scrollStates[sliceTypeIndex] != null)
        {
            // Gender comes from isMostlyFemales, so during a gender swap the result flips at the
            // halfway point.
            return GetSliceBySelectedIndex(sliceTypeIndex, scrollStates[sliceTypeIndex].selectedIndex, isMostlyFemales, false);
        }
        return null;
    }

    /// <summary>
    /// Natural log of the per-tick retention 0.95 (negative, about -0.0513). Dividing a velocity by
    /// it gives the remaining travel distance with its sign reversed.
    /// </summary>
    static float frictionLog = Mathf.Log(0.95f);

    public void Awake()
    {
        // -1 acts as a not-yet-read marker, so the canvas depth is captured once from the scene.
        if (canvasZPos < 0)
            canvasZPos = buttonsCanvas.localPosition.z;
    }

    public void ChangeGender()
    {
        Inventory.Instance.BeFemale.Bool = !Inventory.Instance.BeFemale.Bool;
        MainCamera.PlaySound(changeGenderSound, AudioMixerType.UI);
    }

    public void Initialise()
    {
        for (int i = 0; i < NumSliceTypes; i++)
        {
            InventoryItem startVal = Inventory.GetSelectionValueForSliceType(i);
            // selectedIndex briefly holds the saved value here. SortCharacterOrder then rebuilds
            // it as a list position, and the hidden-menu branch of UpdateTurntable aligns the row
            // to the saved character.
            scrollStates[i] = new SliceScrollState() { savedIndex = startVal, selectedIndex = startVal.Value };
        }
        // Transitions snap to their end values so the first frame has no animation. Sorting must
        // follow the state creation because it reads every row's state.
        selectionTypeTransitionAmount = IsSelectingSets ? 1f : 0f;
        genderTransitionAmount = Inventory.Instance.BeFemale.Bool ? 1f : 0f;
        SortCharacterOrder();
        UpdateTurntable();
    }

    public void MakeCorpse(BiPed biPed)
    {
        // Marks the biped and its body and head slices as a corpse: corpse layer, forced
        // connections to the biped, and forced slice links.
        BiPed.ActiveDeadInstance = biPed;
        biPed.forcedBiPedConnection = biPed;
        Layers.PlayerCorpse.ApplyToObject(biPed.gameObject, true);
        if (biPed.desiredBodySlice != null)
        {
            Layers.PlayerCorpse.ApplyToObject(biPed.desiredBodySlice.gameObject, true);
            biPed.desiredBodySlice.forcedBiPedConnection = biPed;
            biPed.forcedBodySlice = biPed.desiredBodySlice;
        }
        if (biPed.desiredHeadSlice != null)
        {
            Layers.PlayerCorpse.ApplyToObject(biPed.desiredHeadSlice.gameObject, true);
            biPed.desiredHeadSlice.forcedBiPedConnection = biPed;
            biPed.forcedHeadSlice = biPed.desiredHeadSlice;
        }

        // Clears the matching slices from the cache and from aliveSlices. That keeps the cull loop
        // in UpdateTurntable from destroying the corpse's parts, and lets fresh slices be spawned
        // in their place.
        for (int i = 0; i < NumSliceTypes; i++)
        {
            CharacterSlice slice = GetMatchingSlice(biPed, i);
            slices[i, slice.characterIndex, biPed.beFemale ? 1 : 0] = null;
            aliveSlices.Remove(slice);
        }
    }

    public void UncorpsifyActiveDeadInstance()
    {
        if (BiPed.ActiveDeadInstance != null)
        {
            BiPed biPed = BiPed.ActiveDeadInstance;
            HeadSlice head = biPed.desiredHeadSlice;
            BodySlice body = biPed.desiredBodySlice;
            for (int i = 0; i < NumSliceTypes; i++)
            {
                // Reverses MakeCorpse: the dead biped's matching slices go back to the player
                // layer, into the cache and into aliveSlices, so the turntable manages them again.
                CharacterSlice slice = biPed.GetMatchingSlice(i);
                if (slice != null)
                {
                    Layers.Player.ApplyToObject(slice.gameObject, true);
                    slices[i, slice.characterIndex, slice.beFemale ? 1 : 0] = slice;
                    aliveSlices.Add(slice);
                }
            }
            BiPed.ActiveDeadInstance = null;
        }
    }

    private static Vector3 GetOutwardAxis(Vector3 acrossAxis)
    {
        // Horizontal vector perpendicular to the given axis, for example +X gives +Z. Cameras and
        // slices use it as the outward direction.
        return Vector3.Cross(acrossAxis.normalized, Vector3.up);
    }

    public Mesh cubeMesh;
    public void DrawBox(Color numberColor, int type, float minX, float maxX, float yMin, float yMax, float zPos, Quaternion baseRot, Quaternion rot, MaterialPropertyBlock block, Vector3 rotateAroundPoint)
    {
        float middleY = Mathf.Lerp(yMin, yMax, 0.5f);
        float height = Utils.Abs(yMin - yMax);

        // The box is centred between the bounds and nudged 0.05 back in z. Its position turns
        // around rotateAroundPoint by baseRot, and the box itself is oriented by rot * baseRot
        // with a depth of 0.1.
        Vector3 localPos = new Vector3((minX + maxX) * 0.5f, middleY, zPos - 0.05f);
        localPos = rotateAroundPoint + baseRot * (localPos - rotateAroundPoint);
        Matrix4x4 mat = Matrix4x4.TRS(localPos, rot * baseRot, Vector3.one);
        Vector3 scale = new Vector3(Utils.Abs(minX - maxX), height, 0.1f);
        Graphics.DrawMesh(cubeMesh, mat * Matrix4x4.Scale(scale), GlobalReferences.Instance.defaultMaterial, (int)Layers.Default, null, 0, block, true, true);
    }

    private static float GetFrictionForDt(float friction)
    {
        // Turns a retention per 60 Hz frame into one for this frame's length, so decay doesn't
        // depend on frame rate. For example, 0.9 at 30 fps gives 0.81 per frame.
        return Mathf.Pow(friction, Time.deltaTime * 60f);
    }

    private bool allAreAtSameSelection
    {
        get
        {
            int i0 = scrollStates[0].selectedIndex;
            for (int i = 1; i < NumSliceTypes; i++)
            {
                if (scrollStates[i].selectedIndex != i0)
                    return false;
            }
            return true;
        }
    }
    private bool willAllLandAtSameSelection
    {
        get
        {
            int i0 = scrollStates[0].willLandAtIndex;
            for (int i = 1; i < NumSliceTypes; i++)
            {
                if (scrollStates[i].willLandAtIndex != i0)
                    return false;
            }
            return true;
        }
    }
    private bool ShowCharacterInList(CharacterProperties character)
    {
        // A character is hidden only when flagged to hide while fully locked and it has no
        // unlocked slice.
        return character != null && (!character.dontShowIfFullyLocked || character.numSlicesUnlocked > 0);
    }
    private int numCharactersToShowInList
    {
        get
        {
            int num = 0;
            for (int i = 0; i < CharacterProperties.NumCharacters; i++)
            {
                if (ShowCharacterInList(CharacterProperties.GetCharacterProperties(i)))
                    num++;
            }
            return num;
        }
    }
    private int firstSelectionIndexNonSeperatableSlices = -1;
    public void SortCharacterOrder()
    {
        // Rebuilds characterOrder from the visible characters and sorts it with characterComparer.
        // Then, for each row, it rebuilds selectableSlices in that order and restores
        // selectedIndex to the previously selected slice if it is still unlocked, or to 0.
        firstSelectionIndexNonSeperatableSlices = -1;
        characterOrder = characterOrder.Resize(numCharactersToShowInList);
        int characterListIndex = 0;
        for (int i = 0; i < CharacterProperties.NumCharacters; i++)
        {
            if (ShowCharacterInList(CharacterProperties.GetCharacterProperties(i)))
            {
                characterOrder[characterListIndex] = i;
                characterListIndex++;
            }
        }
        System.Array.Sort(characterOrder, characterComparer);

        for (int sliceTypeIndex = 0; sliceTypeIndex < NumSliceTypes; sliceTypeIndex++)
        {
            SliceScrollState state = scrollStates.GetElementOrDefault(sliceTypeIndex);

            // A previously selected slice that is now locked is dropped, and the saved inventory
            // value goes back to 0.
            CharacterSliceProperties selectedSlice = state.selectableSlices.GetClampedElementOrDefault(state.selectedIndex);
            if (selectedSlice != null && !selectedSlice.isUnlocked)
            {
                selectedSlice = null;
                state.savedIndex.Value = 0;
            }

            state.maxScrollIndex = characterOrder.Length - 1;
            state.selectableSlices = state.selectableSlices.Resize(characterOrder.Length);
            state.selectedIndex = 0;
            for (int i = 0; i < characterOrder.Length; i++)
            {
                // Entries may be null when a character has no slice of this type. unlockedIndex
                // records each slice's list position for GetMatchingSlice and the hidden-menu
                // alignment in UpdateTurntable.
                CharacterSliceProperties slice = CharacterSliceProperties.GetPropertiesForCharacterAndType(characterOrder[i], sliceTypeIndex);
                if (slice != null)
                {
                    if (selectedSlice != null && selectedSlice == slice)
                        state.selectedIndex = i;
                    if (slice != null)
                    {
                        slice.unlockedIndex = i;
                    }
                }
                state.selectableSlices[i] = slice;
            }
        }
    }

    public bool IsSliceTypeFurthest(int type)
    {
        SliceScrollState state = scrollStates[type];
        bool isFurthest = true;
        for (int sliceTypeIndex = 0; sliceTypeIndex < NumSliceTypes; sliceTypeIndex++)
        {
            if (sliceTypeIndex != type)
            {
                float dif = state.GetDifferenceToOtherState(scrollStates[sliceTypeIndex]);
                // A row counts as furthest when no other row is ahead of it. On exact ties the
                // lower slice type wins, so at most one row reports true.
                if (dif < 0f || (dif == 0f && sliceTypeIndex < type))
                    isFurthest = false;
            }
        }
        return isFurthest;
    }

    public float tickSoundThrottle = 0.1f;
    public float clickToTickSoundThrottle = 0.15f;
    /// <summary>
    /// Sentinel meaning no landing offset has been computed yet. It sits far below int.MaxValue so
    /// adding small offsets cannot overflow.
    /// </summary>
    const int InvalidWillLandAtSelectionOffset = int.MaxValue - 1000;

    /// <summary>
    /// Counter bumped once per UpdateTurntable. Slices stamped with an older value are destroyed at
    /// the end of that update.
    /// </summary>
    int frame = 1;
    CharacterSlice[,,] slices;
    List<CharacterSlice> aliveSlices = new List<CharacterSlice>();

    bool inputWasOn = false;

    float killOffCorpsesFromTime = -1f;

    public AnimationCurve pullbackBoundsCurve;

    bool hasDoneInitialClickIn = false;

    public AudioClip changeGenderSound;

    public AudioClip clickInSound;
    public AudioClip clickOutSound;

    public AudioClip tickSound;
    public float angledAmountWhenForwards = 20f;
    float canvasZPos = -1f;

    [System.NonSerialized]
    public Vector3 gravity;
    private static MaterialPropertyBlock fontBlock;
    MaterialPropertyBlock arrowFontColors;
    public Color minimapColor;
    public Color arrowColor;
    public Color arrowOutlineColor;
    public ArrowState leftSetArrowState = new ArrowState();
    public ArrowState rightSetArrowState = new ArrowState();

    /// <summary>
    /// Times of the last tick and click sounds, in unscaled time. They throttle the tick sound so
    /// clicks and ticks don't pile up.
    /// </summary>
    float lastPlayedTickAtTime = -100f;
    float lastPlayedClickOutAtTime = -100f;

    public class ArrowState
    {
        public float inAmount = 0f;
        public float pressedAmount = 0f;
        public float pressedAtTime = 0f;
    }

    private void FixedUpdate()
    {
        // Applies the custom gravity as acceleration to every rigidbody of the biped built from
        // the selected Legs slice, then updates body properties before stepping each slice. Corpse
        // handling follows that same order.
        CharacterRigidbody[] allBodies = AllBodies.ForBiPed(GetSelectedSlice(CharacterSlice.Type.Legs) as BiPed);
        for (int i = 0; i < allBodies.Length; i++)
        {
            allBodies[i].body.AddForce(gravity, ForceMode.Acceleration);
        }

        for (int i = 0; i < aliveSlices.Count; i++)
        {
            aliveSlices[i].UpdateBodyProperties();
        }

        BiPed.UpdateActiveDeadInstanceBodyProperties();

        for (int i = 0; i < aliveSlices.Count; i++)
        {
            aliveSlices[i].FixedUpdate();
        }
        if (BiPed.ActiveDeadInstance != null)
            BiPed.ActiveDeadInstance.FixedUpdate();
    }

    public void UpdateTurntable()
    {
        // Only runs in play mode, so edit-time calls leave slices untouched.
        if (!Application.isPlaying)
        {
            return;
        }
        frame++;
        bool lastMostlySlicesSelect = isMostlySlicesSelect;
        // Both transitions move at 2 per second, so a full mode or gender swap takes half a
        // second.
        selectionTypeTransitionAmount = Mathf.MoveTowards(selectionTypeTransitionAmount, IsSelectingSets ? 1f : 0f, Time.deltaTime * 2f);
        genderTransitionAmount = Mathf.MoveTowards(genderTransitionAmount, Inventory.Instance.BeFemale.Bool ? 1f : 0f, Time.deltaTime * 2f);

        // Menu visibility remapped so anything up to 0.25 reads as fully hidden. Fully hidden
        // forces slice mode with no transition left.
        float showinessAmount = Mathf.InverseLerp(0.25f, 1f, Game.Instance.characterSelectMenuAmount);
        if (showinessAmount == 0f)
        {
            IsSelectingSlices = true;
            selectionTypeTransitionAmount = 0f;
        }
        else if (lastMostlySlicesSelect != isMostlySlicesSelect)
        {
            MainCamera.Instance.GetComponent<LagToTransform>().RotateAroundPoint(Quaternion.Euler(0f, isMostlySlicesSelect ? -90f : 90f, 0f), origin);
        }

        bool alive = !Game.Instance.HasPlayerDied;
        // After the player dies the turntable is moved 2 units past the main-menu camera's look-at
        // point.
        if (!alive)
            transform.position = Vector3.forward * (Game.Instance.mainMenuCameraLookat.z + 2f);

        float camCanvasZ = canvasZPos;

        bool menuVisible = Game.Instance.characterSelectMenuAmount > 0.5f;
        // Outside character select the menu needs at least 0.75 of the menu amount to count as
        // visible, rather than 0.5.
        if (!Game.Instance.IsInCharacterSelect && Game.Instance.characterSelectMenuAmount < 0.75f)
            menuVisible = false;
        
        buttonsCanvas.gameObject.SetActive(menuVisible && isMostlySlicesSelect);

        float sliceTypeLerp = isMostlySlicesSelect ? 0f : 1f;
        Vector3 acrossAxis = slicesAxis.normalized;
        Vector3 outwardAxis = GetOutwardAxis(acrossAxis);

        // Showiness dips to 0 at the midpoint of a mode swap. For example, a transition of 0.25
        // gives |0.25 - 0.5| * 2 = 0.5, so slices retract and return during the swap.
        showinessAmount *= Utils.Abs(selectionTypeTransitionAmount - 0.5f) * 2f;

        //handle input
        bool isSelectingCharactes = (setsSelectionAmountIn == 1 || slicesSelectionAmountIn == 1) && showinessAmount == 1;

        Vector3 touchPos = Input.mousePosition;
        // Pointer position normalised to 0 to 1 viewport coordinates, clamped so positions off
        // screen read as the edge.
        touchPos.x = Mathf.Clamp(touchPos.x, 0, Screen.width - 1) / (float)Screen.width;
        touchPos.y = Mathf.Clamp(touchPos.y, 0, Screen.height - 1) / (float)Screen.height;
        Vector3 characterOffset = Game.startCharacterOffset;
        // World depth of the backing boxes along the outward axis. Touches, boxes and arrows all
        // work in this plane.
        float outDist = backingLayerBoxesZPos + characterOffset.z + transform.position.z;

        Vector3 mp = Vector3.zero;
        bool inputHeld = Game.Instance.IsInputHeld && Game.Instance.IsInCharacterSelect && isSelectingCharactes;
        if (inputHeld)
        {
            // Builds a plane holding the camera's vertical line through the pointer's x. A
            // horizontal ray along the row axis at the backing depth is cut by that plane, and the
            // hit's coordinate divided by the character spacing gives mp.x, with 0 at the centre
            // slot.
            Ray forwardLeft = Camera.main.ViewportPointToRay(new Vector3(touchPos.x, 0f, 0f));
            Ray forward = Camera.main.ViewportPointToRay(new Vector3(touchPos.x, 0.5f, 0f));
            Ray forwardRight = Camera.main.ViewportPointToRay(new Vector3(touchPos.x, 1f, 0f));

            Vector3 nor = Vector3.Cross((forwardLeft.GetPoint(1f) - forwardRight.GetPoint(1f)).normalized, forward.direction);
            Plane zPlane = new Plane();
            zPlane.SetNormalAndPosition(nor.normalized, forward.origin);

            Ray mRay = new Ray(acrossAxis * -20f + Vector3.up + outwardAxis * outDist, acrossAxis);
            float castDist = 0f;
            if (zPlane.Raycast(mRay, out castDist))
            {
                Vector3 hitPos = mRay.GetPoint(castDist);
                hitPos.y = 0f;
                mp.x = Vector3.Dot(hitPos, acrossAxis) / distanceBetweenCharacters;
            }

            // mp.y is the world height where the pointer ray meets the backing plane, and it is
            // tested against each row's vertical band.
            Plane horizontalPlane = new Plane(outwardAxis, -outDist);
            Ray mouseRay = Camera.main.ViewportPointToRay(new Vector3(touchPos.x, touchPos.y, 0));
            float f = 0f;
            if (horizontalPlane.Raycast(mouseRay, out f))
                mp.y = mouseRay.GetPoint(f).y;
        }

        // True only on the first frame of a press, because inputWasOn is updated at the very end
        // of this method.
        bool initialTap = inputHeld && !inputWasOn;

        
        float dist = Game.GetDistanceForTimeHalf(1f - showinessAmount) * 12.5f;
       
        // Outer edges of the touch bands. With a bottom of 0.75 and spacing 1 they are 0.25 and
        // 3.25. Touching outside them grabs every row. Near the centre column, or on narrow
        // screens, the edges move half a spacing outward, so more of the screen grabs a single
        // row.
        float bossLine = bottomBackingLayerBoxHeight - distanceBetweenBackingLayerBoxes * 0.5f;
        float bossUpperLine = bottomBackingLayerBoxHeight + distanceBetweenBackingLayerBoxes * 2.5f;

        if (Mathf.Abs ( mp.x ) < 0.5f || Game.aspectRatio < 0.9f)
        {
            bossLine -= distanceBetweenBackingLayerBoxes * 0.5f;
            bossUpperLine += distanceBetweenBackingLayerBoxes * 0.5f;
        }

        bool alwaysAccept = false;
        if (!Game.Instance.IsInCharacterSelect && alive)
        {
            alwaysAccept = true;
        }
        if (showinessAmount < 1f)
        {
            hasDoneInitialClickIn = false;
        }

        // With a corpse present and the menu fully hidden the spawn loop is skipped, so no slice
        // is stamped this frame and the cull below destroys all alive slices.
        bool shouldUpdateAliveSlices = BiPed.ActiveDeadInstance == null || showinessAmount > 0f;

        Quaternion baseRot = Quaternion.identity;
        bool allowingDisplay = true;

        // Records whether every non-zero row's selected slice is jointed to its body before this
        // update. It is compared after the update to play click-in and click-out sounds.
        for (int sliceTypeIndex = 1; sliceTypeIndex < NumSliceTypes; sliceTypeIndex++)
        {
            CharacterSlice slice = GetSelectedSlice((CharacterSlice.Type)sliceTypeIndex);
            if (slice == null || slice.connectFromBody == null || !slice.connectFromBody.jointIsConnected)
            {
                allowingDisplay = false;
            }
        }

        if (characterOrder.Length != numCharactersToShowInList)
            SortCharacterOrder();

        bool canSplitSlice = false;
        // canSplitSlice is true when rows will all land together at or past the index just before
        // firstSelectionIndexNonSeperatableSlices, provided that index is set (zero or more). A
        // split lets a touch anywhere grab every row and lifts the scroll limit.
        if (firstSelectionIndexNonSeperatableSlices >= 0 && willAllLandAtSameSelection && scrollStates[0].selectedIndex >= firstSelectionIndexNonSeperatableSlices - 1)
            canSplitSlice = true;

        if (initialTap || allSlicesAreAtFinalDestination)
        {
            for (int sliceTypeIndex = 0; sliceTypeIndex < NumSliceTypes; sliceTypeIndex++)
            {
                SliceScrollState state = scrollStates[sliceTypeIndex];
                state.minScrollIndex = 0;
                if (canSplitSlice || firstSelectionIndexNonSeperatableSlices < 0)
                    state.maxScrollIndex = characterOrder.Length - 1;
                else
                    state.maxScrollIndex = firstSelectionIndexNonSeperatableSlices - 1;
            }
        }

        for (int sliceTypeIndex = 0; sliceTypeIndex < NumSliceTypes; sliceTypeIndex++)
        {
            SliceScrollState state = scrollStates[sliceTypeIndex];
            int selectedIndex = state.selectedIndex;

            float listPosition = state.listPosition;
            int willLandAtOffset = InvalidWillLandAtSelectionOffset;
            state.canConfirmSelection = false;
            // Row i's touch band spans half a spacing either side of its centre, and the outer
            // rows extend to the band edges.
            float yMin = bottomBackingLayerBoxHeight + distanceBetweenBackingLayerBoxes * (float)(sliceTypeIndex - 0.5);
            float yMax = bottomBackingLayerBoxHeight + distanceBetweenBackingLayerBoxes * (float)(sliceTypeIndex + 0.5);
            if (sliceTypeIndex == 0)
                yMin = bossLine;
            if (sliceTypeIndex == NumSliceTypes - 1)
                yMax = bossUpperLine;

            if (showinessAmount == 0f)
            {
                // While hidden, each row is pulled to its saved character. listPosition absorbs
                // the gap, which the index step below turns into whole steps. For example,
                // selected 2 and saved at position 5 give listPosition 3. A locked saved character
                // resets to 0.
                CharacterSliceProperties props = CharacterSliceProperties.GetPropertiesForCharacterAndType((int)state.savedIndex, sliceTypeIndex);
                if (props != null)
                {
                    int newUnlockedIndex = props.unlockedIndex;
                    if (!props.isUnlocked)
                    {
                        state.savedIndex.Value = 0;
                        newUnlockedIndex = 0;
                    }
                    state.listPosition += newUnlockedIndex - (selectedIndex + state.listPosition);
                }
            }
            else if (IsSelectingSets)
            {
                // In set mode the per-row band never matches, so the set branch below grabs every
                // row on any tap.
                yMin = float.MaxValue;
            }

            if (!state.inputDown && initialTap)
            {
                if (IsSelectingSets)
                {
                    state.inputDown = true;
                }
                else
                {
                    if (mp.y >= yMin && mp.y < yMax)
                    {
                        lastMovedSliceType = sliceTypeIndex;
                        state.inputDown = true;
                    }
                    if (mp.y < bossLine || mp.y >= bossUpperLine || canSplitSlice)
                    {
                        state.inputDown = true;
                    }
                }

                if (state.inputDown)
                {
                    // Drag bookkeeping starts from this tap: the world touch point, the pointer in
                    // viewport space, and the list position to drag relative to.
                    state.startTouchPos = mp;
                    state.totalMouseMoveDistance = 0f;
                    state.previousMousePosition = touchPos;
                    state.listPositionWhenTouchingStarted = state.listPosition;
                    state.inputTaken = false;
                }
            }

            if (!isSelectingCharactes)
            {
                state.inputTaken = false;
                state.inputDown = false;
                state.velocity = 0f;
                state.lastMoveWasFromDrag = false;
            }
            // Ticks at 120 per second for the closed-form friction below, so about 2 ticks per
            // frame at 60 fps.
            float tickCount = Time.deltaTime * 120f;
            if (state.inputDown)
            {
                state.totalMouseMoveDistance += (touchPos - state.previousMousePosition).magnitude;
                state.previousMousePosition = touchPos;
                if (!state.inputTaken)
                {
                    // A press becomes a drag once the pointer has moved 1/32 of the screen in
                    // total. A new tap also becomes a drag at once when the last move was a fling
                    // with more than 0.25 steps still to travel, catching the moving row. Either
                    // way motion and history are cleared.
                    if (state.totalMouseMoveDistance > 0.03125f || (initialTap && state.lastMoveWasFromDrag && (Utils.Abs(state.velocity * (1f / frictionLog))) > 0.25f))
                    {
                        state.velocity = 0f;
                        for (int i = 0; i < state.velocities.Length; i++)
                        {
                            state.velocities[i] = 0f;
                        }
                        state.listPositionWhenTouchingStarted = state.listPosition;
                        state.inputTaken = true;
                    }
                }
            }

            if (inputHeld && state.inputTaken)
            {
                // While dragging, the row eases 30% per frame toward the start position plus the
                // pointer's travel in character units, moving the opposite way to the finger.
                state.listPosition = Mathf.Lerp(state.listPosition, state.listPositionWhenTouchingStarted + (state.startTouchPos.x - mp.x), 0.3f);
            }
            else
            {
                bool allAreDown = true;
                for (int i = 0; i < NumSliceTypes; i++)
                {
                    if (!scrollStates[i].inputDown)
                        allAreDown = false;
                }
                // When all rows were held and the finger lifts, one common landing index is worked
                // out for every row. This block calls ScrollToSelectionIndex, which clears
                // inputDown, so the per-row release block below is skipped for all rows.
                if (!inputHeld && state.inputDown && allAreDown)
                {
                    int additionalMovement = 0;

                    int directMovementAmount = 0;
                    bool lastMoveWasFromDrag = state.inputTaken;
                    if (!state.inputTaken)
                    {
                        // A tap more than half a spacing from centre picks a direction. It only
                        // moves a further whole step when all rows already land on the same
                        // character; otherwise it just gathers them.
                        if (Utils.Abs(state.startTouchPos.x) > 0.5f)
                        {
                            directMovementAmount = (int)Mathf.Sign(state.startTouchPos.x);
                            if (willAllLandOnSlicesFromTheSameCharacter)
                            {
                                additionalMovement = directMovementAmount;
                            }
                        }
                    }
                    else
                    {
                        float strongestVelocity = 0f;
                        for (int i = 0; i < NumSliceTypes; i++)
                        {
                            if (Utils.Abs(scrollStates[i].velocity) > Utils.Abs(strongestVelocity))
                            {
                                strongestVelocity = scrollStates[i].velocity;
                            }
                        }
                        // A drag projects the strongest row velocity forward through friction to
                        // choose the step count, and only gives a direction above a velocity of
                        // 0.1.
                        additionalMovement = Mathf.RoundToInt(state.listPosition - strongestVelocity * (1f / frictionLog));
                        if (Utils.Abs(strongestVelocity) > 0.1f)
                            directMovementAmount = (int)Mathf.Sign(strongestVelocity);
                    }


                    // Gathering goes to the smallest landing index when moving toward lower
                    // indices and the largest when moving toward higher ones. For example, rows
                    // landing on 3, 4, 4 with a left tap go to 3; all on 4 with a left tap go to 3
                    // as well, one step on.
                    int valueToLandAt = scrollStates.GetClampedElementOrDefault(lastSliceTypeWithAnyVelocity).selectedIndex;
                    if (additionalMovement < 0 || directMovementAmount < 0)
                    {
                        valueToLandAt = int.MaxValue;
                        for (int i = 0; i < NumSliceTypes; i++)
                        {
                            valueToLandAt = Mathf.Min(valueToLandAt, scrollStates[i].willLandAtIndex);
                        }
                    }
                    else if (additionalMovement > 0 || directMovementAmount > 0)
                    {
                        valueToLandAt = int.MinValue;
                        for (int i = 0; i < NumSliceTypes; i++)
                        {
                            valueToLandAt = Mathf.Max(valueToLandAt, scrollStates[i].willLandAtIndex);
                        }
                    }

                    valueToLandAt += additionalMovement;
                    for (int i = 0; i < NumSliceTypes; i++)
                    {
                        scrollStates[i].ScrollToSelectionIndex(valueToLandAt);
                        scrollStates[i].lastMoveWasFromDrag = lastMoveWasFromDrag;
                    }
                }
                if (!inputHeld && state.inputDown)
                {
                    // Single-row release. It projects the stop position through friction and
                    // rounds it to a whole step, relative to selectedIndex.
                    float valueToLandAt = state.listPosition - state.velocity * (1f / frictionLog);
                    int intLandAt = Mathf.RoundToInt(valueToLandAt);
                    state.lastMoveWasFromDrag = state.inputTaken;
                    if (!state.inputTaken)
                    {
                        state.inputTaken = false;
                        state.velocity = 0f;
                        if (Utils.Abs(state.startTouchPos.x) > 0.5f)
                        {
                            intLandAt += (int)Mathf.Sign(state.startTouchPos.x);
                        }
                        else if (Utils.Abs(state.listPosition) < 0.01f)
                        {
                            if (!allAreDown)
                            {
                                int targetIndex = intLandAt + state.selectedIndex;
                                for (int i = 0; i < NumSliceTypes; i++)
                                {
                                    if (i != sliceTypeIndex)
                                    {
                                        SliceScrollState other = scrollStates[i];
                                        other.ScrollToSelectionIndex(targetIndex);
                                    }
                                }
                            }
                        }
                    }
                    // At rest, a velocity is chosen that lands exactly on intLandAt. A moving row
                    // has its velocity scaled by rounded over projected travel. For example,
                    // listPosition 0.1 projected to 2.3 rounds to 2, giving a factor of 1.9 / 2.2
                    // ≈ 0.86.
                    if (state.velocity == 0f)
                        state.velocity = (state.listPosition - intLandAt) * frictionLog;
                    else
                        state.velocity *= (intLandAt - state.listPosition).SafeRatio1(valueToLandAt - state.listPosition);

                    state.inputTaken = false;
                    state.inputDown = false;
                }
                state.canConfirmSelection = true;

                // Landing offset from the current index, projected before this frame's motion is
                // applied.
                willLandAtOffset = Mathf.RoundToInt(state.listPosition - state.velocity * (1f / (frictionLog)));
                // Closed form of per-tick friction: with velocity v decaying by factor e^(k*t)
                // where k = frictionLog, the distance moved over tickCount ticks is v*(e^(k*tickCount) - 1)/k.
                // Position and velocity must be updated together in this order, because the
                // position step reads the velocity before it decays.
                state.listPosition += state.velocity * ((Mathf.Pow(e, frictionLog * tickCount) / frictionLog) - (1f / frictionLog));
                state.velocity *= Mathf.Pow(e, frictionLog * tickCount);
                if (state.velocity == 0f)
                {
                    // Once velocity has decayed to exactly zero, any leftover fraction eases back
                    // to the slot.
                    state.listPosition *= GetFrictionForDt(0.9f);
                }
            }
            // Dragged rows never get a projection, so they report no pending steps.
            if (willLandAtOffset == InvalidWillLandAtSelectionOffset)
                willLandAtOffset = 0;
            int currentSelected = state.selectedIndex;
            // Turns whole steps of listPosition into index changes. For example, selected 3 with
            // listPosition 0.6 becomes 4 with -0.4, and the landing offset and drag start shift by
            // the same step so the motion stays continuous.
            int newIndex = Mathf.Clamp(currentSelected + Mathf.RoundToInt(state.listPosition), state.minScrollIndex, state.maxScrollIndex);
            if (newIndex != currentSelected)
            {
                if (isSelectingCharactes && Game.unscaledTime - lastPlayedTickAtTime > tickSoundThrottle && Game.unscaledTime - lastPlayedClickOutAtTime > clickToTickSoundThrottle)
                {
                    lastPlayedTickAtTime = Game.unscaledTime;
                    Utils.PlayUI(tickSound, 0.8f);
                }
                willLandAtOffset += currentSelected - newIndex;
                state.listPosition += (currentSelected - newIndex);
                state.listPositionWhenTouchingStarted += (currentSelected - newIndex);
                state.listPosition = Mathf.Clamp(state.listPosition, -0.5f, 0.5f);
                state.selectedIndex = newIndex;
            }
            // Keeps the landing index inside the scroll bounds by trimming the offset, not the
            // index.
            willLandAtOffset = Mathf.Clamp(willLandAtOffset + newIndex, state.minScrollIndex, state.maxScrollIndex) - newIndex;
            if (!state.inputTaken && willLandAtOffset == 0)
            {
                state.listPosition *= GetFrictionForDt(0.9f);
                state.velocity *= GetFrictionForDt(0.9f);
            }

            bool pulledPastEnd = false;
            // Pulling beyond the first or last index cancels the landing target and bleeds off
            // motion each frame, so the row springs back.
            if (newIndex <= state.minScrollIndex && state.listPosition < 0f)
            {
                pulledPastEnd = true;
            }
            else if (newIndex >= state.maxScrollIndex && state.listPosition > 0f)
            {
                pulledPastEnd = true;
            }
            if (pulledPastEnd)
            {
                willLandAtOffset = 0;
                state.velocity *= GetFrictionForDt(0.9f);
                state.listPosition *= GetFrictionForDt(0.9f);
            }
            if (!isSelectingCharactes)
            {
                // Outside active selection every offset decays quickly, at 0.6 per 60 Hz frame.
                state.listPosition *= GetFrictionForDt(0.6f);
            }
            state.willLandAtSelectionOffset = willLandAtOffset;
            // This frame's movement in list steps, with the index step added back so a step change
            // doesn't read as a jump.
            float diff = state.listPosition - (currentSelected - state.selectedIndex) - listPosition;
            if (state.inputTaken)
            {
                // The drag velocity is the mean of this delta and the three before it. The loop
                // shifts the history one place older as it sums.
                state.velocity = diff;
                state.velocities[0] = state.velocity;
                for (int i = state.velocities.Length - 1; i >= 1; i--)
                {
                    state.velocity += state.velocities[i];
                    state.velocities[i] = state.velocities[i - 1];
                }
                state.velocity /= state.velocities.Length;
            }

            state.cappedListPosition = state.listPosition;

            // At the ends the shown offset passes through pullbackBoundsCurve for a rubber-band
            // feel. listPosition itself is left unchanged.
            if (state.selectedIndex == state.minScrollIndex && state.cappedListPosition < 0f)
            {
                state.cappedListPosition = -pullbackBoundsCurve.Evaluate(-state.cappedListPosition);
            }
            if (state.selectedIndex == state.maxScrollIndex && state.cappedListPosition > 0f)
            {
                state.cappedListPosition = pullbackBoundsCurve.Evaluate(state.cappedListPosition);
            }


        }

        //Relax all positions
        bool canMaintainSlice = Game.Instance.IsInCharacterSelect || !Game.Instance.IsInCharacterSelect;
        bool isUnlocked = true;
        bool sameAsPreviousCharacter = true;
        bool canActuallyConfirm = true;
        float averageOffset = 0f;
        float avertOffsetAmount = 0f;
        for (int sliceTypeIndex = 0; sliceTypeIndex < NumSliceTypes; sliceTypeIndex++)
        {
            SliceScrollState state = scrollStates[sliceTypeIndex];
            if (state.inputDown && state.inputTaken)
            {
                // Averages the fractional part of each dragged row's start position. Each start is
                // then eased toward its whole step plus that shared fraction, keeping 0.8 of its
                // old value per 60 Hz frame, so rows dragged together line up.
                averageOffset += (state.listPositionWhenTouchingStarted - Mathf.Round(state.listPositionWhenTouchingStarted));
                avertOffsetAmount++;
            }
        }
        if (avertOffsetAmount > 0f)
        {
            float offset = averageOffset / avertOffsetAmount;
            for (int sliceTypeIndex = 0; sliceTypeIndex < NumSliceTypes; sliceTypeIndex++)
            {
                SliceScrollState state = scrollStates[sliceTypeIndex];
                if (state.inputDown && state.inputTaken)
                {
                    state.listPositionWhenTouchingStarted = Mathf.Lerp(Mathf.Round(state.listPositionWhenTouchingStarted) + offset, state.listPositionWhenTouchingStarted, GetFrictionForDt(0.8f));
                }
            }
        }

        for (int sliceTypeIndex = 0; sliceTypeIndex < NumSliceTypes; sliceTypeIndex++)
        {
            SliceScrollState state = scrollStates[sliceTypeIndex];
            if (!state.canConfirmSelection)
                canActuallyConfirm = false;
            CharacterSliceProperties testing = state.selectableSlices.GetElementOrDefault(state.willLandAtIndex);
            if (testing == null || !testing.isUnlocked)
            {
                isUnlocked = false;
            }
            if (state.willLandAtIndex != scrollStates[0].willLandAtIndex)
            {
                sameAsPreviousCharacter = false;
            }
        }

        for (int sliceTypeIndex = 0; sliceTypeIndex < NumSliceTypes; sliceTypeIndex++)
        {
            SliceScrollState state = scrollStates[sliceTypeIndex];

            bool inputFix = canMaintainSlice && state.canConfirmSelection;

            bool isTransitioning = (genderTransitionAmount > 0f && genderTransitionAmount < 1f);

            int selectedIndex = state.selectedIndex;
            // Slice mode bounds the visible window by the row's list, while set mode uses the full
            // character count.
            int max = isMostlySlicesSelect ? state.selectableSlices.Length - 1 : CharacterProperties.NumCharacters - 1;
            int minVisibleIndex = Mathf.Max(selectedIndex - extrasToSpawnOnEachSide, 0);
            int maxVisibleIndex = Mathf.Min(selectedIndex + extrasToSpawnOnEachSide, max);
            // While hidden only the selected slice is kept, so the others get culled.
            if (showinessAmount == 0f)
                minVisibleIndex = maxVisibleIndex = selectedIndex;
            float female = Game.GetDistanceForTime(genderTransitionAmount);
            float yPos = bottomBackingLayerBoxHeight + (distanceBetweenBackingLayerBoxes - distanceBetweenLines * Game.GetDistanceForTime(sliceTypeLerp)) * sliceTypeIndex;
            yPos += dist;
            MaterialPropertyBlock fontBlock = null;
            float highlightCenterX = 0f;
            float width = 0f;
            if (showinessAmount > 0f && characterOrder.Length > 0)
            {
                float minCenterX = distanceBetweenCharacters * -0.5f - (distanceBetweenLines * 0.5f);
                float maxCenterX = distanceBetweenCharacters * 0.5f + (distanceBetweenLines * 0.5f);
                float oneOverDistributedCharacters = 1f / characterOrder.Length;
                float cameraTransitionAmount = (float)state.selectedIndex / (characterOrder.Length - 1) + (state.cappedListPosition) / (characterOrder.Length - 1);
                if (cameraTransitionAmount < 0f)
                {
                    cameraTransitionAmount = 0f;
                    minCenterX += state.cappedListPosition * -distanceBetweenCharacters;
                }
                if (cameraTransitionAmount > 1f)
                {
                    cameraTransitionAmount = 1f;
                    maxCenterX += state.cappedListPosition * -distanceBetweenCharacters;
                }

                cameraTransitionAmount = Mathf.LerpUnclamped(oneOverDistributedCharacters * 0.5f, 1f - oneOverDistributedCharacters * 0.5f, cameraTransitionAmount);
                highlightCenterX = Mathf.Lerp(minCenterX, maxCenterX, cameraTransitionAmount);
                width = (maxCenterX - minCenterX) * oneOverDistributedCharacters;
            }
            // Female amount folded into -0.5 to 0.5. For example, 0.8 becomes -0.2, which rotates
            // the backing boxes by at most half a turn either way.
            float fm = female;
            if (fm > 0.5f)
            {
                fm -= 1f;
            }
            for (int gend = 0; gend < 2; gend++)
            {
                for (int visibleIndex = minVisibleIndex; (shouldUpdateAliveSlices && visibleIndex <= maxVisibleIndex); visibleIndex++)
                {
                    bool isUnsplittable = firstSelectionIndexNonSeperatableSlices >= 0 && !(visibleIndex < firstSelectionIndexNonSeperatableSlices);

                    Vector3 slicePosition = characterOffset + transform.position;
                    // Male and female slices face opposite ways, and the gender transition spins
                    // both together by 180 degrees.
                    Quaternion rot = Quaternion.Euler(0f, 180f * (gend + female), 0f);
                    float transInAmount = showinessAmount;
                    int differenceFromCurrent = selectedIndex - visibleIndex;
                    bool directFromSelection = differenceFromCurrent == 0;
                    // Screen offset of this slot in characters from the centre. For example,
                    // selected 3 with capped offset 0.2 and visible index 4 gives -(0.2 - 1) =
                    // 0.8.
                    float listCap = state.cappedListPosition;
                    listCap += differenceFromCurrent;
                    listCap *= -1f;

                    

                    // Slots at or beyond firstSelectionIndexNonSeperatableSlices take the furthest
                    // offset across all rows, so their parts stay stacked.
                    if (isUnsplittable)
                    {
                        for (int s = 0; s < NumSliceTypes; s++)
                        {
                            float listCapType = scrollStates[s].cappedListPosition;
                            listCapType += scrollStates[s].selectedIndex - visibleIndex;
                            listCapType *= -1f;
                            listCap = Mathf.Max(listCap, listCapType);
                        }
                    }

                    // The selected slot is always created and slides toward the centre as
                    // showiness falls.
                    if (directFromSelection)
                    {
                        transInAmount = 1f;
                        listCap *= showinessAmount;
                    }

                    // Slices are spawned within 1.8 characters of centre. Near the end of a gender
                    // swap the gender facing away is skipped, so it gets culled.
                    bool createSlice = (transInAmount > 0f && Utils.Abs(listCap) < 1.8f) || directFromSelection;
                    if ((gend == 1 && female < 0.15f) || (gend == 0 && female > 0.85f))
                        createSlice = false;
                    CharacterSlice slice = GetSliceBySelectedIndex(sliceTypeIndex, visibleIndex, gend != 0, createSlice);
                    if (createSlice && slice != null)
                    {
                        float extraYPos = 0f;
                        if (!directFromSelection || !alwaysAccept)
                            extraYPos = dist;

                        bool alreadyConstructed = slice.gameObject != null;
                        // In set mode the non-zero rows copy zoom from the matching row-0 slice.
                        // Without one, their zoom eases out at 4 per second.
                        if (!isMostlySlicesSelect && sliceTypeIndex > 0)
                        {
                            CharacterSlice bodySlice = GetMatchingSlice(slice, 0);
                            if (bodySlice != null)
                            {
                                slice.zoomedInAmount = bodySlice.zoomedInAmount;
                            }
                            else
                            {
                                slice.zoomedInAmount = Mathf.MoveTowards(slice.zoomedInAmount, 0f, Time.deltaTime * 4f);
                            }
                        }
                        else
                        {
                            // A slice zooms in only when it is centred, its row will land here,
                            // and the row is accepting confirmation. The zoom limit is 1 at
                            // |listCap| ≤ 0.01 and 0 at 0.5. Zooming in runs at 2 per second and
                            // out at 4 per second, and a gender swap blocks zooming in.
                            bool selectAsLast = state.willLandAtSelectionOffset == -differenceFromCurrent && directFromSelection && inputFix;
                            float zoomedInTarget = selectAsLast ? 1f : 0f;
                            float desiredZoomedInAmount = Mathf.InverseLerp(0.5f, 0.01f, Utils.Abs(listCap));
                            if (isTransitioning)
                            {
                                zoomedInTarget = 0f;
                                selectAsLast = false;

                                if (!alreadyConstructed)
                                {
                                    desiredZoomedInAmount = 0f;
                                }
                            }
                            if (!alreadyConstructed)
                            {
                                slice.zoomedInAmount = desiredZoomedInAmount;
                            }
                            else if (selectAsLast)
                            {
                                slice.zoomedInAmount = Mathf.Min(slice.zoomedInAmount + Time.deltaTime * 2f, desiredZoomedInAmount);
                            }
                            else
                            {
                                slice.zoomedInAmount = Mathf.Clamp(slice.zoomedInAmount - Time.deltaTime * 4f, 0f, desiredZoomedInAmount);
                            }
                        }
                        if (extraYPos > 0f)
                        {
                            // While lifted the zoom stays below 1, which keeps canConfirmSelection
                            // false.
                            slice.zoomedInAmount = Mathf.Min(slice.zoomedInAmount, 0.99f);
                        }
                        slicePosition += acrossAxis * (listCap) * distanceBetweenCharacters;
                        Vector3 backingPosition = slicePosition;
                        // The zoomed-out position sits back from the camera and, outside slice
                        // mode, is spread up per row. It turns with the gender rotation about the
                        // backing depth, and locked slices shift sideways. The slice lerps from
                        // there to the front by its zoom.
                        backingPosition -= (outwardAxis * moveSelectedTowardsCameraDistance);
                        backingPosition += (Vector3.up * distanceBewteenBackLayers * (float)sliceTypeIndex) * Game.GetDistanceForTime(1f - sliceTypeLerp);

                        Vector3 backingPivot = backingPosition;
                        backingPivot.z = outDist;
                        backingPosition = backingPivot + (((rot) * (backingPosition - backingPivot)));
                        if (!slice.properties.isUnlocked)
                        {
                            backingPosition.x += lockedButtonXPos;
                        }
                        backingPosition = slicePosition + baseRot * (backingPosition - slicePosition);

                        slicePosition = Vector3.Lerp(backingPosition, slicePosition, Game.GetDistanceForTime(slice.zoomedInAmount));

                        slicePosition += Vector3.up * extraYPos;
                        slice.expectedToBeAliveOnFrame = frame;
                        // The creation yaw adds an extra tilt that scales with zoom and showiness.
                        slice.AttemptCreation(slicePosition, rot * baseRot * Quaternion.Euler(0f, angledAmountWhenForwards * slice.zoomedInAmount * showinessAmount, 0f));
                        // A newly built slice ignores collisions with each alive slice it connects
                        // to, and with body pairs that ShouldIgnoreCollision flags.
                        if (slice.gameObject != null && !alreadyConstructed)
                        {
                            foreach (CharacterSlice aliveSlice in aliveSlices)
                            {
                                CharacterRigidbody.ConnectionPair cp = slice.GetConnectionToOtherSlice(aliveSlice);
                                if (cp.isValid)
                                {
                                    CharacterRigidbody.IgnoreCollision(cp.bodyToAddJointTo, cp.parentToConnectTo);
                                }
                                for (int b = 0; b < aliveSlice.bodies.Count; b++)
                                {
                                    for (int o = 0; o < slice.bodies.Count; o++)
                                    {
                                        CharacterRigidbody bodyA = slice.bodies[o];
                                        CharacterRigidbody bodyB = aliveSlice.bodies[b];

                                        if (CharacterRigidbody.ShouldIgnoreCollision(bodyA, bodyB))
                                        {
                                            CharacterRigidbody.IgnoreCollision(bodyA, bodyB);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (showinessAmount > 0f && slice != null)
                    {
                        float indexAmount = ((float)visibleIndex / (max + 1));
                        Color unlockedColor = unlockedBackingColor;
                        if (!slice.properties.isUnlocked)
                        {
                            bool hasIAP = Utils.IsNotNullOrEmpty(slice.properties.characterProperties.premiumProductName);
                            unlockedColor = hasIAP ? lockedPremiumBackingColor : lockedBackingColor;
                            // The suggested colour appears only on the centred, settled, suggested
                            // slot during the off half of the flash cycle. That makes it alternate
                            // with the locked colour.
                            if (differenceFromCurrent == 0 && charactersAreSettled && suggestedPurchasableSelectionIndex == visibleIndex && !isFlashingPurchase)
                            {
                                unlockedColor = hasIAP ? suggestedPremiumPurchaseBackingColor : suggestedPurchaseBackingColor;
                            }
                        }
                        unlockedColor *= backingColorTints.GetClampedElementOrDefault(sliceTypeIndex);
                        unlockedColor.a = 1f;

                        if (slice.backingBarColorBlock == null)
                        {
                            slice.backingBarColorBlock = new MaterialPropertyBlock();
                            slice.currentBackingBarColor = unlockedColor;
                        }
                        slice.currentBackingBarColor = Color.Lerp(slice.currentBackingBarColor, unlockedColor, 1f);
                        slice.backingBarColorBlock.SetColor("_Color", slice.currentBackingBarColor);

                        // With listCap negative to the right, cxsMin is greater than cxsMax, so
                        // the highlight test checks highlightCenterX between these flipped bounds.
                        float cxsMin = (listCap + 0.5f) * distanceBetweenCharacters;
                        float cxsMax = (listCap - 0.5f) * distanceBetweenCharacters;

                        // The slot whose column holds highlightCenterX lends its colour block to
                        // the highlight lines drawn after this loop.
                        if (highlightCenterX <= cxsMin && highlightCenterX >= cxsMax)
                        {
                            fontBlock = slice.backingBarColorBlock;
                        }
                        Color rarityColor = rarityFontColors.GetClampedElementOrDefault(slice.properties.characterProperties.rarity);

                        float sumin = yPos - distanceBetweenBackingLayerBoxes * 0.5f;
                        float sumax = yPos + distanceBetweenBackingLayerBoxes * 0.5f;
                        // Boxes inset by half a line gap, except at inner edges between
                        // unsplittable rows, so those rows' boxes merge.
                        if (sliceTypeIndex == 0 || !isUnsplittable)
                        {
                            sumin += distanceBetweenLines * 0.5f;
                        }
                        if (sliceTypeIndex == NumSliceTypes - 1 || !isUnsplittable)
                        {
                            sumax -= distanceBetweenLines * 0.5f;
                        }

                        DrawBox(rarityColor, sliceTypeIndex, cxsMin + (distanceBetweenLines * 0.5f), cxsMax - (distanceBetweenLines * 0.5f), sumin, sumax, outDist, baseRot,
                            Quaternion.Euler(0f, 180f + fm * 180f, 0f), slice.backingBarColorBlock, characterOffset);
                    }
                }
            }
            if (showinessAmount > 0f && fontBlock != null)
            {
                float lineMin = (highlightCenterX) - width * 0.5f;
                float lineMax = (highlightCenterX) + width * 0.5f;

                Vector3 lineOrigin = Vector3.forward * (outDist - 0.05f);
                DrawBox(Color.white, sliceTypeIndex, lineMin, lineMax, yPos + distanceBetweenBackingLayerBoxes * 0.5f - distanceBetweenLines * 0.5f, yPos + distanceBetweenBackingLayerBoxes * 0.5f, outDist,
                    Quaternion.Euler(0f, 180f * fm, 0f), Quaternion.identity, fontBlock, lineOrigin);
                DrawBox(Color.white, sliceTypeIndex, lineMin, lineMax, yPos - distanceBetweenBackingLayerBoxes * 0.5f, yPos - distanceBetweenBackingLayerBoxes * 0.5f + distanceBetweenLines * 0.5f, outDist,
                    Quaternion.Euler(0f, 180f * fm, 0f), Quaternion.identity, fontBlock, lineOrigin);
            }
        }


        bool allHaveValidTapPress = true;
        for (int sliceTypeIndex = 0; sliceTypeIndex < NumSliceTypes; sliceTypeIndex++)
        {
            SliceScrollState state = scrollStates[sliceTypeIndex];
            if (!state.isValidTapPress)
            {
                allHaveValidTapPress = false;
            }
        }

        for (int sliceTypeIndex = 0; sliceTypeIndex < NumSliceTypes; sliceTypeIndex++)
        {
            SliceScrollState state = scrollStates[sliceTypeIndex];
            Vector3 arrowPos = Vector3.zero;
            arrowPos.y = arrowHeights[sliceTypeIndex] + dist;
            arrowPos.z = outDist + 2f;
            
            UpdateAndDrawArrow(arrowPos, state, true);
            UpdateAndDrawArrow(arrowPos, state, false);
        }

        // Set arrows press only when every row holds an untaken tap on that side.
        bool actuallyMoveSetLeft = allHaveValidTapPress && scrollStates[0].startTouchPos.x < -0.5f;
        bool actuallyMoveSetRight = allHaveValidTapPress && scrollStates[0].startTouchPos.x > 0.5f;

        // Set arrows hide at the ends only when all rows already land on the same character.
        // Otherwise a tap still gathers them.
        bool leftArrowAllowed = !willAllLandOnSlicesFromTheSameCharacter || scrollStates[0].selectedIndex > scrollStates[0].minScrollIndex;
        bool rightArrowAllowed = !willAllLandOnSlicesFromTheSameCharacter || (scrollStates[0].selectedIndex < scrollStates[0].maxScrollIndex);

        if (menuVisible)
        {
            UpdateAndDrawArrow(leftSetArrowPos.position, leftSetArrowState, actuallyMoveSetLeft, true, leftArrowAllowed, setArrowScale);
            UpdateAndDrawArrow(rightSetArrowPos.position, rightSetArrowState, actuallyMoveSetRight, false, rightArrowAllowed, setArrowScale);
        }
        if (menuVisible)
        {
            for (int sliceTypeIndex = 0; sliceTypeIndex < NumSliceTypes; sliceTypeIndex++)
            {
                SliceScrollState state = scrollStates[sliceTypeIndex];
                // The 0.001 margin stops the followed row flickering between rows with equal
                // speed.
                if (Utils.Abs(state.velocity) > Utils.Abs(scrollStates[lastSliceTypeWithAnyVelocity].velocity) + 0.001f)
                {
                    lastSliceTypeWithAnyVelocity = sliceTypeIndex;
                }
            }
            SliceScrollState shownState = scrollStates[lastSliceTypeWithAnyVelocity];
            if (shownState != null)
            {
                characterInfoContainer.gameObject.SetActive(true);
                int selectedIndex = suggestedPurchasableSelectionIndex;
                if (selectedIndex < 0)
                    selectedIndex = shownState.selectedIndex;
                CharacterProperties cp = shownState.selectableSlices.GetClampedElementOrDefault(selectedIndex).characterProperties;
                selectedCharacterFont.translationKey = cp.translatedNameKey;
                int comboIndex = lockedCombinationIndexOfSuggestedPurchase;
                shownPurchasableSliceTypesFont.gameObject.SetActive(comboIndex > 0);
                shownPurchasableSliceTypesFont.translationKey = cp.canBeUnlockedInLauncher ? sliceTypeComboStrings.GetElementOrDefault(comboIndex) : cantBeUnlockedTranslation;
                if (cp.translatedPurchaseDescriptionKey.StringIndex >= 0 && allAreAtSameSelection && comboIndex > 0)
                {
                    shownPurchasableDescriptionFont.translationKey = cp.translatedPurchaseDescriptionKey;
                    shownPurchasableDescriptionFont.gameObject.SetActive(true);
                }
                else
                {
                    shownPurchasableDescriptionFont.gameObject.SetActive(false);
                    shownPurchasableDescriptionFont.translationKey = TranslationReference.Empty;
                }

                float cappedList = shownState.cappedListPosition;
                // The info panel slides with the scroll. For example, a capped offset of 0.25
                // gives anchors -0.5 to 0.5, half a panel to the left.
                characterInfoContainer.anchorMin = new Vector2(-2f * cappedList, 0f);
                characterInfoContainer.anchorMax = new Vector2(-2f * cappedList + 1f, 1f);
            }
            else
            {
                characterInfoContainer.gameObject.SetActive(false);
            }
            if (genderChangeButton != null)
                genderChangeButton.icon = Inventory.Instance.BeFemale.Bool ? GlobalReferences.Instance.UIButtonPickMalesIcon : GlobalReferences.Instance.UIButtonPickFemalesIcon;
        }

        // Destroys every slice not stamped this frame and clears its cache slot. Iterating
        // backwards keeps RemoveAt from skipping entries.
        for (int i = aliveSlices.Count - 1; i >= 0; i--)
        {
            CharacterSlice slice = aliveSlices[i];
            if (slice.expectedToBeAliveOnFrame != frame)
            {
                slices[(int)slice.type, slice.characterIndex, slice.beFemale ? 1 : 0] = null;
                aliveSlices.RemoveAt(i);
                slice.Destroy();
            }
        }
        for (int i = 0; i < aliveSlices.Count; i++)
        {
            CharacterSlice slice = aliveSlices[i];
            slice.Update();
        }

        BiPed.UpdateActiveDeadInstance();

        bool showLock = true;
        if (menuVisible) {
            FontRenderer priceFont = buyButton.fontRenderers.GetElementOrDefault(0);
            buyButton.invertColours = false;
            CharacterSliceProperties purchaseable = scrollStates[lastSliceTypeWithAnyVelocity].selectableSlices.GetElementOrDefault(suggestedPurchasableSelectionIndex);
            if (purchaseable != null && lockedCombinationIndexOfSuggestedPurchase > 0)
            {
                bool iap = Utils.IsNotNullOrEmpty(purchaseable.characterProperties.premiumProductName);
                buyButton.interactable = Inventory.Instance.canInteractWithPurchaseUI;
                buyButton.mainColor = iap ? premiumButtonColor : buyButtonColor;
                buyButton.icon = null;
                // The flash timer only runs while settled and buyable. In every other state
                // showLock resets it, so flashing restarts at phase 0.
                if (charactersAreSettled && buyButton.interactable)
                {
                    showLock = false;
                    purchasableFlashingTimer += Game.unscaledDeltaTime;
                    if ((purchasableFlashingTimer % 1f) <= 0.5f)
                    {
                        buyButton.invertColours = true;
                    }
                }

                string text = null;
                // A premium product with rows not aligned shows "!" instead of a price. An empty
                // price falls back to the shop icon.
                if (iap && !allAreAtSameSelection)
                {
                    text = "!";
                }
                else
                {
                    text = purchaseable.characterProperties.GetLocalizedPriceForLockedCombination(lockedCombinationIndexOfSuggestedPurchase);
                }
                if (priceFont != null && Utils.IsNotNullOrEmpty(text))
                {
                    priceFont.enabled = true;
                    priceFont.SetActualText(text);
                }
                else
                {
                    if (priceFont != null)
                        priceFont.enabled = false;
                    buyButton.icon = GlobalReferences.Instance.UIButtonShopIcon;
                }
            }
            else
            {
                // Nothing to buy, so the button becomes Play, and AcceptCharacter then confirms
                // the selection.
                buyButton.mainColor = playButtonColor;
                buyButton.icon = GlobalReferences.Instance.UIButtonPlayIcon;
                buyButton.interactable = true;
                if (priceFont != null)
                    priceFont.enabled = false;
            }
        }
        if (showLock)
        {
            purchasableFlashingTimer = 0f;
        }


        bool newAllowingDisplay = true;
        for (int sliceTypeIndex = 1; sliceTypeIndex < NumSliceTypes; sliceTypeIndex++)
        {
            CharacterSlice slice = GetSelectedSlice((CharacterSlice.Type)sliceTypeIndex);
            if (slice == null || slice.connectFromBody == null || !slice.connectFromBody.jointIsConnected)
            {
                newAllowingDisplay = false;
            }
        }

        // Joint state changed this frame. The first connection after the menu is fully shown only
        // arms the sound, and later changes click, throttling ticks through
        // lastPlayedClickOutAtTime.
        if (newAllowingDisplay != allowingDisplay)
        {
            if (hasDoneInitialClickIn && isSelectingCharactes)
            {
                lastPlayedClickOutAtTime = Game.unscaledTime;
                Utils.PlayUI(newAllowingDisplay ? clickInSound : clickOutSound, 0.7f);
            }
            if (!hasDoneInitialClickIn && newAllowingDisplay)
            {
                hasDoneInitialClickIn = true;
            }
        }

        inputWasOn = inputHeld;
    }


    void UpdateAndDrawArrow(Vector3 arrowPos, SliceScrollState state, bool left)
    {
        bool allHaveValidTapPress = true;
        for (int sliceTypeIndex = 0; sliceTypeIndex < NumSliceTypes; sliceTypeIndex++)
        {
            SliceScrollState otherState = scrollStates[sliceTypeIndex];
            if (!otherState.isValidTapPress)
            {
                allHaveValidTapPress = false;
            }
        }
        
        // Arrows sit relativeArrowX spacings either side of centre. A row arrow presses when that
        // row alone holds a tap beyond half a spacing on its side, not when all rows do.
        float sign = -Utils.Sign(left);
        ArrowState arrowState = left ? state.leftArrowState : state.rightArrowState;
        bool arrowAllowed = left ? state.selectedIndex > 0 : state.selectedIndex < state.maxScrollIndex;
        bool arrowIsPressed = !allHaveValidTapPress && (state.isValidTapPress && state.startTouchPos.x * sign > 0.5f);
        arrowPos.x = distanceBetweenCharacters * sign * relativeArrowX;
        UpdateAndDrawArrow(arrowPos, arrowState, arrowIsPressed, left, arrowAllowed, sliceArrowScale);
    }

    void UpdateAndDrawArrow(Vector3 arrowPos, ArrowState arrowState, bool isPressed, bool left, bool showArrow, float scale)
    {
        // Arrows appear only in slice mode with the menu more than half in. Otherwise their fade
        // resets to 0 so they grow back on return.
        if (isMostlySlicesSelect && Game.Instance.characterSelectMenuAmount > 0.5f)
        {
            arrowState.inAmount = Mathf.MoveTowards(arrowState.inAmount, showArrow ? 1f : 0f, Time.deltaTime * 4f);
            if (isPressed)
                arrowState.pressedAtTime = Time.time;
            // Each press holds the pressed state for 0.1 s, and pressedAmount eases toward it at
            // 10 per second. The glyph shrinks by 0.8 to the power of pressedAmount.
            float pressedTimerAmount = (Time.time - arrowState.pressedAtTime) < 0.1f ? 1f : 0f;
            arrowState.pressedAmount = Mathf.MoveTowards(arrowState.pressedAmount, pressedTimerAmount, Time.deltaTime * 10f);
            Vector3 arrowScale = new Vector3(0.05f, 0.05f, 0.1f);
            if (arrowState.inAmount > 0f)
            {
                Mesh mesh = PCFFont.Instance.ReferenceMesh(left ? 60 : 62);
                if (arrowFontColors == null)
                {
                    arrowFontColors = new MaterialPropertyBlock();
                }
                arrowFontColors.SetColor("_OutlineColor", arrowOutlineColor);
                arrowFontColors.SetColor("_Color", arrowColor);

                if (mesh != null)
                {
                    float sign = -Utils.Sign(left);
                    // Centres the glyph mesh on its bounds before scaling and turning it 180
                    // degrees, so it scales about its middle.
                    Matrix4x4 toOrigin = Matrix4x4.TRS(-mesh.bounds.center, Quaternion.identity, Vector3.one);
                    Vector3 meshScale = Vector3.Scale(arrowScale, Game.Instance.mainButtons.GetScaleForInAmount(arrowState.inAmount));
                    meshScale *= Mathf.Pow(0.8f, arrowState.pressedAmount) * scale;
                    Graphics.DrawMesh(mesh, Matrix4x4.TRS(arrowPos, Quaternion.Euler(0f, 180f, 0f), meshScale) * toOrigin, PCFFont.Instance.sharedMaterial, (int)Layers.UI, null, 0, arrowFontColors);
                }
            }
        }
        else
        {
            arrowState.inAmount = 0f;
        }
    }


    public Color[] backingBarColours = new Color[NumSliceTypes];

    /// <summary>
    /// Character indices in display order, kept the same length as the number of visible
    /// characters.
    /// </summary>
    int[] characterOrder = { };
    CharacterIndexOrderComp characterComparer = new CharacterIndexOrderComp();
    public class CharacterIndexOrderComp : IComparer<int>
    {
        public int Compare(int indexA, int indexB)
        {
            CharacterProperties propsA = CharacterProperties.GetCharacterProperties(indexA);
            CharacterProperties propsB = CharacterProperties.GetCharacterProperties(indexB);
            if (propsA != null && propsB != null)
            {
                // Higher unlockedCombinationIndex sorts first, then lower rarity. The character
                // index breaks ties, which also covers missing properties, so the order is stable.
                int comboDif = propsB.unlockedCombinationIndex - propsA.unlockedCombinationIndex;
                if (comboDif != 0)
                    return comboDif;
                //Rarity sort
                int rarityDif = propsA.rarity - propsB.rarity;
                if (rarityDif != 0)
                    return rarityDif;

            }
            return indexA - indexB;
        }
    }

    public bool ShouldShowLockedInfoForType(CharacterSlice.Type type)
    {
        return false;
    }

    private void Destroy()
    {
        // Destroys every alive slice, clears the cache and the dead instance.
        for (int i = aliveSlices.Count - 1; i >= 0; i--)
        {
            CharacterSlice slice = aliveSlices[i];
            slice.Destroy();
            slices[(int)slice.type, slice.characterIndex, slice.beFemale ? 1 : 0] = null;
            aliveSlices.RemoveAt(i);
        }
        BiPed.DestroyActiveDeadInstance();
    }
}
