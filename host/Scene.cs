/*
 * Builds in code the objects of the game's scene and wires their fields to each other. Small
 * helpers create named GameObjects, optionally with one component, a label or a click listener.
 * Build first registers the placeholder resources. It then fills two inactive holders: Prefabs,
 * for templates that are never switched on, and Scene, for the live objects. Finally it activates
 * Scene, so every component under it starts only after all the references made here are in place.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds the objects that the game's scene would hold, with the references between them, under an
/// inactive root that is switched on at the end, so every Awake sees its references set.
/// </summary>
public static class Scene
{
    /// <summary>
    /// worldPositionStays is false, so the new object keeps an identity local transform under its
    /// parent. A null parent makes it a root object.
    /// </summary>
    public static GameObject Obj(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Each call makes a new GameObject, so one object carries one component unless more are added
    /// to its gameObject afterwards.
    /// </summary>
    public static T Add<T>(string name, Transform parent) where T : Component
    {
        return Obj(name, parent).AddComponent<T>();
    }

    /// <summary>
    /// A null key leaves translationKey at whatever the component holds by default. Callers pass
    /// null for labels the game fills in itself.
    /// </summary>
    public static FontRenderer Text(string name, Transform parent, TranslationReference key)
    {
        var text = Add<FontRenderer>(name, parent);
        if (key != null)
        {
            text.translationKey = key;
        }
        return text;
    }

    /// <summary>
    /// Adds the RectTransform before the MeshButton. The button's only font renderer is its label
    /// child, so fontRenderers[0] is always that label, as the RevivePay code relies on. A null
    /// onClick adds no listener.
    /// </summary>
    public static MeshButton Button(string name, Transform parent, TranslationReference label, UnityAction onClick)
    {
        var go = Obj(name, parent);
        go.AddComponent<RectTransform>();
        var button = go.AddComponent<MeshButton>();
        button.fontRenderers = new[] { Text("Label", go.transform, label) };
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }

    /// <summary>
    /// Adds a NamedUIElement beside the component on the same GameObject.
    /// </summary>
    static T Named<T>(string name, Transform parent) where T : Component
    {
        var component = Add<T>(name, parent);
        component.gameObject.AddComponent<NamedUIElement>();
        return component;
    }

    /// <summary>
    /// A tag condition that matches the assets carrying that tag (ids in src/Resources/TaggedAssets.json).
    /// </summary>
    public static TagConditionsSerialized Tag(int tag)
    {
        // A single node with amount 1; Build passes tag 1 for the difficulty and Placeholders
        // passes tag 3 for the checkpoint loader.
        var condition = new TagConditionsSerialized();
        condition.serializedNodes = new System.Collections.Generic.List<TagConditionsSerialized.SerializedNode>
        {
            new TagConditionsSerialized.SerializedNode { tag = tag, amount = 1f },
        };
        return condition;
    }

    /// <summary>
    /// Two keys, value from at time 0 and value to at time 1. For example, Line(30, 390) spans a
    /// full 360-degree turn.
    /// </summary>
    static AnimationCurve Line(float from, float to)
    {
        return new AnimationCurve(new Keyframe(0f, from), new Keyframe(1f, to));
    }

    /// <summary>
    /// Events are attached to the clip; Build uses them for the launcher's HitPlayer and the
    /// truck's TriggerEvent calls.
    /// </summary>
    static AnimationClip Clip(float length, params AnimationEvent[] events)
    {
        return new AnimationClip { length = length, events = events };
    }

    static AnimationEvent Event(float time, string function, string parameter = "")
    {
        return new AnimationEvent { time = time, functionName = function, stringParameter = parameter };
    }

    /// <summary>
    /// Adds one clip and then calls OnAfterDeserialize, so the step that runs after loading sees
    /// the list already filled.
    /// </summary>
    static RandomSoundCollection Sounds()
    {
        var sounds = ScriptableObject.CreateInstance<RandomSoundCollection>();
        sounds.clips.Add(new AudioClip());
        sounds.OnAfterDeserialize();
        return sounds;
    }

    /// <summary>
    /// Ground is half the sky. The multiply scales alpha too, so a sky of (0.6, 0.8, 1, 1) gives a
    /// ground of (0.3, 0.4, 0.5, 0.5). Equator and top gradient repeat the sky.
    /// </summary>
    static LightingStateFile Lighting(Color light, float strength, Color sky)
    {
        var file = ScriptableObject.CreateInstance<LightingStateFile>();
        file.settings = new LightingState
        {
            lightColour = light,
            lightStrength = strength,
            skyColor = sky,
            equatorColor = sky,
            groundColor = sky * 0.5f,
            backgroundTopGradient = sky,
            backgroundBottomGradient = Color.white,
            ambience = 1f,
            globalColoring = Color.white,
            shadowStrength = 1f,
            direction = new Vector3(1f, -1f, 0.5f),
        };
        return file;
    }

    /// <summary>
    /// Registers the placeholders, builds the scene and switches it on; returns the Game.
    /// </summary>
    public static Game Build()
    {
        // Runs before anything is switched on, so that paths loaded while the scene starts up are
        // already registered.
        Placeholders.Register();
        // This holder is never activated and sits outside Scene, so templates parented here stay
        // inactive.
        var prefabs = new GameObject("Prefabs").transform;
        prefabs.gameObject.SetActive(false);
        var root = new GameObject("Scene");
        // The root stays inactive until the last step, so no component under it starts while its
        // fields are still being set.
        root.SetActive(false);
        var r = root.transform;

        var game = Add<Game>("Game", r);
        game.defaultFieldOfView = 50f;
        game.cameraDrag = 0.9f;
        game.cameraAcceleration = 1f;
        // One gameplay camera position; the Street environment's possibleCameras lists only 0.
        game.gameplayCameraPositions = new[] { new Vector3(4f, 2.5f, -3f) };
        game.preGameCameraPosition = new Vector3(8f, 3f, -4f);
        game.preGameCameraLookat = new Vector3(0f, 1f, 1f);
        game.startupCameraPosition = new Vector3(3f, 1.5f, 0f);
        game.settingsCameraPositionOffset = new Vector3(-8f, 3f, -4f);
        game.settingsCameraRotationOffset = Quaternion.identity;
        game.creditsCameraPositionOffset = new Vector3(-6f, 2f, -2f);
        game.pauseMenuHeadCameraPositionOffset = new Vector3(2f, 0f, 2f);
        game.deathCamera.zoomOutAtTime = 2f;
        game.deathCamera.shakeDoneAtTime = 0.5f;
        game.deathCamera.fieldOfView = 30f;
        game.incrementalSpeeds = new[] { 1f, 1.15f, 1.3f };
        game.speedupSounds = new[] { new AudioClip(), new AudioClip() };
        game.comboColorCycle = new[] { Color.yellow, new Color(1f, 0.5f, 0f), Color.red };
        game.backFootPickupCurve = Line(0f, 1f);
        // The stride: a 20-frame hold carries the lifted foot about a metre; held on, the legs
        // spread until the stretch kills.
        game.movementProperties.footSpeed = 4f;
        game.movementProperties.forwardAcceleration = 12f;
        game.movementProperties.downSpeed = 20f;
        game.movementProperties.dieFromSteppingTooFar = true;
        game.timeSlowdownCurve = Line(0.2f, 1f);
        game.coinsGetSound = Sounds();
        game.coinsReachedDestinationSound = Sounds();
        game.deathStingers = Sounds();

        // The main camera: Camera, FieldOfViewSetter and the camera mover, with the listener, the
        // recorder and the secondary, UI and sharing overlay cameras as children.
        var cameraGo = Obj("MainCamera", r);
        // Camera.main looks cameras up by this tag.
        cameraGo.tag = "MainCamera";
        cameraGo.AddComponent<Camera>();
        // Matches defaultFieldOfView above, 50 degrees.
        cameraGo.AddComponent<FieldOfViewSetter>().desiredXFieldOfView = 50f;
        game.cameraMover = cameraGo.AddComponent<LagToTransform>();
        var mainCamera = cameraGo.AddComponent<MainCamera>();
        Add<AudioListener>("Listener", cameraGo.transform);
        var recorder = Add<Moments.Recorder>("Recorder", cameraGo.transform);
        // RecordGameplay shares the Recorder's object; MainButtons receives it below.
        var gameplayRecorder = recorder.gameObject.AddComponent<RecordGameplay>();
        mainCamera.sharingOverlayOrthoCamera = Add<Camera>("SharingOverlayCamera", cameraGo.transform);
        mainCamera.sharingOverlayOrthoCamera.orthographic = true;
        var secondary = Add<Camera>("SecondaryCamera", cameraGo.transform);
        var effects = secondary.gameObject.AddComponent<SecondaryCamera>();
        // Shaders are looked up by name, and a name that is not found gives null.
        effects.vignetteShader = Shader.Find("Hidden/Vignetting");
        effects.separableBlurShader = Shader.Find("Hidden/SeparableBlur");
        effects.chromAberrationShader = Shader.Find("Hidden/ChromaticAberration");
        var uiCamera = Add<Camera>("UICamera", cameraGo.transform).gameObject.AddComponent<UICamera>();

        var lighting = Add<LightingSettings>("Lighting", r);
        // The UI camera gets its lighting reference as soon as LightingSettings exists, which
        // happens after the camera is made.
        uiCamera.lighting = lighting;
        lighting.directionalLight = Add<Light>("Sun", lighting.transform);
        lighting.secondaryLight = Add<Light>("FillLight", lighting.transform);
        var day = Lighting(Color.white, 1f, new Color(0.6f, 0.8f, 1f));
        var night = Lighting(new Color(0.5f, 0.5f, 0.8f), 0.3f, new Color(0.1f, 0.1f, 0.3f));
        // The day state is shared by the HUD, the shop and both weathers, so changing it changes
        // all of them.
        lighting.postRenderedHudLighting = day;
        lighting.startupSettings = Lighting(Color.white, 1.2f, new Color(1f, 0.9f, 0.7f));
        lighting.shopCharacterSelectSettings = day;
        lighting.launcherModeLighting = night;
        // A clear weather, which play starts with, and an overcast one that weather slots past
        // the first six (600 m, or 9 minutes of play) may pick.
        var overcast = Lighting(new Color(0.7f, 0.7f, 0.75f), 0.6f, new Color(0.5f, 0.5f, 0.55f));
        lighting.weathers = new[]
        {
            new LightingSettings.Weather { midday = day, afternoon = day, night = night },
            new LightingSettings.Weather { midday = overcast, afternoon = overcast, night = night },
        };
        // Time of day runs from 0 to 4 over the curve, the sun turns 360 degrees, and shadow
        // strength stays at 1.
        lighting.timeOfDayCycle = Line(0f, 4f);
        lighting.sunDirectionCycle = Line(30f, 390f);
        lighting.shadowStrengthCycle = Line(1f, 1f);

        game.mainEventSystem = Add<EventSystem>("EventSystem", r);
        game.ground = Add<Ground>("Ground", r);
        game.levelChunks = Add<PersistentLevelChunkPlacer>("LevelChunks", r);
        // A single difficulty, 10 long, asking for tag 1.
        game.levelChunks.difficulties.Add(new PersistentLevelChunkPlacer.Difficulty { length = 10, tags = Tag(1) });
        game.levelChunks.environmentTypes = new[]
        {
            new PersistentLevelChunkPlacer.EnvironmentType
            {
                // The name is the same as the chunk Placeholders registers under Chunks/Street.
                name = "Street",
                possibleCameras = new[] { 0 },
                tagConditionsForStartOfChunk = new TagConditionsSerialized(),
                tagConditionsForEndOfChunk = new TagConditionsSerialized(),
                tagConditionsForMiddleChunks = new TagConditionsSerialized(),
                restrictTags = new TagWithIdentifier[0],
            },
        };

        // The main menu and the named UI elements that MainButtons binds by name.
        var buttons = game.mainButtons = Add<MainButtons>("MainButtons", r);
        buttons.scaleCurveX = Line(0f, 1f);
        buttons.scaleCurveY = Line(0f, 1f);
        buttons.positionOffsetCurve = Line(0f, 1f);
        buttons.uploadCanvasArcAmountCurve = Line(0f, 1f);
        buttons.gameplayRecorder = gameplayRecorder;
        // Local offset from MainButtons; the score's menu positions are created under this canvas.
        var menu = buttons.mainMenuCanvas = Obj("MainMenuCanvas", buttons.transform).transform;
        menu.localPosition = new Vector3(5f, 2f, 2f);
        buttons.specialButtons = Add<RectTransform>("SpecialButtons", menu);
        // Listeners are MainButtons methods converted to UnityAction, so each must take no
        // arguments.
        buttons.watchAdButton = Button("WatchAd", buttons.specialButtons, Strings.EarnCoins, buttons.WatchAd);
        buttons.freeGiftButton = Button("FreeGift", buttons.specialButtons, Strings.SpecialDelivery, buttons.OpenFreeGift);
        buttons.timeTillFreeGiftText = Text("FreeGiftTime", buttons.freeGiftButton.transform, null);
        buttons.winAPrizeButton = Button("WinAPrize", buttons.specialButtons, Strings.WinAPrize, buttons.WinAPrizeButtonPressed);
        buttons.coinsToGoText = Text("CoinsToGo", buttons.winAPrizeButton.transform, Strings.CoinsToGo);
        buttons.bottomButtons = Add<RectTransform>("BottomButtons", menu);
        // Play calls the same handler as the revive menu's Continue button.
        Button("Play", buttons.bottomButtons, null, buttons.ContinueButtonPressed);
        // These lambdas capture game and set its mode properties when clicked.
        Button("CharacterSelect", buttons.bottomButtons, null, () => game.IsInCharacterSelect = true);
        Button("Settings", buttons.bottomButtons, Strings.Settings, () => game.IsInSettings = true);
        buttons.leaderboardButton = Button("Leaderboard", buttons.bottomButtons, null, buttons.LeaderboardsPressed);
        buttons.uploadButton = Button("Achievements", buttons.bottomButtons, null, buttons.UploadButtonPressed);
        var menuScorePosition = Obj("MenuScorePosition", menu).transform;
        var menuCoinPosition = Obj("MenuCoinPosition", menu).transform;
        Text("Hint", Named<Transform>("TutorialAnimation", buttons.transform), Strings.TutorialText);
        var reminder = Named<Transform>("SetReminderMenu", buttons.transform);
        buttons.timeTillFreeGiftReminderText = Text("ReminderTime", reminder, null);
        Button("ReminderYes", reminder, Strings.Ok, buttons.YesToSetReminder);
        Button("ReminderNo", reminder, Strings.Cancel, buttons.NoToSetReminder);
        var revive = Named<Transform>("ReviveMenu", buttons.transform);
        buttons.reviveMenuCounter = Add<NumericCounter>("ReviveCounter", revive);
        buttons.reviveMenuRadialCounter = Add<Image>("ReviveTimer", revive);
        var revivePay = Button("RevivePay", revive, null, buttons.PayForRevive);
        // The cost text is the RevivePay button's own label.
        buttons.reviveCost = revivePay.fontRenderers[0];
        buttons.reviveFromCoinsObjects = new[] { revivePay.gameObject };
        buttons.reviveFromVideoObjects = new[] { Button("ReviveVideo", revive, null, buttons.WatchAdForRevive).gameObject };
        Button("ReviveSkip", revive, Strings.Cancel, buttons.SkipReviveMenuPressed);
        Button("Continue", revive, null, buttons.ContinueButtonPressed);
        Text("NewBestText", Named<Transform>("NewBest", buttons.transform), Strings.NewBest);
        var adCoins = Named<Transform>("CoinsEarnedFromAd", buttons.transform);
        buttons.coinsEarnedFromAdText = Text("AdCoinsText", adCoins, Strings.CoinsEarnedFromAd);
        buttons.coinsEarnedFromAdNumberText = Text("AdCoinsNumber", adCoins, Strings.NumberOfCoinsEarned);
        // Pause and Unpause get NamedUIElement on the button object itself rather than through
        // Named.
        Button("Pause", buttons.transform, null, () => game.IsPaused = true).gameObject.AddComponent<NamedUIElement>();
        Button("Unpause", buttons.transform, null, () => game.IsPaused = false).gameObject.AddComponent<NamedUIElement>();

        // The score: a PositionInFrontOfCamera parent, the score counter first among its children.
        var scoreParent = Add<PositionInFrontOfCamera>("ScorePosition", r);
        var score = game.score = Named<Score>("Score", scoreParent.transform);
        // Added before CoinCounter so it stays the score's first child; inserting a child above it
        // would change which counter comes first.
        Add<NumericCounter>("Counter", score.transform).type = NumericCounter.CounterType.Score;
        score.coinCounter = Add<NumericCounter>("CoinCounter", score.transform);
        score.coinCounter.type = NumericCounter.CounterType.Coins;
        score.coinCounterTransform = score.coinCounter.transform;
        score.bestScoreText = Text("BestScore", score.transform, Strings.BestScore);
        score.menuTransform = menu;
        score.menuFinalPosition = menuScorePosition;
        score.coinFinalPosition = menuCoinPosition;
        score.scaleWhenInGame = 1f;
        score.scaleWhenInMenu = 1.5f;
        // Screen positions for in-game and menu, with the menu one lower and drawn 1.5 times
        // larger.
        score.screenPosWhenInGame = new Vector3(0f, 0.8f, 4f);
        score.screenPosWhenInMenu = new Vector3(0f, 0.5f, 4f);
        score.comboSounds = new[] { new AudioClip(), new AudioClip() };
        // The combo text template lives under the inactive Prefabs holder.
        score.comboTextPrefab = Text("ComboText", prefabs, Strings.ComboPointsFormat);

        // The startup screen: the build version and the start button, which leaves the startup
        // camera; the logo follows the logo mover and the boot animation plays "IconOut".
        var startup = Obj("Startup", r);
        game.buildVersion = Text("BuildVersion", startup.transform, null);
        // The lambda captures startup and hides the whole startup object, this button included.
        Button("Start", startup.transform, Strings.Start, () =>
        {
            game.IsInStartupCamera = false;
            startup.SetActive(false);
        });
        game.logoMover = Add<LagToTransform>("Logo", r);
        game.bootupAnimation = Add<Animation>("Bootup", r);
        // The boot clip is registered under the name IconOut.
        game.bootupAnimation.AddClip(Clip(1f), "IconOut");

        // The character turntable and its menu.
        var table = game.characterTurnTable = Add<CharacterTurnTable>("TurnTable", r);
        // Sets a private field by reflection to 1.5. If the field is renamed, GetField returns
        // null and this line throws.
        typeof(CharacterTurnTable).GetField("m_distanceBetweenCharacters", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(table, 1.5f);
        // The rows run along x and are seen from +z (the turntable puts its backing boxes and the
        // locked offset on z and x); the sets view turns the camera a quarter round onto z.
        table.slicesAxis = Vector3.right;
        table.setsAxis = Vector3.forward;
        table.slicesCameraAxis = Vector3.right;
        table.setsCameraAxis = Vector3.forward;
        table.cameraLookat = Vector3.up;
        table.arrowHeights = new[] { 0.5f, 1.3f, 1.8f };
        // The TranslationReference is built with the key CantBeUnlockedInLauncher.
        table.cantBeUnlockedTranslation = new TranslationReference("CantBeUnlockedInLauncher", false);
        table.cubeMesh = new Mesh();
        table.changeGenderSound = new AudioClip();
        table.clickInSound = new AudioClip();
        table.clickOutSound = new AudioClip();
        table.tickSound = new AudioClip();
        table.buttonsCanvas = Obj("CharacterButtons", table.transform).transform;
        table.buyButton = Button("Accept", table.buttonsCanvas, null, table.AcceptCharacter);
        table.genderChangeButton = Button("Gender", table.buttonsCanvas, null, table.ChangeGender);
        Button("Back", table.buttonsCanvas, null, table.BackoutFromMenu);
        table.characterInfoContainer = Add<RectTransform>("CharacterInfo", table.buttonsCanvas);
        table.selectedCharacterFont = Text("CharacterName", table.characterInfoContainer, null);
        table.shownPurchasableSliceTypesFont = Text("SliceTypes", table.characterInfoContainer, null);
        table.shownPurchasableDescriptionFont = Text("Description", table.characterInfoContainer, null);
        table.leftSetArrowPos = Add<RectTransform>("LeftSetArrow", table.buttonsCanvas);
        table.rightSetArrowPos = Add<RectTransform>("RightSetArrow", table.buttonsCanvas);

        // The launcher machine: camera points, the launcher whose clip hits the player, the prizes.
        var launcher = game.launcherMachine = Add<CharacterLauncherMachine>("Launcher", r);
        // Camera points are local to the launcher, so moving the launcher moves all four of them.
        launcher.defaultCameraPosition = Obj("DefaultCameraPosition", launcher.transform).transform;
        launcher.defaultCameraPosition.localPosition = new Vector3(8f, 4f, -2f);
        launcher.defaultCameraLookat = Obj("DefaultCameraLookat", launcher.transform).transform;
        launcher.defaultCameraLookat.localPosition = new Vector3(0f, 1f, 4f);
        launcher.finalCameraPosition = Obj("FinalCameraPosition", launcher.transform).transform;
        launcher.finalCameraPosition.localPosition = new Vector3(3f, 1.5f, 0f);
        launcher.finalCameraLookat = Obj("FinalCameraLookat", launcher.transform).transform;
        launcher.finalCameraLookat.localPosition = new Vector3(0f, 1f, 0f);
        var launcherObjects = Add<LauncherObjects>("LauncherObjects", launcher.transform);
        var launcherAnimator = launcherObjects.gameObject.AddComponent<Animator>();
        launcherAnimator.AddStateClip("Idle", Clip(1f));
        // The Launcher state lasts 2 seconds, and HitPlayer fires 1 second in.
        launcherAnimator.AddStateClip("Launcher", Clip(2f, Event(1f, "HitPlayer")));
        // Empty objects named for the three prizes, under LauncherObjects.
        foreach (var prize in new[] { "LauncherLegs", "LauncherBody", "LauncherHead" })
        {
            Obj(prize, launcherObjects.transform);
        }
        launcher.resultText = Text("Result", launcher.transform, null);
        launcher.amountUnlockedText = Text("AmountUnlocked", launcher.transform, null);
        game.coinMesh_PostLaunch = Obj("CoinMeshPostLaunch", launcher.transform).transform;

        game.music = Add<PlayMusicWithSteps>("Music", r);
        // Both music parts last 8 seconds.
        game.music.intro.clip = new AudioClip { length = 8f };
        game.music.solo.clip = new AudioClip { length = 8f };

        // The settings menu; its first child is where the settings camera looks.
        var settings = game.settingsStuff = Obj("Settings", r).transform;
        // Created before the menus so it keeps child index 0 of settings.
        Obj("LookTarget", settings).transform.localPosition = new Vector3(0f, 1.5f, 0f);
        var settingsMenu = game.settingsMenuCanvas = Obj("SettingsMenu", settings);
        Button("Language", settingsMenu.transform, Strings.Language, () => game.IsSelectingLanguage = true);
        Button("Credits", settingsMenu.transform, Strings.Credits, () => game.IsViewingCredits = true);
        // The restore-purchases reference is held by a button named Shadows, and no listener is
        // added here.
        game.restorePurchasesButton = Button("Shadows", settingsMenu.transform, Strings.RestorePurchases, null);
        Button("Privacy", settingsMenu.transform, Strings.PrivacyPolicy, buttons.PrivacyPolicyPressed);
        // Music and Sound get no click listener; each names an inventory item through
        // toggleInventoryItem instead.
        Button("Music", settingsMenu.transform, null, null).toggleInventoryItem = "MusicVolume";
        Button("Sound", settingsMenu.transform, null, null).toggleInventoryItem = "SFXVolume";
        Button("Back", settingsMenu.transform, null, game.ExitSettings);
        // The same text later becomes DevGiftManager's userIDText.
        var userId = Text("UserID", settingsMenu.transform, null);
        var languages = game.settingsLanguageCanvas = Obj("LanguageMenu", settings);
        foreach (var language in new[] { "English", "German" })
        {
            // Each language button is named after its language and carries a LanguageChangeButton.
            Button(language, languages.transform, null, null).gameObject.AddComponent<LanguageChangeButton>();
        }
        Button("Back", languages.transform, null, game.ExitSettings);
        // The third button named Back, under settings itself. Commands.Click picks whichever Back
        // it finds first that is active.
        game.settingsCreditsBack = Button("Back", settings, null, game.ExitSettings).gameObject;
        game.settingsCreditsNames = Text("CreditsNames", settings, Strings.Credits).gameObject;
        game.settingsCreditsStuff = Obj("CreditsStuff", settings);

        // The delivery truck: its crate opens and pays out through AnimationEvents.
        var truck = buttons.deliveryTruck = Add<DeliveryTruck>("DeliveryTruck", r);
        truck.explosionPos = Obj("ExplosionPosition", truck.transform).transform;
        truck.coinSpawnPos = Obj("CoinSpawnPosition", truck.transform).transform;
        truck.noPlayerBounds = Obj("NoPlayerBounds", truck.transform).transform;
        truck.coinsEarnedText = Text("CoinsEarned", truck.transform, Strings.YouGotNCoins);
        truck.crateCollisionSounds = Sounds();
        foreach (var crate in new[] { "CrateTop", "CrateSide" })
        {
            Add<Rigidbody>(crate, truck.transform);
        }
        var truckEvents = truck.gameObject.AddComponent<AnimationEvents>();
        // Event names match the stringParameter of the clip's TriggerEvent calls below. The
        // listeners are attached by index, so reordering this array means changing both
        // AddListener lines.
        truckEvents.events = new[]
        {
            new AnimationEvents.Event { name = "ExplodeCrate", trigger = new Button.ButtonClickedEvent() },
            new AnimationEvents.Event { name = "AwardCoins", trigger = new Button.ButtonClickedEvent() },
        };
        truckEvents.events[0].trigger.AddListener(truck.ExplodeCrate);
        truckEvents.events[1].trigger.AddListener(truck.AwardCoins);
        // A 3-second delivery clip: the crate explodes at 1.5 seconds and coins are awarded at 2
        // seconds.
        truck.gameObject.AddComponent<Animator>().AddStateClip("Delivery", Clip(3f, Event(1.5f, "TriggerEvent", "ExplodeCrate"), Event(2f, "TriggerEvent", "AwardCoins")));
        truck.gameObject.SetActive(false); // off until a gift is opened: its OnEnable removes every car

        game.carsRoot = Obj("Cars", r).transform;
        // A side-street car heading for the first crossing (z = 8); src has no car spawner.
        var car = Obj("Car", game.carsRoot);
        // Turned 180 degrees about y, so it faces -z; from z = 19 the crossing at z = 8 is 11 m
        // ahead.
        car.transform.position = new Vector3(-25.5f, 0f, 19f);
        car.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        // The Rigidbody is added before CarController, with a mass of 1000.
        car.AddComponent<Rigidbody>().mass = 1000f;
        car.AddComponent<UnityStandardAssets.Vehicles.Car.CarController>();
        car.AddComponent<Car>();
        game.preGamePlatform = Obj("PreGamePlatform", r);
        game.youDied = Obj("YouDied", r);
        game.skySphere = Obj("SkySphere", r).transform;
        game.coinMesh_MainMenu = Obj("CoinMeshMainMenu", menu).transform;
        game.speedUpTextAnimator = Add<Animator>("SpeedUpText", r);
        Text("Faster", game.speedUpTextAnimator.transform, Strings.Faster);
        // The speed-up text starts inactive, with its Faster label already made.
        game.speedUpTextAnimator.gameObject.SetActive(false);
        Add<DevGiftManager>("DevGifts", r).userIDText = userId;
        // The nearby-score text is placed directly under the scene root.
        Add<RealtimeScoreSharing>("ScoreSharing", r).output = Text("NearbyScore", r, null);
        game.otherPlayers = Add<OtherPlayers>("OtherPlayers", r);

        // The pooled templates are built under Prefabs. ScorePopup gets PoolableAsset and
        // FontRenderer on its own object.
        game.sparklePoolable = Add<PoolableAsset>("Sparkle", prefabs);
        game.scorePopupPrefab = Add<ScorePopup>("ScorePopup", prefabs);
        game.scorePopupPrefab.gameObject.AddComponent<PoolableAsset>();
        game.scorePopupPrefab.gameObject.AddComponent<FontRenderer>();
        buttons.confettiPrefab = Obj("Confetti", prefabs);

        // Activating the root starts every component under it at once. Prefabs stays off.
        root.SetActive(true);
        return game;
    }
}
