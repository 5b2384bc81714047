using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SRF;
using UnityEngine.Analytics;




#if UNITY_IOS
using UnityEngine.iOS;
#endif



	public class Game : MonoBehaviour
	{
		#region inspector
		public const int CurrentBuildVersion = 2;
		public const int ResetBeforeVersion = 2;

		public static bool isTablet = false;
	
		public const int LengthPerChunk = 20;

		public GameObject preGamePlatform;

		public Color[] comboColorCycle;
	
		public ScorePopup scorePopupPrefab;
	
		public GameObject youDied;
	
		public Ground ground;
		public Transform skySphere;

		public PoolableAsset sparklePoolable;
		AssetPool sparklePool;
	
		#pragma warning disable 0169
		public Score score;
		#pragma warning restore 0169

		public Image screenFade;
		public PersistentLevelChunkPlacer levelChunks;
		public OtherPlayers otherPlayers;
		public FontRenderer buildVersion;
	
		public Transform coinMesh_PostLaunch;
		public Transform coinMesh_MainMenu;
	
		public Transform worldStuff;
		public Transform settingsStuff;
		public GameObject settingsMenuCanvas;
		public GameObject settingsLanguageCanvas;
		public GameObject settingsCreditsBack;
		public GameObject settingsCreditsNames;
		public GameObject settingsCreditsStuff;

		public MeshButton restorePurchasesButton; 
		
		public MainButtons mainButtons;
		public UnityEngine.EventSystems.EventSystem mainEventSystem;
		public static EventSystem eventSystem
		{
			get {
				if (s_instance != null)
					return s_instance.mainEventSystem;
				else
					return EventSystem.current;
			}
		}
		public CharacterTurnTable characterTurnTable;
		public CharacterLauncherMachine launcherMachine;

		public Transform carsRoot;
		Transform launchModeGround;

		
		public AnimationCurve backFootPickupCurve;
		public BiPed.MovementProperties movementProperties;
		public PlayMusicWithSteps music;
	
		[NonSerialized] public Mode CurrentMode = default(Mode);
		public bool IsFirstPerson;
		
		bool wasLevelFullyBackLastFrame;
		MenuState __menuState;
		[NonSerialized] public bool transitionWithWorldAlreadyIn;
	
		public float playerFadeAmount;
		
		bool m_dontAllowShadows;
		bool m_useLowResShadows;
		bool m_useLessShadows;
		
		public float roadHeight = -0.16f;
		
		static Game s_instance;
	
		public Animation bootupAnimation;
		#endregion

		#region ctor


		public LagToTransform cameraMover;
		public LagToTransform logoMover;
		public AnimationCurve timeSlowdownCurve;
		[NonSerialized] public float playerLastDiedAtTime = -100f;
		public List<CoinCollection> coinCollections = new List<CoinCollection>();

		[NonSerialized] public int distanceReachedAtStartScene;
		[NonSerialized] public int distanceReachedAtStartSession;
		static int s_sceneReloads;

		public float stopRecordingAtTime = 2f;
	
		float timeSlowdownStartingAtTime = -1f;
	
		int frames = 0;
		List<int> touchesInUse = new List<int>();

		RaycastHit[] rayHits = new RaycastHit[16];

		public class CoinCollection 
		{
			public Mesh coinMesh;
			public int valuePerCoin = 1;
			public List<Coin> coins = new List<Coin>();
		}

		[NonSerialized] public bool shouldRenderWithCutout = false;
		float headCutoutAlpha;
		[NonSerialized] public RenderTexture cuttoutMaskTexture;
		[NonSerialized] public RenderTexture cuttoutMaskTextureB;
	
		public RandomSoundCollection coinsGetSound;
		public RandomSoundCollection coinsReachedDestinationSound;
		public RandomSoundCollection deathStingers;

		int bootAnimationsPlayed;
		int recordedCameraIndexWas;

		int recordedFromDistanceReached = -1;
		List<bool> recordedInputFrames = new List<bool>();

		int startedInputRecordingAtFixedFrame;
		int startedInputPlaybackAtFixedFrame;

		int fixedFrameCount = 1;

		[NonSerialized] public int currentSpeedupIndex = 0;
		public float[] incrementalSpeeds;
		public Animator speedUpTextAnimator;
		public float speedupSoundVolume = 0.25f;
		public AudioClip[] speedupSounds;

		#region important time

		float slowdownFromLegStretch = 1f;

		float stopTimeUntil = -1f;
	
		public static bool stopTime;
		
		static float s_currentDebugUnscaledTime;
		static float s_realStoredUnscaledTime;
		static float s_prevUpdateTime;
		static float s_currentUpdateTime;
		static float s_prevFixedUpdateTime;
		static float s_currentFixedUpdateTime;

		public AnimationCurve switchWordsCurve;
	
		#endregion

		
		#region camera vars

		public float defaultFieldOfView = 50f;
	
		public Quaternion gameplayRotationOffset = Quaternion.identity;
		public float cameraDistanceScale = 1f;
	
		bool m_IsInStartupCamera = true;
		
		public Vector3 startupCameraLookDir = Vector3.left;
		public Quaternion startupCameraRotationOffset = Quaternion.identity;
		public DeathCamera deathCamera = new DeathCamera() { dragWhenZoomedIn = 0.6f, 
			accelerationWhenZoomedOut = 15, dragWhenZoomingOut = 0.85f, accelerationWhenZoomingOut = 3f, };

		bool hasChosenCamera;
		public Vector3[] gameplayCameraPositions;
		public Vector3[] gameplayCameraOffsets;
		public int chosenCameraIndex;
	
		public Vector3 settingsCameraPositionOffset;
		public Quaternion settingsCameraRotationOffset;

		public Vector3 creditsCameraPositionOffset;
		public Vector3 creditsCameraLookatOffset;
	
		public Vector3 preGameCameraPosition;
		public Vector3 preGameCameraLookat;

		public Vector3 launcherSelectCameraPosition;
		public Vector3 launcherSelectCameraLookat;
	
		public Vector3 startupCameraPosition;
		public Vector3 startupLogoScale = Vector3.one * 0.55f;
	
		public float cameraDrag, cameraAcceleration;

		public float lastPausedAtUnscaledTime { get; private set; }
	
		public Vector3 pauseMenuHeadCameraLookatOffset;
		public Vector3 pauseMenuHeadCameraPositionOffset;

		bool hasZoomedInOnFootYet;
		#endregion


		[NonSerialized] public List<PositionInFrontOfCamera> positionInFrontOfCameras = new List<PositionInFrontOfCamera>();

		public static Vector3 startCharacterOffset { get {  return -Vector3.forward * (1/2f) + Vector3.up * (1/16f); } }
		
		public float unscaledTimeSinceReset
		{
			get
			{
				return unscaledTime - unscaledTimeOfReset;
			}
		}
		[NonSerialized] public float unscaledTimeOfReset;
		
		bool playerWasCollidingWithOtherLayers;
	

	
		#region properties

		public static AssetPool scorePopupPool = null;

		public  ScorePopup InstantiateScorePopup(Vector3 pos, int score, int comboNumber)
		{
			if (scorePopupPool == null)
			{
				var poolable = scorePopupPrefab.GetComponent<PoolableAsset>();
				scorePopupPool = AssetPool.GetOrCreateAssetPoolForAsset(poolable);
			}
		
			var popup = scorePopupPool.InstantiateNewPoolableAsset().GetComponent<ScorePopup>();
			popup.transform.SetParent(null, false);
			popup.StartPopup(pos, score);

			popup.transform.eulerAngles = (IsFirstPerson) ? new Vector3(45,0,0) :new Vector3(0,-90,0);

			FontRenderer font = popup.GetComponent<FontRenderer>();
			font.numberToInsert = score;
			font.translationKey = Strings.ComboPointsFormat;

			font.fontSize = (IsFirstPerson)? 0.25f : 0.5f;

			var color = GetColorForCombo(comboNumber);

			font.color = Color.Lerp(color, Color.white, 0.5f);
			font.outlineColor = Color.Lerp(color, Color.black, 0.75f);
			font.gameObject.SetActive(true);
			return popup;
		}

    	public static float aspectRatio
		{
			get
			{			 
                if (DebugOptions.Force_9x16_AspectRatio)
                {   
                    return 9f / 16;
                }

                return (float)Screen.width / (float)Screen.height;
			}
		}
    
		public Color GetColorForCombo(int combo)
		{
			return comboColorCycle.GetClampedElementOrDefault(combo -1);
		}

		public float startupCameraTransitionOutAmount { get; private set; }
		public float characterSelectMenuAmount { get; private set; }
		public float settingsMenuAmount { get; private set; }
		public float languageSettingsMenuAmount { get; private set; }
		public float creditsSettingsMenuAmount { get; private set; }
		public float launcherInAmount { get; private set; }
		
		public float levelBackAmount
		{
			get
			{
				if (transitionWithWorldAlreadyIn)
					return 0f;

				return GetDistanceForTimeHalf(Mathf.InverseLerp(0f, 0.5f, transitionBackTotal));
			}
		}
		public float transitionBackTotal
		{
			get
			{
				return Mathf.Lerp(characterSelectMenuAmount, 1, Mathf.InverseLerp(0f, 1f, launcherInAmount));
			}
		}

		public bool HasPlayerStartedStepping
		{
			get
			{
				if (BiPed.Instance != null)
				{
					return BiPed.Instance.HasStartedStepping;
				}
				else
				{
					return false;
				}
			}
		}

		public float timeSincePlayerLastDied
		{
			get { return unscaledTime - playerLastDiedAtTime; }
		}
		public bool HasPlayerDied
		{
			get
			{
				if (BiPed.Instance != null)
				{
					return BiPed.Instance.hasFallenOver;
				}
				
				return false;
			}
		}

		public bool ShouldStopRecording
		{
			get
			{
				return !HasPlayerStartedStepping || (HasPlayerDied && BiPed.Instance.unscaledTimeSinceDeath >= stopRecordingAtTime);
			}
		}

		public static int GetMenuPositionSideness(MenuState mState)
		{
			switch (mState)
			{
				case MenuState.Gameplay:
					return 0;
				case MenuState.CharacterSelect:
					return 1;
				case MenuState.Settings:
					return -1;
				case MenuState.LauncherSelect:
					return 1;
			}
			return 0;
		}
		public MenuState menuState
		{
			get
			{
				return __menuState;
			}
			private set
			{
				if (value == MenuState.Paused &&
					!CanPause)
					return;
				
				if (menuState == MenuState.Gameplay && (value == MenuState.CharacterSelect || value == MenuState.LauncherSelect || value == MenuState.Settings) &&
					!HasPlayerDied)
					return;

				
				var oldMenuState = menuState;
				if (value != menuState)
				{
					int sidenessChange = GetMenuPositionSideness(value) - GetMenuPositionSideness(oldMenuState);
					
					if (sidenessChange < 0)
						Utils.PlayUI(GlobalReferences.Instance.uiCameraWooshLeft, 0.3f);
					else if (sidenessChange > 0)
						Utils.PlayUI(GlobalReferences.Instance.uiCameraWooshRight, 0.3f);
					

					if (oldMenuState == MenuState.LauncherSelect)
					{
						Vector3 offset = Vector3.forward * (mainMenuCameraZOffset - desiredMainMenuCameraZOffset);
						Vector3 bipedOffset = offset;
						
						if (MainCamera.InstancePos.y > 6f)
						{
							offset = Vector3.forward * (mainMenuCameraPosition.z - MainCamera.InstancePos.z);
							bipedOffset = Vector3.forward * (mainMenuCameraZOffset - BiPed.Instance.bellyCenter.z);
							transitionWithWorldAlreadyIn = true;
						}
						
						launcherMachine.transform.position += offset;
						
						var biped = BiPed.ActiveDeadInstance;
						if (biped != null)
						{
							biped.MoveWholeBody(bipedOffset);
						}
						
						
						MainCamera.InstancePos += offset;
					}
					else if (oldMenuState == MenuState.CharacterSelect)
					{
					}
					else if (oldMenuState == MenuState.Settings)
					{
					}

					__menuState = value;

					if (value == MenuState.LauncherSelect)
					{
						launcherMachine.transform.position = Vector3.forward * mainMenuCameraZOffset;
					}
					else if (value == MenuState.CharacterSelect)
					{
						characterTurnTable.SortCharacterOrder();
					}
					else if (value == MenuState.Settings)
					{
						languageSettingsMenuAmount = 0f;
						creditsSettingsMenuAmount = 0f;
						settingsSubState = SettingsSubState.Main;
						
						// delete excess cars that are on the road
						var carsRoot = Instance.carsRoot;

						for (int i = carsRoot.childCount -1; i >= 0; i--)
						{
							var carTrans = carsRoot.GetChild(i);

							var car = carTrans.GetComponent<Car>();
							if (car != null)
							{
								if (car.hasDecidedToCrossCrossing || car.isOnMainRoad)
								{
									if (car.transform.position.z < mainMenuCameraLookat.z - 1f)
									{
										Utils.DestroyObject(car.transform, true);
									}
								}
							}
						}
						
					}
					else if (value == MenuState.Paused)
					{
						if (speedUpTextAnimator != null && speedUpTextAnimator.gameObject.activeSelf)
							speedUpTextAnimator.gameObject.SetActive(false);
					}


					if (oldMenuState == MenuState.Paused ||
						value == MenuState.Paused)
					{
						lastPausedAtUnscaledTime = unscaledTime;
					
					}
				}
			}
		}
		public bool IsInGameplay
		{
			get
			{
				return menuState == MenuState.Gameplay && characterSelectMenuAmount == 0f && settingsMenuAmount == 0f && launcherInAmount == 0f &&  IsDoingStartupOrTransitionOut == false;
			}
		}

		public void SetIsInState(MenuState mState, bool value)
		{
			if (menuState == mState != value)
			{
				if (value)
				{
					menuState = mState;
				}
				else
				{
					menuState = MenuState.Gameplay;
				}
			}
		}

		public bool IsPaused
		{
			get
			{
				return menuState == MenuState.Paused;
			}
			set
			{
				SetIsInState(MenuState.Paused, value);
			}
		}
		public bool CanPause
		{
			get
			{
				return IsPaused == false && 
						IsInGameplay == true &&
						BiPed.Instance != null &&
						HasPlayerDied == false && 
						BiPed.Instance.isReversingDeath == false && 
						inGameUpsellState == InGameUpsellState.None;
			}
		}

		public bool CanQuit
		{
			get
			{
				if (IsPaused == false &&
				    IsInGameplay == true)
				{
					if (!HasPlayerStartedStepping)
						return true;
					
					if (HasPlayerDied && 
					    mainButtons.shouldShowUploadCanvas == false &&
					    mainButtons.shouldShowReviveMenu == false &&
					    mainButtons.specialButtonsInAmount > 0.5f &&
					    mainButtons.bottomButtonsInAmount >= 1f &&
					    timeSincePlayerLastDied > 0.4f &&
					    currentCameraLerpBetweenInGameAndMenu > 0.9f)
					{
						return true;
					}
				}
				return false;
			}
		}

		public void Quit()
		{
			using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
				activity.Call<bool>("moveTaskToBack", true);
				
			}
		}

		public bool IsInLauncherSelect
		{
			get
			{
				return menuState == MenuState.LauncherSelect;
			}
			set
			{
				SetIsInState(MenuState.LauncherSelect, value);
			}
		}
		
		public bool IsInCharacterSelect
		{
			get
			{
				return menuState == MenuState.CharacterSelect;
			}
			set
			{
				SetIsInState(MenuState.CharacterSelect, value);
			}
		}
		
		public bool IsInSettings
		{
			get
			{
				return menuState == MenuState.Settings;
			}
			set
			{
				SetIsInState(MenuState.Settings, value);
			}
		}
		
		public SettingsSubState settingsSubState { get; set; }

		public InGameUpsellState inGameUpsellState { get; private set; }
		
		public bool IsSelectingLanguage
		{
			get
			{
				return settingsSubState == SettingsSubState.Language;
			}
			set
			{
				if (value != IsSelectingLanguage)
				{
					if (value)
					{
						settingsSubState = SettingsSubState.Language;
					}
					else
					{
						settingsSubState = SettingsSubState.Main;
					}
				}
			}
		}
		
		public bool IsViewingCredits
		{
			get
			{
				return settingsSubState == SettingsSubState.Credits;
			}
			set
			{
				if (value != IsViewingCredits)
				{
					if (value)
					{
						settingsSubState = SettingsSubState.Credits;
					}
					else
					{
						settingsSubState = SettingsSubState.Main;
					}
				}
			}
		}
		
		public void ShowInGameUpsell(InGameUpsellState stateToShow)
		{
			if (IsInGameplay && (HasPlayerDied==false) && stateToShow != InGameUpsellState.None)
			{
				Analytics.CustomEvent("inGameUpsell", new Dictionary<string, object>{{"upsell",stateToShow.ToString()}});
				inGameUpsellState = stateToShow;
			}
		}

		public void ExitInGameUpsell()
		{
			inGameUpsellState = InGameUpsellState.None;
		}
		
		public void ExitSettings ()
		{
			if (settingsSubState != SettingsSubState.Main)
			{
				settingsSubState = SettingsSubState.Main;
			}
			else
			{
				if (settingsMenuAmount >= 1f)
				{
					IsInSettings = false;
				}
			}
		}
	
		#endregion
		#region lifetime methods
    
	
		static bool ShouldMuteMusic()
		{
			return false;
		}
	

		public bool isLowPowerEnabled
		{
			get
			{
				return false;
			}
		}

		public bool dontAllowShadows
		{
			get
			{
				return m_dontAllowShadows || DebugOptions.PoorDevice || Inventory.Instance.DisableShadows.Bool;
			}
		}
		public bool useLowResShadows
		{
			get
			{
				return m_useLowResShadows;
			}
		}

		public bool useLessShadows
		{
			get
			{
				return m_useLessShadows;
			}
		}

		public bool noWindowReflection
		{
			get
			{
				return useLessShadows || dontAllowShadows || isLowPowerEnabled || Inventory.Instance.DisableShadows.Bool;
			}
		}

		public static Game Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = FindObjectOfType<Game>();
				}
				return s_instance;
			}
		}

		public int transientCollectedCoinValue
		{
			get
			{
				int total = 0;
				for (int c = 0; c < coinCollections.Count; c++)
				{
					total += coinCollections[c].valuePerCoin * coinCollections[c].coins.Count;
				}
				return total;
			}
		}

		public int totalNumberOfTransientCollectedCoinEntities
		{
			get
			{
				int total = 0;
				for (int c = 0; c < coinCollections.Count; c++)
				{
					total += coinCollections[c].coins.Count;
				}
				return total;
			}
		}

		public void DoTimeSlowdown()
		{
			timeSlowdownStartingAtTime = unscaledTime;
			Time.timeScale = desiredTimeScale;
		}
	
		void OnApplicationPause(bool pause)
		{
			IsPaused = true;
		
			if (pause)
			{
#if UNITY_ANDROID
				Area730.Notifications.AndroidNotifications.cancelAll();
				Area730.Notifications.AndroidNotifications.clearAll();

				var timeOfNextGift = Inventory.Instance.TimeOfNextFreeGift;
				if (timeOfNextGift.HasBeenSet && timeOfNextGift.HasBeenPassed == false)
				{
					try
					{
						var timeSpan = timeOfNextGift.TimeUntil;
						var notif = new Area730.Notifications.NotificationBuilder (1, "Steppy Pants", Strings.DeliveryReadyNotification.Translation);						
						notif.setDelay(timeSpan);
							
						notif.setSmallIcon ("smallIcon").setLargeIcon ("icon_512");
							
						Area730.Notifications.AndroidNotifications.scheduleNotification(notif.build());
					}
					catch (System.Exception)
					{
						
					}
				}
				
#endif
			}
		}
	
		void Awake()
		{
			Application.targetFrameRate = 60;
		
			s_instance = this;

			Time.timeScale = desiredTimeScale;

			youDied.SetActive(false);
		
			cameraMover.callback = DesiredCameraPositioning;
			cameraMover.onTransformChanged = CameraTransformUpdated;
		
			if (logoMover != null)
			{
				logoMover.callback = DesiredLogoPositioning;
				logoMover.onTransformChanged = LogoTransformUpdated;
			}

			if (IsInStartupCamera)
			{
				startupCameraTransitionOutAmount = 0f;
			}
			else
			{
				startupCameraTransitionOutAmount = 1f;
			}
		
			distanceReachedAtStartScene = Inventory.Instance.DistanceReached.Value / LengthPerChunk * LengthPerChunk;
			distanceReachedAtStartSession = distanceReachedAtStartScene;
			levelChunks.Offset(distanceReachedAtStartScene / LengthPerChunk);
		
			var launchModeGroundGO = new GameObject("LaunchModeGround");
			var boxCollider = Utils.GetOrCreateComponent<BoxCollider>(launchModeGroundGO);
			boxCollider.center = new Vector3(0, -0.5f, 0.4f);
			launchModeGroundGO.layer = (int)Layers.Default;
			launchModeGround = launchModeGroundGO.transform;
			launchModeGround.localScale = new Vector3(50, 50, 5000);
		
			sparklePool = AssetPool.GetOrCreateAssetPoolForAsset(sparklePoolable);

			buildVersion.SetActualText(Application.version);
		
			if (bootupAnimation != null)
			{
				bootupAnimation.gameObject.SetActive(true);
			}

			m_useLowResShadows = true;			

			if (restorePurchasesButton != null)
			{
				restorePurchasesButton.inventoryItemToToggle = Inventory.Instance.DisableShadows;
				
				var firstFontRenderer = restorePurchasesButton.fontRenderers.GetFirstElementOrDefault();
				firstFontRenderer.translationKey = Strings.DisableShadows;
			}
		}
	
		public int GetDistanceForWorldPosition(float zPos)
		{
			return distanceReachedAtStartScene + Mathf.FloorToInt(zPos);
		}

		public void ReloadScene()
		{
			numGamesSinceStartup++;
		
			startedInputRecordingAtFixedFrame = 0;
			startedInputPlaybackAtFixedFrame = 0;
		
			currentSpeedupIndex = 0;

			unscaledTimeOfReset = unscaledTime;

			int newDistReached = Inventory.Instance.DistanceReached.Value / LengthPerChunk * LengthPerChunk;
			int chunkDiff = (newDistReached - distanceReachedAtStartScene) / LengthPerChunk;
			var posChange = Vector3.back * (chunkDiff * LengthPerChunk);
		
			MainCamera.InstanceTransform.position += posChange;

			distanceReachedAtStartScene = newDistReached;
		
			Time.timeScale = 1f;

			TaggedAssets.Instance.ClearAssets();

			RandomisedLevelComponent.ClearTopLevelSeed();
			levelChunks.Offset(chunkDiff);

			foreach (var child in carsRoot.EachChildTransform())
			{
				child.position += posChange;
			}
		
			ground.ResetCracks();
		
			hasChosenCamera = false;
		
			characterTurnTable.Reload();
		
			if (MainButtons.Instance.gameplayRecorder != null)
				MainButtons.Instance.gameplayRecorder.ResetRecorder();
		
		
			if (otherPlayers != null)
			{
				otherPlayers.Offset(posChange);
			}


			s_sceneReloads++;
		
			mainMenuCameraZOffset += posChange.z;

			LightingSettings.Instance.OffsetEffects(posChange);

			UpdatePositionInFrontOfCameraComponents();
		}

		public void InputDown()
		{
		}

		public void InputUp()
		{
        }

		public bool IsInputHeld
		{
			get
			{
				if (inGameUpsellState == InGameUpsellState.None)
				{
					if (startedInputPlaybackAtFixedFrame > 0 && HasPlayerDied == false && recordedInputFrames.GetElementOrDefault(fixedFrameCount - startedInputPlaybackAtFixedFrame))
					{
						return true;
					}
					else if (frames > 3)
					{
						if (SRDebugger.Settings.Instance.IsEnabled && SRDebug.Instance.IsDebugPanelVisible)
							return false;

						if (Input.touchSupported)
						{
							if (touchesInUse.Count > 0)
								return true;
						}
						else if (Input.GetMouseButton(0) && !EventSystem.current.IsPointerOverGameObject()) // ignore gui
							return true;

						
						return Input.GetKey(KeyCode.LeftShift) == false && Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.RightArrow);
					}
				}

				return false;
			}
		}
	
		void Start()
		{
			for (int i = -3; i <= 3; i++)
			{
				Debug.Log("Mod(3) of " + i + " is " + Utils.Mod(i, 3));
			}
			
			
			CoroutineUtil.InitInstance();			
			GlobalReferences.Instance.RestoreCharactersRarities();
			
			characterTurnTable.Initialise();
			
			Inventory.Instance.InitPurchasing();
			Heyzap.HeyzapAds.Start("HEYZAP_PUBLISHER_ID", 1);
		
			wasLevelFullyBackLastFrame = true;
		}

		public IEnumerator LoadCharacterAsync()
		{
			var async = Resources.LoadAsync("CharacterResource");
			yield return async;

			Instantiate(async.asset);
		}

		bool AddCuttoutHole(Vector3 position, float radius)
		{
			return false;
		}

		void UpdateCuttout()
		{
		}
	
	
		public static bool CoinDoublerOwned
		{
			get
			{
				return Inventory.Instance.MoneybagsOwned.Bool;
			}
		}
		
		public void Resurect ()
		{
			if (MainButtons.Instance.gameplayRecorder != null)
			{
				MainButtons.Instance.gameplayRecorder.ResetRecorder ();
				currentSpeedupIndex = Mathf.Max (0, currentSpeedupIndex - 2);
			}
		}

		public bool hasPassedTutorial
		{
			get
			{
				return (int)Inventory.Instance.DistanceReached >= LengthPerChunk;
			}
		}

		void OnEnteringWorld()
		{
			if (OnesieUpsell.ShowOnesieUpsell())
			{
			}
		}

		void Update()
		{
			// touches
			if (Input.touchSupported)
			{
				touchesInUse.Clear();
				foreach (var touch in Input.touches)
				{
					if (touch.phase == TouchPhase.Began ||
					    touch.phase == TouchPhase.Moved ||
					    touch.phase == TouchPhase.Stationary)
					{
						// must be a touch that doesn't start on a gui element to cause movement

						if (EventSystem.current.IsPointerOverGameObject(touch.fingerId) == false)
						{
							touchesInUse.AddUnique(touch.fingerId);
						}
					}
				}
			}
			
			Inventory.Update ();
        
			bool shouldStartMusic = true;
			if (bootupAnimation != null)
			{
				if (bootAnimationsPlayed == 0)
				{
					if (Time.frameCount < 20)
					{
						shouldStartMusic = false;
					}
					else if (music.intro.beat > 0.001f && music.intro.beat < 4f)
					{
						bootupAnimation.Play ("IconOut");
									
						bootAnimationsPlayed = 1;
					}
				}
				else if (bootupAnimation.isPlaying == false)
				{
					Utils.DestroyObject (bootupAnimation.gameObject, true);
					bootupAnimation = null;
				}
			}

			if (shouldStartMusic)
			{
				music.UpdateMusic ();
			}

			if (Utils.IsAbout(debugTimeScale, 1f, 0.001f) == false)
			{
				// are not default so force the time forwards
				UnbiasedTime.overrideTime = UnbiasedTime.Now;
			}

			if (UnbiasedTime.overrideTime.Ticks > 0)
				UnbiasedTime.overrideTime += TimeSpan.FromSeconds (unscaledDeltaTime);

			if (Input.GetKeyDown(KeyCode.Backslash))
			{
				stopTime = !stopTime;
			}
			
			if (Input.GetKeyDown(KeyCode.R))
			{
				if (BiPed.Instance != null)
				{					
					BiPed.Instance.FallOver(BiPed.DeathType.Stretch, null);
				}
				ReloadScene();

				recordedInputFrames.Clear();
				recordedFromDistanceReached = distanceReachedAtStartScene;
				recordedCameraIndexWas = currentChosenCameraIndex;

				startedInputRecordingAtFixedFrame = fixedFrameCount;
				
        cameraMover.setToFinalForNextNFrames = 2;
			}

			if (Input.GetKeyDown (KeyCode.P) && recordedFromDistanceReached >= 0)
			{
				if (HasPlayerStartedStepping || recordedFromDistanceReached / LengthPerChunk != Inventory.Instance.DistanceReached.Value / LengthPerChunk)
				{
					if (BiPed.Instance != null)
					{
						BiPed.Instance.FallOver (BiPed.DeathType.Stretch, null);
					}
					
					Inventory.Instance.DistanceReached.Value = recordedFromDistanceReached;
					ReloadScene ();
					
					hasChosenCamera = true;
					chosenCameraIndex = recordedCameraIndexWas;

          cameraMover.setToFinalForNextNFrames = 2;
				}

				startedInputPlaybackAtFixedFrame = fixedFrameCount;
				
				var checkpoints = FindObjectsOfType<Checkpoint>();
				foreach (var checkpoint in checkpoints)
				{
					checkpoint.ResetCheckpoint();
				}
			}

			if (Input.GetKeyDown(KeyCode.L))
			{
				Translations.Instance.CycleLanguage();
			}
        
       

			int qLevel = 0;
			
			if (dontAllowShadows)
			{
				qLevel = 0;
			}
			else if (useLowResShadows)
			{
				qLevel = 1;
			}
			else 
			{
				qLevel = 2;
			}
		
			if (isLowPowerEnabled && qLevel > 0)
			{
				qLevel--;
			}
        
       		if (QualitySettings.GetQualityLevel() != qLevel)
			{
				QualitySettings.SetQualityLevel(qLevel, true);
			}

			s_prevUpdateTime = s_currentUpdateTime;
			s_currentUpdateTime = Time.unscaledTime;
			var oldTime = unscaledDeltaTime;
			unscaledDeltaTime = (s_currentUpdateTime - s_prevUpdateTime) * debugTimeScale;
			
			if (ScreenChangeReciever.Update())
			{
				cameraMover.InstantUpdate();
				logoMover.InstantUpdate();
			}

			Leaderboards.Update ();

			Achievements.Instance.CheckAchievements();

			RandomSoundCollectionHelper.PreloadNextClip(deathStingers);
			
			s_currentDebugUnscaledTime = unscaledTime;
			s_realStoredUnscaledTime = Time.unscaledTime;
		
			if (!hasPassedTutorial)
			{
				if (HasPlayerDied && 
					BiPed.Instance.unscaledTimeSinceDeath > deathCamera.zoomOutAtTime)
				{
					ReloadScene();
				}
			}
			else
			{
				if (IsDoingStartupOrTransitionOut == false)
				{
					if ((HasPlayerDied && BiPed.ActiveDeadInstance.unscaledTimeSinceDeath > 2f) ||
					    !HasPlayerStartedStepping)
					{
						Leaderboards.PermitLoginView();
					}
				}
			}

			if (Input.GetKeyDown(KeyCode.C))
			{
				Inventory.Instance.Coins.Value += 100;
			}
		
			if (Input.GetKeyDown(KeyCode.Home) && HasPlayerDied)
			{
				BiPed.Instance.StartRevive();
			}

			if (Input.GetKeyDown(KeyCode.M))
			{
				Cursor.visible = !Cursor.visible;
			}
		
			if (HasPlayerStartedStepping && !HasPlayerDied) 
				youDied.SetActive(false);

			GlobalReferences.Instance.UpdateMixerVolumes (mainButtons.shouldMuteSoundForAd, ShouldMuteMusic());
		
		
			Physics.gravity = Vector3.down * (9.81f);

			bool wasInCharacterSelectBefore = characterSelectMenuAmount > 0;
			var amtBefore = characterSelectMenuAmount;
			characterSelectMenuAmount = Mathf.MoveTowards(characterSelectMenuAmount, IsInCharacterSelect ? 1 : 0, unscaledDeltaTime * 2);
			
			launcherInAmount = Mathf.MoveTowards(launcherInAmount, IsInLauncherSelect ? 1 : 0, unscaledDeltaTime * 2);

			if (transitionBackTotal == 0f)
			{
				transitionWithWorldAlreadyIn = false;
			}


			characterTurnTable.gravity = Vector3.zero;
			if (amtBefore != characterSelectMenuAmount)
			{
				characterTurnTable.gravity = Vector3.right * Mathf.Sign(characterSelectMenuAmount - amtBefore) * 50f;
			}

			if (wasInCharacterSelectBefore != characterSelectMenuAmount > 0)
			{		
				foreach (var body in AllBodies.ForBiPed(BiPed.ActiveDeadInstance))
				{
					body.isKinematic = characterSelectMenuAmount > 0;
				}
			}


			// level layer collision
			bool newCollisionState = levelBackAmount == 0f;

			if (newCollisionState != playerWasCollidingWithOtherLayers || frames == 0)
			{
				int playerLayerIndex = (int)Layers.Player;

				for (int other = 0; other < 32; other++)
				{
					if (other == (int)Layers.PlayerCorpse)
					{
						Physics.IgnoreLayerCollision(other, playerLayerIndex, true);
					}
					else if (other != playerLayerIndex )
					{
                        Physics.IgnoreLayerCollision(other, playerLayerIndex, (!((other == Layers.Ground.Index || other == Layers.Car.Index) && newCollisionState)));
                    }
				}

				playerWasCollidingWithOtherLayers = newCollisionState;
				preGamePlatform.SetActive(newCollisionState == false);
			}
			
			if (preGamePlatform.activeSelf)
			{
				if (HasPlayerDied)
				{
					preGamePlatform.transform.SetLocalZPosition(mainMenuCameraLookat.z + 2f);
				}
				else
				{
					preGamePlatform.transform.SetLocalZPosition(0);
				}
			}



			// menu state collision
			var shouldCollideWithPlayer = launcherInAmount < 0.5f;
			
			for (int other = 0; other < 32; other++)
			{
				if (other != Layers.Player.Index && other != Layers.Car_Wheel.Index)
                {
                    Physics.IgnoreLayerCollision(other, (int)Layers.PlayerCorpse, (shouldCollideWithPlayer) == false && (other != Layers.PlayerCorpse.Index && other != Layers.Default.Index));
                }
			}

			if (frames == 0)
			{
				Physics.IgnoreLayerCollision((int)Layers.Player, (int)Layers.Player, false);
			}


			bool isLevelFullyBack = levelBackAmount == 1f;
			if (isLevelFullyBack != wasLevelFullyBackLastFrame)
			{
				if (!isLevelFullyBack)
				{					
					OnEnteringWorld();
				}

				wasLevelFullyBackLastFrame = isLevelFullyBack;
			}


			if (IsInSettings)
			{
				settingsMenuAmount = Mathf.MoveTowards(settingsMenuAmount, 1f, unscaledDeltaTime * 1.5f);
			}
			else
			{
				if (settingsMenuAmount != 0f)
				{
					settingsMenuAmount = Mathf.MoveTowards(settingsMenuAmount, 2f, unscaledDeltaTime * 1.5f);
					if (settingsMenuAmount ==  2)
						settingsMenuAmount = 0f;
				}
			}
		
			languageSettingsMenuAmount = Utils.MoveUnilateralTowards(languageSettingsMenuAmount, IsSelectingLanguage, unscaledDeltaTime * 2, -1);
			creditsSettingsMenuAmount = Utils.MoveUnilateralTowards(creditsSettingsMenuAmount, IsViewingCredits, unscaledDeltaTime * 2, -1);

			startupCameraTransitionOutAmount = Utils.MoveUnilateralTowards(startupCameraTransitionOutAmount, IsInStartupCamera==false, unscaledDeltaTime * 2, 1);

			playerFadeAmount = Utils.MoveUnilateralTowards(playerFadeAmount, inGameUpsellState == InGameUpsellState.None == false, unscaledDeltaTime * 2, -1);

			// toggle rendering layers so that not all of the state is renderer at all times
			int UI_WorldSpaceMask = Layers.UI_World3D.Mask | Layers.PlayerBystander.Mask | Layers.World.Mask | Layers.Cuttable.Mask | Layers.Car_Wheel.Mask | Layers.Ground.Mask | Layers.Car.Mask;
			int cullingMask = MainCamera.Instance.cullingMask & ~UI_WorldSpaceMask;
			if (levelBackAmount < 0.999f)
				cullingMask |= UI_WorldSpaceMask;
			MainCamera.Instance.cullingMask = cullingMask;

			
			if (settingsMenuAmount > 1)
			{
				settingsStuff.localPosition = Vector3.forward * (GetDistanceForTime(settingsMenuAmount - 1f) * 20f) + Vector3.forward * mainMenuCameraZOffset;
			}
			else
			{
				settingsStuff.localPosition = Vector3.back * (GetDistanceForTime(1 - settingsMenuAmount) * 10f) + Vector3.forward * mainMenuCameraZOffset;
			}

			settingsStuff.gameObject.SetActive(settingsMenuAmount > 0f);
			launcherMachine.gameObject.SetActive(launcherInAmount > 0f); 
			
			if (settingsMenuAmount > 0f)
			{
				float menuScale = Mathf.Min(Mathf.InverseLerp(0.5f, 0, languageSettingsMenuAmount),
				                            Mathf.InverseLerp(0.5f, 0f, creditsSettingsMenuAmount));
				settingsLanguageCanvas.transform.localScale = Vector3.one * GetDistanceForTimeHalfInverted(Mathf.InverseLerp(0.5f, 1, languageSettingsMenuAmount));
				settingsMenuCanvas.transform.localScale = Vector3.one * GetDistanceForTimeHalfInverted(menuScale);
				settingsCreditsBack.transform.localScale = Vector3.one * GetDistanceForTimeHalfInverted(Mathf.InverseLerp(0.5f, 1, creditsSettingsMenuAmount));
				settingsCreditsNames.transform.localScale = Vector3.one * GetDistanceForTimeHalfInverted(Mathf.InverseLerp(0f, 0.5f, creditsSettingsMenuAmount));

				settingsLanguageCanvas.SetActive(settingsLanguageCanvas.transform.localScale.x > 0f);
				settingsMenuCanvas.SetActive(settingsMenuCanvas.transform.localScale.x > 0f);
				settingsCreditsBack.SetActive(settingsCreditsBack.transform.localScale.x > 0f);
				settingsCreditsNames.SetActive(settingsCreditsNames.transform.localScale.x > 0f);
				
				settingsCreditsStuff.SetActive(creditsSettingsMenuAmount > 0f);
			}

			if (settingsMenuAmount > 0f && restorePurchasesButton != null)
			{
				restorePurchasesButton.interactable = Inventory.Instance.canInteractWithPurchaseUI;
			}
			
			frames++;

			if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Space))
			{				
			}

			slowdownFromLegStretch = Mathf.Min(1f, slowdownFromLegStretch + unscaledDeltaTime * 2f);
        
			Time.timeScale = desiredTimeScale;
        
			characterTurnTable.UpdateTurntable();
			mainButtons.UpdateUnscaled();

			launchModeGround.gameObject.SetActive(launcherInAmount > 0.5f);
			launchModeGround.position = Vector3.up * ((1f - levelBackAmount) * roadHeight + 1/16f) + launcherMachine.transform.position;




			float shaderLevelBackAmount = levelBackAmount;
			
			if (shaderLevelBackAmount >= 1f)
			{
				shaderLevelBackAmount = 100;
			}
			Shader.SetGlobalVector("_FlybackAmount", new Vector4(-50 * shaderLevelBackAmount, 0f, 0f, 0f));

			var shaderAspectRatio = aspectRatio;
			Vector4 ratio = Vector4.one;
			if (shaderAspectRatio > 1f)
				ratio.x *= shaderAspectRatio;
			else
				ratio.y *= 1f / shaderAspectRatio;

			Shader.SetGlobalVector("_ScreenRatio", ratio);

			UpdateCuttout();

			PCFFont.Instance.Update();

			UpdateCoins();

			if (Input.GetKeyDown(KeyCode.Escape))
			{
				if (IsPaused)
				{
					IsPaused = false;
				}
				else if (CanQuit)
				{
					Quit();
				}
				else if (CanPause)
				{
					IsPaused = true;
				}
			}

			if (HasPlayerDied)
			{
				IsPaused = false;
			}

			if (IsPaused)
			{
				lastPausedAtUnscaledTime = unscaledTime;
			}
		}

    public static float unscaledDeltaTime
    {
        get;
        private set;
    }
    
    void FixedUpdate()
    {			
		fixedFrameCount++;
		
		if (startedInputRecordingAtFixedFrame > 0)
		{
			if (recordedInputFrames.Count > 0 || IsInputHeld)
			{
				recordedInputFrames.Add(IsInputHeld);
			}
		}

		s_prevFixedUpdateTime = s_currentFixedUpdateTime;
		s_currentFixedUpdateTime = Time.unscaledTime;
		if (Time.timeScale > 0f && debugTimeScale > 0f)
			unscaledDeltaTime = ((Time.fixedDeltaTime / Time.timeScale) * debugTimeScale);
		else
			unscaledDeltaTime = 0;
    }

    	void UpdateCoins()
		{
			var mainMenuCoinPos = Vector3.zero;
			if (coinMesh_MainMenu != null)
			{
				mainMenuCoinPos = coinMesh_MainMenu.transform.position;
				mainMenuCoinPos += (mainMenuCoinPos - MainCamera.InstancePos);
			}
        
			var gRef = GlobalReferences.Instance;
			var coinMat = gRef.CoinMaterial;
			var dt = Time.deltaTime;
        
			for (int c = 0, clen = coinCollections.Count; c < clen; c++)
			{
			
				var coinList = coinCollections[c].coins;
				var coinMesh = coinCollections[c].coinMesh;
				if (coinMesh == null)
					coinMesh = gRef.CoinMesh;

				for (int i = 0; i < coinList.Count; i++)
				{
					var coin = coinList[i];
					var timeSinceCollection = Time.time - coin.collectedAtTime;
				
					Vector3 scale = Vector3.one;

					if (timeSinceCollection > 0f)
					{
						if (coin.hasBeenCollected == false)				
						{
							coin.hasBeenCollected = true;
							
							RandomSoundCollectionHelper.PlayNextSound(coinsGetSound, AudioMixerType.UI, 1f);
						}
						var destination = mainMenuCoinPos;

						if (coin.destination == Coin.Destination.CoinCounter_PostLaunch &&
							coinMesh_PostLaunch != null)
						{
							destination = coinMesh_PostLaunch.transform.position;
							destination += (destination - MainCamera.InstancePos);
						}
					
						var delta = destination - coin.position;
						float distance = delta.magnitude;

						float reachedDestination = 0f;
						reachedDestination = Mathf.Lerp(reachedDestination, 1f, Mathf.InverseLerp(0.6f, 1f, timeSinceCollection)); 

						reachedDestination = Mathf.InverseLerp(1, 100f, Mathf.Pow(100f, reachedDestination));
					
						if (reachedDestination >= 1f)
						{
							coinList[i] = coinList[coinList.Count -1];
							coinList.RemoveAt(coinList.Count -1);
							i--;
						
							RandomSoundCollectionHelper.PlayNextSound(coinsReachedDestinationSound, AudioMixerType.UI, 1f);
							continue;
						}
						else
						{
							coin.velocity *= Mathf.Pow(0.9f, 60 * dt);
						
							var nextPosition = Vector3.Lerp(coin.position + coin.velocity * 0.5f * dt * 60f, destination, Utils.LinearInverse(Mathf.Pow(Utils.LinearInverse(reachedDestination), dt * 60f)));
						
							if (nextPosition.y < 0.1f)
							{
								nextPosition.y = 0.1f;
								coin.velocity.y *= -0.95f;
							}
						
							var diff = nextPosition - coin.position;
							if (diff.magnitude > 0.001f)
							{				
								coin.angularVelocity += Vector3.Cross(coin.rotation * Vector3.up, diff.normalized) * 5.5f;
							}
						
							coin.spin += Mathf.Min (0.05f, Mathf.Max(diff.magnitude, dt));
						
							coin.angularVelocity *= Mathf.Pow(0.8f, dt * 60f);
						
						
							coin.position = nextPosition;
						
						
							int desiredSpawned = Mathf.FloorToInt(timeSinceCollection * 15f);
							while (coin.sparklesSpawned < desiredSpawned)
							{
								coin.sparklesSpawned++;

								var sparkle = sparklePool.InstantiateNewPoolableAsset();
								sparkle.transform.position = nextPosition + UnityEngine.Random.insideUnitSphere * 0.2f;
								
								sparkle.transform.localScale *= Utils.RandomScalar(0.75f);
								sparkle.gameObject.SetActive(true);
							}
						
							var angularSpeed = coin.angularVelocity.magnitude;
							if (angularSpeed > 0.001f)
							{
								var axis = coin.angularVelocity / angularSpeed;
								coin.rotation = (Quaternion.AngleAxis(dt * 60 * angularSpeed, axis) * coin.rotation).Normalized();
							}
							scale *= Utils.Squared(Mathf.InverseLerp(0.95f, 0.5f, reachedDestination));
						
							var rotation = coin.rotation;
							rotation *= Quaternion.AngleAxis(coin.spin * 360, Vector3.right);
						
							Debug.DrawRay(coin.position, rotation * Vector3.right);
						
							Graphics.DrawMesh(coinMesh, Matrix4x4.TRS(coin.position, rotation, scale), coinMat, (coin.destination == Coin.Destination.CoinCounter_MainMenu) ? Layers.UI_World3D.Index : Layers.Default.Index, null, 0, null, false, false);
							coinList[i] = coin;
						}
					}
				}
			}
		
		
		}
	
		public void AddCollectedCoin(Vector3 position, Quaternion rotation, Coin.Destination destination, int count = 1, float timeDelayBetweenEachCoin = 0.05f, bool upOnly = false, bool forwardsOnly = false)
		{
			AddCollectedCoins(1, position, rotation, destination, count, timeDelayBetweenEachCoin, upOnly, forwardsOnly);
		}
		
		public void AddCollectedCoins(int valuePerCoin, Vector3 position, Quaternion rotation, Coin.Destination destination, int count = 1, float timeDelayBetweenEachCoin = 0.05f, bool upOnly = false, bool forwardsOnly = false)
		{

			int collectionIndex = -1;
			CoinCollection collection = null;
			for (int c = 0, clen = coinCollections.Count; c < clen; c++)
			{
				if (coinCollections[c].valuePerCoin == valuePerCoin)
				{
					collection = coinCollections[c];
					collectionIndex = c;
					break;
				}
			}
			
			if (collection == null)
			{
				collection = new CoinCollection();
				collection.valuePerCoin = valuePerCoin;
				coinCollections.Add (collection);
			}

			Inventory.Instance.Coins.Value += count * valuePerCoin;
		
			for (int i = 0; i < count; i++)
			{
				Vector3 dir = UnityEngine.Random.onUnitSphere;
            
				if (upOnly)
				{
					dir.y = Mathf.Max(Utils.Abs(dir.y), 0.3f);
				}
				if (forwardsOnly)
				{
					dir.z = Mathf.Max(Utils.Abs(dir.z), 0.3f);
				}
			
				dir = dir.normalized;
				dir *= (0.25f) * UnityEngine.Mathf.Pow(0.8f,  UnityEngine.Random.Range(-1f,  1f));
			
				collection.coins.Add(new Coin()
				{
					destination = destination,
					position = position,
					rotation = rotation,
					collectedAtTime = Time.time + i * timeDelayBetweenEachCoin,
					velocity = dir,
					});
			}
		}
    

    public void DoSpeedup()
    {
			int newIndex = currentSpeedupIndex + 1;
			newIndex = Mathf.Min(newIndex, incrementalSpeeds.Length - 1);
			
			Utils.PlayUI(speedupSounds.GetClampedElementOrDefault(currentSpeedupIndex), speedupSoundVolume);
		
			currentSpeedupIndex = newIndex;

			speedUpTextAnimator.gameObject.SetActive(true);
    }

    public static float unscaledTime
    {
	    get { return s_currentDebugUnscaledTime + (Time.unscaledTime - s_realStoredUnscaledTime) * debugTimeScale; }
    }

	public static float debugTimeScale
	{
		get
		{
			float scale = 1f;
            if (DebugOptions.SuperSlomo)
            {
                scale *= 0.1f;
            }
            else if (DebugOptions.Slomo)
            {
                scale *= 0.5f;
            }
			return scale;
		}
	}
		
		
		
	public bool isDoingDeathSlowdown
	{
		get
		{
			if (HasPlayerDied)
			{
				float time = unscaledTime - BiPed.Instance.unscaledTimeOfDeath;
				return (time < Utils.GetAnimationCurveLength(timeSlowdownCurve));				
			}
			return false;
		}
	}

    public float slowdownEffectTimeScale
    {
        get
        {
			float timeScale = 1f;
									
			if (HasPlayerDied)
			{
				if (BiPed.Instance.deathType != BiPed.DeathType.Stretch)
				{
					timeSlowdownStartingAtTime = Mathf.Max(timeSlowdownStartingAtTime, BiPed.Instance.unscaledTimeOfDeath);	
				}
			}
          	
			if (timeSlowdownStartingAtTime >= 0f)
			{
				float time = unscaledTime - timeSlowdownStartingAtTime;
				timeScale *= timeSlowdownCurve.Evaluate(time);
			}

            return timeScale;
        }
    }

	public float gameplayTimeScale
	{
		get
		{			
			if (HasPlayerStartedStepping && HasPlayerDied == false)
			{
				return incrementalSpeeds.GetClampedElementOrDefault(currentSpeedupIndex);
			}
			
			return 1f;
		}
	}

    public float desiredTimeScale
    {
		get
		{
		    if (menuState == MenuState.Paused)
		        return 0f;
			    
			float timeScale = 1f;


            if (lastPausedAtUnscaledTime > 0)
            {
                timeScale *= Mathf.InverseLerp(lastPausedAtUnscaledTime + 0.1f, lastPausedAtUnscaledTime + 0.5f, unscaledTime);
            }
            
			if (unscaledTime < stopTimeUntil)
			{
				timeScale = 0f;
			}
			else
			{
				if (HasPlayerDied == true)
				{
					if (BiPed.Instance.isReversingDeath)
					{
						timeSlowdownStartingAtTime = unscaledTime;

						var amt = Mathf.InverseLerp(0.75f, 1f, BiPed.Instance.amountThroughResurection) + Mathf.InverseLerp(0.25f, 0f, BiPed.Instance.amountThroughResurection);
						timeScale *= Mathf.Lerp(1f, 0.25f, amt);
					}
				}
				else
				{
					timeScale *= CheckSlowdownFromStretchedFeet();
				}
			
				timeScale *= this.gameplayTimeScale;
				timeScale *= this.slowdownEffectTimeScale;
			}
			
				
				
			return timeScale * debugTimeScale;
		}
    }

	public void StopTime(float forSeconds)
	{
		stopTimeUntil = Mathf.Max (stopTimeUntil,  unscaledTime + forSeconds);
		Time.timeScale = desiredTimeScale;
	}

	public float CheckSlowdownFromStretchedFeet()
	{	
		return 1f;

	}
	public int currentCostumeIndex
	{
		get
		{
			return Inventory.Instance.SelectedCharacter.Value;
		}
	}

	public static float GetDistanceForTimeHalf(float time)
	{
		time = Mathf.Clamp01(time);

		return time * time * time * time;
	}


	public static float GetDistanceForTimeHalfInverted(float time)
	{
		return (Utils.LinearInverse(GetDistanceForTimeHalf(Utils.LinearInverse(time))));
	}

	public static float GetDistanceForTime(float time)
	{
		if (time < 0.5f)
			return Mathf.Lerp(0f, 0.5f, GetDistanceForTimeHalf(Mathf.InverseLerp(0, 0.5f, time)));
		
		return Mathf.Lerp(1f, 0.5f, GetDistanceForTimeHalf(Mathf.InverseLerp(1, 0.5f, time)));
		
	}

	public void PlayerDied()
	{
		playerLastDiedAtTime = unscaledTime;
		
		
		int distanceReached = (int)(Inventory.Instance.DistanceReached);
			if (hasPassedTutorial)
			{
				Inventory.Instance.Games.Value++;
					Leaderboards.SubmitScore((int)Leaderboard.Scores, Score.Instance.score);
				Leaderboards.SubmitScore((int)Leaderboard.DistanceReached, distanceReached);
			}
		Analytics.CustomEvent ("gameOver", new Dictionary<string,object>{
			{"points",Score.effectiveScore},{"distance",distanceReached}});
		
		if (speedUpTextAnimator != null && speedUpTextAnimator.gameObject.activeSelf)
			speedUpTextAnimator.gameObject.SetActive(false);

		RandomSoundCollectionHelper.PlayNextSound(deathStingers, AudioMixerType.UI, 1f);
		
		youDied.SetActive(true);
		
		var posBorderThing = youDied.GetComponent<PositionInFrontOfCamera>();
		if (posBorderThing != null)
		{
		}
		
		mainMenuCameraZOffset = desiredMainMenuCameraZOffset;
			
		RealtimeScoreSharing.UpdateShareData ();
	
		mainButtons.ResetMenuButtons();
	}

	public float currentCameraLerpBetweenInGameAndMenu
	{
		get
		{
			return Utils.InverseLerpUnclamped(GetGameplayCameraPosition(BiPed.InstancePos, currentChosenCameraIndex).x,  preGameCameraPosition.x, MainCamera.InstancePos.x);
		}
	}

	public Vector3 tutorialCameraPosition
	{
		get
		{
			return GetGameplayCameraPosition(startCharacterOffset + -Vector3.forward * distanceReachedAtStartScene, 0);
		}
	}

	public Quaternion tutorialCameraRotation
	{
		get
		{
			return Quaternion.LookRotation(GetGameplayCameraLookat(Vector3.zero, 0) - GetGameplayCameraPosition(Vector3.zero, 0), Vector3.up) * gameplayRotationOffset;
		}
	}


	public Vector3 checkpointStartCameraPosition
	{
		get
		{
			return GetCurrentGameplayCameraPosition(startCharacterOffset);
		}
	}
	
	public Quaternion checkpointStartCameraRotation
	{
		get
		{
			return Quaternion.LookRotation(GetCurrentGameplayCameraLookat(startCharacterOffset) - GetCurrentGameplayCameraPosition(startCharacterOffset), Vector3.up) * gameplayRotationOffset;
		}
	}
	

	public Vector3 GetCurrentGameplayCameraPosition(Vector3 characterPos)
	{
		
		int chunkForPos = GetDistanceForWorldPosition(characterPos.z) / LengthPerChunk;
		var chunkIndex =levelChunks.GetGameplayCameraIndexForChunk(chunkForPos);
		var nextChunkIndex = levelChunks.GetGameplayCameraIndexForChunk(chunkForPos + 1);

		return Vector3.Lerp(GetGameplayCameraPosition(characterPos, chunkIndex), GetGameplayCameraPosition(characterPos, nextChunkIndex), Mathf.InverseLerp(0.2f, 0.95f, Utils.Mod(characterPos.z, LengthPerChunk)/LengthPerChunk));
	}
	public Vector3 GetCurrentGameplayCameraLookat(Vector3 characterPos)
	{
		
		int chunkForPos = GetDistanceForWorldPosition(characterPos.z) / LengthPerChunk;
		var chunkIndex =levelChunks.GetGameplayCameraIndexForChunk(chunkForPos);
		var nextChunkIndex = levelChunks.GetGameplayCameraIndexForChunk(chunkForPos + 1);

		return Vector3.Lerp(GetGameplayCameraLookat(characterPos, chunkIndex), GetGameplayCameraLookat(characterPos, nextChunkIndex), Mathf.InverseLerp(0.2f, 0.95f, Utils.Mod(characterPos.z, LengthPerChunk)/LengthPerChunk));
	}

	public Vector3 GetGameplayCameraPosition(Vector3 characterPos, int index)
	{
		return characterPos + (gameplayCameraPositions.GetClampedElementOrDefault(index) * cameraDistanceScale);
	}

	public Vector3 GetGameplayCameraLookat(Vector3 characterPos, int index)
	{
		Vector3 lookatPos = Vector3.up;


		if (aspectRatio > 1f)
		{
			lookatPos.z += 0.25f;
		}
		
		lookatPos += characterPos;

		return lookatPos;
	}

		public static bool loadThingsInstantly
		{
			get
			{
		return UnityEngine.Time.frameCount < 3;
			}
		}
		
		public int currentChosenCameraIndex
		{
			get
			{
				if (DebugOptions.ForcedCameraAngle >= 0)
				{
					return DebugOptions.ForcedCameraAngle;
				}
				else
				{
					return 0;
				}
			}
		}

		public int numGamesSinceStartup { get; private set; }
		
		public bool IsInStartupCamera
		{
			get
			{
				return m_IsInStartupCamera;
			}
			set
			{
				m_IsInStartupCamera = value;
			}
		}
		
		public bool IsDoingStartupOrTransitionOut
		{
			get
			{
				return (this.bootupAnimation != null) || IsInStartupCamera || startupCameraTransitionOutAmount < 1;
			}		
		}
		
		public Quaternion startupCameraRotation
		{
			get
			{
				return Quaternion.LookRotation(startupCameraLookDir) * startupCameraRotationOffset;
			}

		}

		float __mainMenuCameraZOffset;
		public float mainMenuCameraZOffset
		{
			get
			{
				return __mainMenuCameraZOffset;
			}
			private set
			{
				__mainMenuCameraZOffset = value;
			}
		}

		public float desiredMainMenuCameraZOffset
		{
			get
			{
				float belly = 0;
				
				if (BiPed.Instance != null)
				{
					belly = BiPed.Instance.bellyCenter.z;
				}
				
				var offset = Mathf.Max(0f, belly - preGameCameraLookat.z - startCharacterOffset.z);
				
				return offset;
			}

		}

		public Vector3 mainMenuCameraLookat
		{
			get
			{
				var preGameLookat = preGameCameraLookat;
				preGameLookat.z += mainMenuCameraZOffset;
				return preGameLookat;
			}
		}
		
		public Vector3 mainMenuCameraPosition
		{
			get
			{
				var preGamePos = preGameCameraPosition;
				preGamePos.z += mainMenuCameraZOffset;
				return preGamePos;
			}
		}

		public CameraState pauseMenuCameraState
		{
			get
			{
				CameraState camState = new CameraState();

				var gameplayLookAt = GetCurrentGameplayCameraLookat(BiPed.InstancePos);
				var gameplayPos = GetCurrentGameplayCameraPosition(BiPed.InstancePos);


				var characterLookAt = new Vector3(0, 1.5f, BiPed.InstancePos.z);
				
				if (BiPed.Instance != null && BiPed.Instance.head != null)
				{
				Vector3 offset = this.pauseMenuHeadCameraLookatOffset;
					
				offset.z *= Mathf.Max(aspectRatio, 1f);
					characterLookAt = BiPed.Instance.headCenter + offset;
				}
				
				camState.fov = defaultFieldOfView;
				camState.pos =  characterLookAt + new Vector3(pauseMenuHeadCameraPositionOffset.x, 
                    pauseMenuHeadCameraPositionOffset.y, 
					pauseMenuHeadCameraPositionOffset.z * Mathf.Sign(gameplayPos.z - gameplayLookAt.z));
				
				camState.rot = Quaternion.LookRotation(characterLookAt - camState.pos, Vector3.up);
				
				return camState;
			}
		}
	#endregion
    
	#region camera mover
		public void DesiredCameraPositioning(LagToTransform lagger, out Vector3 position, out Quaternion rotation, out float fieldOfView, out bool instantThisFrame)
		{
			var bipedInstance = BiPed.Instance;

			var playerPosition = BiPed.InstancePos;
			
			position = GetCurrentGameplayCameraPosition(playerPosition);
			
			
			Vector3 lookatPos = GetCurrentGameplayCameraLookat(playerPosition);
          
			Quaternion extraRotOffset = Quaternion.identity;
		
			float slowdown = 1;
			
			if (bipedInstance != null)
			{
				if (HasPlayerDied == true && !BiPed.Instance.isReversingDeath)
				{
                    if (bipedInstance.unscaledTimeSinceDeath > deathCamera.zoomOutAtTime)
                    {
                        slowdown = 0f;
                    }
				}
			}

				
			lookatPos = Vector3.Lerp(preGameCameraLookat, lookatPos, slowdown);
			position = Vector3.Lerp(preGameCameraPosition, position, slowdown);
			fieldOfView = defaultFieldOfView;
			
			instantThisFrame = false;

			Vector3 headHack = Vector3.zero;
			if (bipedInstance != null)
				headHack = bipedInstance.headCenter;
			
			lagger.m_drag = cameraDrag;
			lagger.m_acceleration = cameraAcceleration;


            var desiredRotationSlowdown = 0f;

			var lagAndLerpTweakSlowdown1 = Vector3.one * -10000;
			
			
			if (IsInStartupCamera)
			{
				instantThisFrame = true;
				
				position = startupCameraPosition;
				rotation = startupCameraRotation;
				return;
			}
			else if (IsPaused)
			{
				var state = pauseMenuCameraState;
				position = state.pos;
				rotation = state.rot;
				fieldOfView = state.fov;
				return;
			}
			
			
			
			else if (IsInLauncherSelect)
			{
			    position = launcherMachine.currentCameraPosition;
			    lookatPos = launcherMachine.currentCameraLookat;
			    lagger.m_drag = launcherMachine.currentCameraDrag;
			    lagger.m_acceleration = launcherMachine.currentCameraAcceleration;
			}
			else if (IsInSettings)
			{
			    
				extraRotOffset = settingsCameraRotationOffset;

				position = settingsCameraPositionOffset * cameraDistanceScale + Vector3.forward * mainMenuCameraZOffset;
				lookatPos = (settingsStuff.GetChild(0)).localPosition + Vector3.forward * mainMenuCameraZOffset;

				if (IsViewingCredits)
				{
					position = creditsCameraPositionOffset * cameraDistanceScale + Vector3.forward * mainMenuCameraZOffset;
					lookatPos += creditsCameraLookatOffset;
				}
			}
			else if (IsInCharacterSelect)
			{
				position = characterTurnTable.desiredCameraPosition;
				lookatPos = characterTurnTable.desiredCameraLookat;
			}
			else if (HasPlayerDied == true && !bipedInstance.isReversingDeath)
			{
				float timeSinceDeath = bipedInstance.unscaledTimeSinceDeath;

				if (!hasZoomedInOnFootYet)
				{
					hasZoomedInOnFootYet = true;
				}
				
				if (timeSinceDeath < deathCamera.zoomOutAtTime)
				{
					extraRotOffset = gameplayRotationOffset;

					
					if (bipedInstance.deathType == BiPed.DeathType.Crack || bipedInstance.deathType == BiPed.DeathType.Stretch)
					{
						fieldOfView = this.deathCamera.fieldOfView;
						lagAndLerpTweakSlowdown1 = bipedInstance.footThatCausedDeath.transform.position;
						lagAndLerpTweakSlowdown1.y = 1;
						
						lagger.m_drag = deathCamera.dragWhenZoomedIn;
						lagger.m_acceleration = deathCamera.accelerationWhenZoomedOut;
					}
					else if (bipedInstance.deathType == BiPed.DeathType.HitByCar)
					{
						lagAndLerpTweakSlowdown1 = bipedInstance.wasHitByCarAtPoint;
						
						lagger.m_drag = deathCamera.dragWhenZoomedIn;
						lagger.m_acceleration = deathCamera.accelerationWhenZoomedOut;
					}
					
					if (lagAndLerpTweakSlowdown1.x > -10000 && bipedInstance.deathType != BiPed.DeathType.Stretch)
					{
						lagAndLerpTweakSlowdown1 += Vector3.Scale(UnityEngine.Random.onUnitSphere, this.deathCamera.shakeSize) * Mathf.InverseLerp(this.deathCamera.shakeDoneAtTime, 0f, timeSinceDeath);
					}
					
					desiredRotationSlowdown = 0.5f;
				}
				else
				{
					lagger.m_drag = deathCamera.dragWhenZoomingOut;
					lagger.m_acceleration = deathCamera.accelerationWhenZoomingOut;

					lookatPos = mainMenuCameraLookat;
					position = mainMenuCameraPosition;
				}
			}
			else if (bipedInstance != null)
			{
				// is currently playing


				float heightSlowdown = Mathf.Lerp(0.5f, 0.9f, (float)(currentSpeedupIndex) / (float)(incrementalSpeeds.Length -1));
				
				if (HasPlayerStartedStepping == false)
					heightSlowdown = 0.1f;
				

				extraRotOffset = gameplayRotationOffset;

				var head = bipedInstance.head;

				
				if (head != null)
				{
					extraRotOffset *= Quaternion.Slerp(Quaternion.identity, Utils.RotationBetween(head.initialRotation, head.transform.rotation), heightSlowdown * 0.02f);
				
					lookatPos += (head.transform.position - (head.initialPosition + bipedInstance.averageFootPos)).ClampMagnitude(0.5f) * heightSlowdown * 0.5f;
				}

				float cameraStretchFixSlowdown = 0f;
				
				if (bipedInstance != null && bipedInstance.hasStretchedToFar)
				{
					cameraStretchFixSlowdown = 0.5f;
				}
				
				extraRotOffset = Quaternion.Slerp(Quaternion.identity, extraRotOffset, slowdown);
				
				
                if (cameraStretchFixSlowdown > 0f)
                {
                    extraRotOffset = Quaternion.Slerp(extraRotOffset, Quaternion.identity, cameraStretchFixSlowdown * 0.75f);
                    lookatPos = Vector3.Lerp(lookatPos, bipedInstance.endangeredFoot.center, cameraStretchFixSlowdown * 0.75f);
				
				    fieldOfView = Mathf.Lerp(fieldOfView, this.deathCamera.fieldOfView, cameraStretchFixSlowdown * 0.5f);
                }

				lagger.m_drag = Mathf.Pow(lagger.m_drag, 1 - heightSlowdown * 0.66f);
				lagger.m_acceleration *= Mathf.Pow(0.65f, heightSlowdown);
			}

			Quaternion lookRot = Quaternion.LookRotation(lookatPos - position, Vector3.up) * extraRotOffset;
			
			rotation = lookRot;
			

            if (lagAndLerpTweakSlowdown1.x > -10000 && desiredRotationSlowdown > 0)
            {
			
				
				var plane = new Plane(Vector3.left, lagAndLerpTweakSlowdown1);

                Ray ray = new Ray(position, lookRot * Vector3.forward);
                float d;
                if (plane.Raycast(ray, out d))
                {
                    Vector3 hit = ray.GetPoint(d);

                    position = position + (lagAndLerpTweakSlowdown1 - hit) * desiredRotationSlowdown;
                }
            }
			

			var cameraState = MainCamera.overrideCameraState;
			if (cameraState.IsValid && cameraState.drag >= 0f)
				{					
				position = cameraState.pos;
				rotation = cameraState.rot;
				fieldOfView = cameraState.fov;
				if (cameraState.drag > 0f)
				{
					lagger.m_drag = cameraState.drag;
				}
				else
				{
					instantThisFrame = true;
				}

				if (cameraState.acceleration > 0f)
				{
					lagger.m_acceleration = cameraState.acceleration;
				}
			}
            else if ((position - lagger.currPosition).magnitude > 100f)
            {
                instantThisFrame = true;
            }
        }
        
	#endregion
    void CameraTransformUpdated()
    {
        UpdatePositionInFrontOfCameraComponents();
        
        var pos = MainCamera.InstanceTransform.position;
        
        pos.y = (1 - levelBackAmount) *  roadHeight + 1/16f + LightingSettings.Instance.m_currentState.roadHeightOffset;
        skySphere.position = pos;
    }

    public void DesiredLogoPositioning(LagToTransform lagger, out Vector3 position, out Quaternion rotation, out float fieldOfView, out bool instantThisFrame)
    {
		rotation = Quaternion.Euler(0, 90, 0);
		
	    instantThisFrame = IsInStartupCamera;
	    lagger.m_acceleration = cameraMover.m_acceleration;
	    lagger.m_drag = cameraMover.m_drag;
	    
		if (IsInStartupCamera)
		{
			position = PositionInFrontOfCamera.GetPositionInFrontOfCamera(PositionInFrontOfCamera.GetCameraStateForType(PositionInFrontOfCamera.CameraType.StartupCamera), new Vector3(-1, 0, 0), true, false, false);
		}
		else
		{
			position = PositionInFrontOfCamera.GetPositionInFrontOfCamera(PositionInFrontOfCamera.GetCameraStateForType(PositionInFrontOfCamera.CameraType.CheckpointStart), new Vector3(-1, 0.55f, 0), true, false, true);
		    
		    if (hasPassedTutorial)
		    {
                var yOffset = 10f;

                if (HasPlayerStartedStepping || numGamesSinceStartup > 0 || inGameUpsellState != InGameUpsellState.None)
		        {
                    position.y = position.y + yOffset;
                    
                    lagger.m_drag = 0.8f;
                    lagger.m_acceleration = 1f;
                }
		        else if ((Utils.IsAbout(lagger.transform.localScale.x, 0, 0.001f) && Utils.IsAbout(lagger.transform.position.z, position.z,  0.001f) == false) || (IsInGameplay == false && IsPaused == false && IsDoingStartupOrTransitionOut == false))
				{
					instantThisFrame = true;
                    position.y = position.y + yOffset;
				    
                }
		    }
		}

		fieldOfView = 0;
	}
	void LogoTransformUpdated()
	{
		logoMover.transform.localScale = this.startupLogoScale;
		
		if (IsDoingStartupOrTransitionOut == false)
		{
			
			var pos = PositionInFrontOfCamera.GetPositionInFrontOfCamera(PositionInFrontOfCamera.GetCameraStateForType(PositionInFrontOfCamera.CameraType.CheckpointStart), new Vector3(-1, 0.55f, 0), true, false, true);
			logoMover.transform.localScale *= Mathf.InverseLerp(pos.y + 9, pos.y + 5, logoMover.transform.position.y);
		}
	}
    	
    	
    	void UpdatePositionInFrontOfCameraComponents()
    	{
    	    for (int i = 0; i < positionInFrontOfCameras.Count; i++)
			{
				positionInFrontOfCameras[i].UpdateTransform();
			}
    	}
    	
    	#endregion

		[Serializable]
		public struct DeathCamera
		{
			public float zoomOutAtTime;
			public float shakeDoneAtTime;
			public float fieldOfView;
			public Vector3 shakeSize;
			public float dragWhenZoomedIn;
			public float accelerationWhenZoomedOut;
			public float dragWhenZoomingOut;
			public float accelerationWhenZoomingOut;
			public float distanceFromHead;
			public Quaternion rotationOffset;
			public float rotationOffsetStartTime;
			public float rotationOffsetEndTime;
		}

		public enum Leaderboard
		{
			Scores = 0,
			DistanceReached = 1,
		}

		public enum Mode
		{
			ForScore = 0,
			ForPrize = 1,
		}
	}
