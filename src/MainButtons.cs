/*
 * Drives the end-of-run and main-menu buttons: fading named UI elements in and out, the revive
 * countdown, the upload canvas, and the rewarded-ad flow. Start wires each NamedUIElement to
 * static delegates found by name and builds a ButtonState list, which UpdateButtonStates animates
 * every unscaled frame before calling UpdateEndGameButtons. ResetMenuButtons picks which revive,
 * gift, ad and prize buttons this run offers and stores counters in Inventory. Ad playback is
 * asynchronous: WatchAd or WatchAdForRevive set flags, UpdateEndGameButtons starts the ad once the
 * buttons have animated out, and IncentivisedAdListener feeds the ad SDK's callbacks back into the
 * same flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing;

using UnityEngine;
using UnityEngine.UI;

public class MainButtons : MonoBehaviour
{
	public const float timeToScale = 0.5f;
	public const float timeItTakesToScaleOut = 0.2f;

	public const int coinsNeededForNextPrize = 100;
	/// <summary>
	/// Also the cost step in GetReviveCoinCostForScore, which adds this many coins per 50 points
	/// above coinsNeededForNextPrize.
	/// </summary>
	public const int coinsEarnedFromNextAd = 20;

	/// <summary>
	/// These delegate types are looked up by name in Start: an element's uiName plus the delegate
	/// type name, such as "ReviveMenu" + "ShouldBeVisible".
	/// </summary>
	public delegate void ButtonPressed();
	public delegate bool ShouldBeVisible();
	public delegate float MinimalVisibilityTime();
	public delegate float AnimationSpeed( bool shouldBeVisible );

	public AnimationCurve scaleCurveX;
	public AnimationCurve scaleCurveY;
	public AnimationCurve lookAtCameraCurve;
	public AnimationCurve positionOffsetCurve;

	public AnimationCurve uploadCanvasArcAmountCurve;

	public Transform mainMenuCanvas;

	/// <summary>
	/// Filled by reflection in Start when a NamedUIElement named "SetReminderMenu" has a visibility
	/// check and this field is still null.
	/// </summary>
	public ButtonState SetReminderMenuState;

	public ButtonState ReviveMenuState;
	/// <summary>
	/// Seconds left on the revive countdown; shouldShowReviveMenu is simply this being above zero.
	/// </summary>
	float reviveMenuTimer;
	float totalReviveCountDownTime = 5;

	public NumericCounter reviveMenuCounter;
	public Image reviveMenuRadialCounter;
	public FontRenderer reviveCost;

	public MeshButton watchAdButton;
	public MeshButton freeGiftButton;
	public MeshButton leaderboardButton;

	public FontRenderer timeTillFreeGiftText;
	public FontRenderer timeTillFreeGiftReminderText;
	public FontRenderer coinsToGoText;
	public FontRenderer coinsEarnedFromAdText;
	public FontRenderer coinsEarnedFromAdNumberText;
	public MeshButton winAPrizeButton;
	public MeshButton uploadButton;
	public RecordGameplay gameplayRecorder;

	public RectTransform uploadCanvas;
	public GameObject[] reviveFromCoinsObjects;
	public GameObject[] reviveFromVideoObjects;

	public DeliveryTruck deliveryTruck;

	public GameObject confettiPrefab;

	public RectTransform specialButtons;

	/// <summary>
	/// Set when an ad is requested; it hides the special and bottom buttons until both have
	/// animated out, then the ad is played and this is cleared.
	/// </summary>
	bool hideButtonsAndWatchAd;
	/// <summary>
	/// Set by WatchAdForRevive and consumed by the next ResetMenuButtons, which turns it into a
	/// revive ad request.
	/// </summary>
	bool watchAdAtEndOfGame;
	bool adWatchIsForRevive;
	bool __isWatchingAd;
	/// <summary>
	/// Coin balance at the last ResetMenuButtons, used to detect coins gained since then.
	/// </summary>
	int coinsAtMainMenuReset;
	bool hasWatchedAdSinceReset;
	/// <summary>
	/// Games left before ResetMenuButtons re-rolls which bottom buttons are shown; values of 1 or
	/// less force a re-roll on the next reset.
	/// </summary>
	int resetMenuButtonsInGames;
	bool delayBottomButtons;
	float uploadCanvasInAmount;
	/// <summary>
	/// Input state from the previous UpdateEndGameButtons call, so a press is only acted on when
	/// input goes from released to held.
	/// </summary>
	bool inputWasHeld;

	public RectTransform bottomButtons;

	/// <summary>
	/// Animation state for one named UI element: visibility runs from 0 (hidden) to 1 (shown) and
	/// drives scale, position offset and active state.
	/// </summary>
	public class ButtonState {
		public ShouldBeVisible visibilityCheck; 
		public MinimalVisibilityTime minimalVisibilityTimeCheck;
		public AnimationSpeed animationSpeedCheck;

		public float visibility;
		/// <summary>
		/// Unscaled time before which the element is kept visible even if its check returns false.
		/// </summary>
		public float ensureVisibleUntilTime;
		/// <summary>
		/// Local position captured while visible, used as the base for the disappearing offset.
		/// </summary>
		public Vector3 initialPosition;
		public bool hasSetInitialPosition;
		public Transform transform;
		public Vector3 defaultScale;

		public NamedUIElement namedUIElement;

		public Vector3 positionalOffsetWhenDissaperaing {
			get {
				if( namedUIElement != null ) {
					return namedUIElement.positionalOffsetWhenDissaperaing;
				} else {
					return Vector3.zero;
				}
			}
		}
	}
		
	public List<ButtonState> buttonTransforms = new List<ButtonState>();
	[NonSerialized] public List<NamedUIElement> namedUIElements = new List<NamedUIElement>();

	/// <summary>
	/// Starts far in the past so isWatchingAd's five-second window is not active at launch.
	/// </summary>
	float showedAdAtTime = -100f;

	/// <summary>
	/// Time of the next ad fetch; a zero-tick value means no fetch is scheduled.
	/// </summary>
	DateTime callFetchAtTime = new DateTime( 0 );

	/// <summary>
	/// Visibility units per second. Example: showing gives 1 / 0.5 = 2, so a fade-in takes 0.5 s;
	/// hiding gives 1 / 0.2 = 5, so a fade-out takes 0.2 s.
	/// </summary>
	public static float DefaultAnimationSpeed( bool shouldBeVisible )
	{
		return 1f / (shouldBeVisible ? timeToScale : timeItTakesToScaleOut);
	}
			
	/// <summary>
	/// Unscaled time of the last completed reward ad, or -1 when there is none since the last
	/// reset.
	/// </summary>
	static float earnedCoinAdCoinsAtTime = -1;

	public static MainButtons Instance { get { return Game.Instance.mainButtons; } }

	static Game game { get { return Game.Instance; } }
	/// <summary>
	/// Checks in priority order: the debug option wins, an active recording always returns false,
	/// then either modal menu darkens, and otherwise the upload canvas darkens only during gameplay
	/// while the menu canvas is live.
	/// </summary>
	public bool shouldDarkenWorld
	{
		get {
			if( DebugOptions.NoEndGameButtons && Game.Instance.currentCameraLerpBetweenInGameAndMenu > 0.5f ) {
				return true;
			}
			if( gameplayRecorder != null && gameplayRecorder.IsRecording ) {
				return false;
			}
			if( Utils.IsVisible( SetReminderMenuState ) ) {
				return true;
			}
			if( Utils.IsVisible( ReviveMenuState ) ) {
				return true;
			}
			return uploadCanvasInAmount > 0 && Game.Instance.menuState == MenuState.Gameplay && mainMenuCanvas.gameObject.activeInHierarchy;
		}
	}

	public bool isUploadCanvasFullyUp {
		get { return uploadCanvasInAmount >= 1 && shouldShowUploadCanvas; }
	}

	public void SkipReviveMenuPressed()
	{
		reviveMenuTimer = 0;
	}

	/// <summary>
	/// Taps on the revive menu cut one second off the countdown, but only once the menu is fully
	/// shown. With no countdown, a tap dismisses the upload canvas once it is more than half in;
	/// otherwise it reloads the scene, but only when the player is dead, the buttons are shown and
	/// the camera is almost at the menu.
	/// </summary>
	public void ContinueButtonPressed()
	{
		if( isWatchingAd || hideButtonsAndWatchAd ) {
			return;
		}
		if( reviveMenuTimer > 0 ) {
			if( ReviveMenuState != null && ReviveMenuState.visibility >= 1 ) {
				reviveMenuTimer--;
			}
		} else if( shouldShowUploadCanvas ) {
			if( uploadCanvasInAmount > 0.5f ) {
				shouldShowUploadCanvas = false;
				if( gameplayRecorder != null ) {
					gameplayRecorder.DontUpload();
				}
			}
		} else if( Game.Instance.HasPlayerDied && specialButtonsInAmount > 0.5f && bottomButtonsInAmount >= 1 && Game.Instance.timeSincePlayerLastDied > 0.4f && game.IsInGameplay && game.currentCameraLerpBetweenInGameAndMenu > 0.9f ) {
			game.ReloadScene();
		}
	}

	public bool shouldShowSetReminderMenu { get; set; }

	public void NoToSetReminder()
	{
		shouldShowSetReminderMenu = false;
	}

	public void YesToSetReminder()
	{
		shouldShowSetReminderMenu = false;
	}

	public void WinAPrizeButtonPressed()
	{
		Game.Instance.IsInLauncherSelect = true;
	}

	/// <summary>
	/// Shows the tutorial hint during gameplay while the player is under 22 distance units into the
	/// run, or while they have not started stepping 2.5 seconds after reset. Any upsell or death
	/// hides it.
	/// </summary>
	public static bool TutorialAnimationShouldBeVisible()
	{
		if( Game.Instance.inGameUpsellState != InGameUpsellState.None ) {
			return false;
		}
		if( OnesieUpsell.InAmount > 0 ) {
			return false;
		}
		if( Game.Instance.HasPlayerDied ) {
			return false;
		}
		if( game.IsInGameplay ) {
			if( Game.Instance.GetDistanceForWorldPosition( BiPed.InstancePos.z ) < 22 ) {
				return true;
			}
			if( !(Game.Instance.HasPlayerStartedStepping) && game.unscaledTimeSinceReset > 2.5f ) {
				return true;
			}
		}
		return false;
	}

	public static bool SetReminderMenuShouldBeVisible()
	{
		// Also hidden while 15 or more collected coins are still in flight.
		return Instance.shouldShowSetReminderMenu && Instance.mainMenuCanvas.gameObject.activeSelf && game.totalNumberOfTransientCollectedCoinEntities < 15;
	}

	public static bool ReviveMenuShouldBeVisible()
	{
		// A countdown that has not expired is still hidden once the player has been dead for 10
		// seconds or more.
		return Instance.shouldShowReviveMenu && game.HasPlayerDied && game.timeSincePlayerLastDied < 10;
	}

	public static bool ScoreShouldBeVisible()
	{
		return game.inGameUpsellState == InGameUpsellState.None;
	}

	/// <summary>
	/// So large that one frame of MoveTowards snaps this element fully in or out.
	/// </summary>
	public static float TapOnCharacterAnimationSpeed( bool shouldBeVisible )
	{
		return 10000;
	}

	public static bool NewBestShouldBeVisible()
	{
		return Score.Instance.shouldShowNewBest;
	}

	public static bool CoinsEarnedFromAdShouldBeVisible()
	{
		// True for 2 seconds of unscaled time after a reward ad finishes.
		return earnedCoinAdCoinsAtTime >= 0 && Game.unscaledTime - earnedCoinAdCoinsAtTime < 2;
	}

	public static bool UnpauseShouldBeVisible()
	{
		return Game.Instance.IsPaused;
	}

	public static bool PauseShouldBeVisible()
	{
		return Game.Instance.CanPause;
	}


	public void LeaderboardsPressed()
	{
		Leaderboards.ShowUI();
	}

	public void RestorePurchases()
	{
	}

	public void PrivacyPolicyPressed()
	{
		Application.OpenURL( "https://www.iubenda.com/privacy-policy/POLICY_ID" );
	}

	public void FollowOnTwitter( string handle )
	{
		if( handle == "example_dev_one" ) {
			Inventory.Instance.GetItem( "unlock.devone" ).Value = 1;
		}
		if( handle == "example_dev_two" ) {
			Inventory.Instance.GetItem( "unlock.devtwo" ).Value = 1;
		}
		Application.OpenURL( "https://twitter.com/" + handle );
	}

	public int currentReviveScoreCost { get { return GetReviveCoinCostForScore( Score.effectiveScore ); } }

	/// <summary>
	/// Integer division rounds the excess down. Example: score 250 gives max(0, 150) / 50 = 3, so
	/// 40 + 20 × 3 = 100 coins; score 120 gives 20 / 50 = 0, so the cost is 40.
	/// </summary>
	public int GetReviveCoinCostForScore( int score )
	{
		return 40 + coinsEarnedFromNextAd*(Mathf.Max( 0, score - coinsNeededForNextPrize )/50);
	}

	T GetDelegateWithName<T>( string prefixName ) where T : class
	{
		// Example: prefix "Unpause" with T = ShouldBeVisible looks up UnpauseShouldBeVisible on
		// this type.
		return Utils.GetStaticDelegateWithName<T>( GetType(), prefixName + typeof( T ).Name );
	}

	void Start()
	{
		// Bottom buttons start fully in.
		bottomButtonsInAmount = 1;

		if( uploadButton != null ) {
			uploadButton.icon = GlobalReferences.Instance.UIButtonAchievementIcon;
		}
		// Registers the callback for ad-state events before anything can request an ad.
		Heyzap.HZIncentivizedAd.SetDisplayListener( IncentivisedAdListener );
		 
		// First ad fetch is scheduled for five seconds after start.
		callFetchAtTime = UnbiasedTime.Now.AddSeconds( 5 );

		freeGiftButton.gameObject.SetActive( false );
		watchAdButton.gameObject.SetActive( false );
		winAPrizeButton.gameObject.SetActive( false );
	    
		foreach( var element in namedUIElements ) {
			var t = element.transform;
			string name = element.uiName;

			// A click handler is attached only when both a matching delegate and a MeshButton
			// exist.
			ButtonPressed pressed = GetDelegateWithName<ButtonPressed>( name );
			var meshButton = t.GetComponent<MeshButton>();
			if( pressed != null && meshButton != null ) {
				meshButton.onClick.AddListener( () => {
					pressed(); } );
			}
            
			// Only elements with a visibility check get a ButtonState, so elements without one are
			// never animated here.
			ShouldBeVisible visibilityCheck = GetDelegateWithName<ShouldBeVisible>( name );
			if( visibilityCheck != null || visibilityCheck != null ) {
				var button = new ButtonState();
				button.transform = t;
				button.defaultScale = button.transform.localScale;
				button.visibility = 0;
				button.visibilityCheck = visibilityCheck;
				button.minimalVisibilityTimeCheck = GetDelegateWithName<MinimalVisibilityTime>( name );
				button.animationSpeedCheck = GetDelegateWithName<AnimationSpeed>( name );
				button.namedUIElement = element;
                
				buttonTransforms.Add( button );
                
				// Links the new state to a public ButtonState field named uiName + "State", such
				// as ReviveMenuState, without overwriting a value already set.
				foreach( var fieldInfo in typeof( MainButtons ).GetFields() ) {
					if( fieldInfo.FieldType.Equals( typeof( ButtonState ) ) && fieldInfo.Name == name + "State" ) {
						if( fieldInfo.GetValue( this ) == null ) {
                            
							fieldInfo.SetValue( this, button );
						}
					}
				}
			}
		}
	    
		// A large dt moves every element straight to its target visibility, so nothing animates in
		// on the first frame.
		UpdateButtonStates( 100 );
	}

	public void UpdateUnscaled()
	{
		UpdateButtonStates( Game.unscaledDeltaTime );
	}

	public void UpdateButtonStates( float dt )
	{
		for( int i = 0; i < buttonTransforms.Count; i++ ) {
			var state = buttonTransforms[i];

			// The minimum-time rule can override the check. Example: with a minimum of 3 s, an
			// element that becomes visible from 0 at t = 10 stays visible until t = 13, even if
			// its check turns false earlier.
			var shouldBeVisible = state.visibilityCheck();

			float minimumTime = 0;
			if( state.minimalVisibilityTimeCheck != null ) {
				minimumTime = state.minimalVisibilityTimeCheck();
			}

			if( minimumTime > 0 ) {
				if( shouldBeVisible && state.visibility == 0 ) {
					state.ensureVisibleUntilTime = Game.unscaledTime + minimumTime;
				}
				if( Game.unscaledTime < state.ensureVisibleUntilTime ) {
					shouldBeVisible = true;
				}
			}

			float speed;
			if( state.animationSpeedCheck != null ) {
				speed = state.animationSpeedCheck( shouldBeVisible );
			} else {
				speed = DefaultAnimationSpeed( shouldBeVisible );
			}

            
			var previousVisibility = state.visibility;
			state.visibility = Mathf.MoveTowards(
				state.visibility,
				(shouldBeVisible ? 1 : 0),
				dt * speed );

			// Two fully visible frames in a row mean the element is at rest, so its current layout
			// position is captured again and no offset is applied.
			bool shouldResetInitialPosition = previousVisibility == 1 && state.visibility == 1;

			if( state.visibility > 0 ) {
				if( state.hasSetInitialPosition == false || shouldResetInitialPosition ) {
					state.hasSetInitialPosition = true;
					state.initialPosition = state.transform.localPosition;
				}
			}


			Vector3 scaleInAmount = GetScaleForInAmount( state.visibility );

			state.transform.localScale = Vector3.Scale( state.defaultScale, scaleInAmount );
			// While the element animates, it is moved away from its rest position by the offset,
			// scaled by positionOffsetCurve at 1 − visibility.
			if( state.hasSetInitialPosition && state.positionalOffsetWhenDissaperaing != Vector3.zero && shouldResetInitialPosition == false ) {
				state.transform.transform.localPosition = state.initialPosition + state.positionalOffsetWhenDissaperaing * positionOffsetCurve.Evaluate( 1 - state.visibility );
			}
			// Elements at zero visibility are deactivated, which also stops their rendering and
			// input.
			state.transform.gameObject.SetActive( state.visibility > 0 );
		}

		// Must run after the per-element loop so that Utils.IsVisible reads this frame's states
		// for the revive and reminder menus.
		UpdateEndGameButtons();
	}

	public float specialButtonsInAmount
	{
		get; private set;
	}

	public void UploadButtonPressed()
	{
		Social.ShowAchievementsUI();
	}

	/// <summary>
	/// Toggling the truck off then on restarts it, and the next reset is forced to re-roll the
	/// buttons.
	/// </summary>
	public void OpenFreeGift()
	{
		if( Inventory.CanOpenNextFreeGift ) {
			deliveryTruck.gameObject.SetActive( false );
			deliveryTruck.gameObject.SetActive( true );

			resetMenuButtonsInGames = 1;
		}
	}

	public void WatchAd()
	{
		// Only flags the request; the ad is played from UpdateEndGameButtons once the buttons are
		// gone.
		if( Heyzap.HZIncentivizedAd.IsAvailable() ) {
			hideButtonsAndWatchAd = true;
		}
	}

	public void PayForRevive()
	{
		// Coins are taken only if the revive actually starts.
		if( Inventory.Instance.Coins.Value >= currentReviveScoreCost ) {
			if( BiPed.Instance.StartRevive() ) {
				Inventory.Instance.Coins.Value -= currentReviveScoreCost;
			}
		}
	}

	public void WatchAdForRevive()
	{
		if( Game.Instance.HasPlayerDied && BiPed.Instance.StartRevive() ) {
			watchAdAtEndOfGame = true;		
		}
	}

	public bool isWatchingAd {
		get {
			// Stays true for 5 seconds after Show is called, covering the gap before the SDK
			// reports "show".
			return __isWatchingAd || (Game.unscaledTime - showedAdAtTime) < 5f;
		}
		private set {
			__isWatchingAd = value;
		}
	}

	public bool shouldMuteSoundForAd { get; private set; }

	/// <summary>
	/// Ads watched for a revive pay no coins. Otherwise they pay 20, or 40 with the coin doubler.
	/// The ad cooldown and seen counter are reset, and the next ResetMenuButtons re-rolls the
	/// buttons.
	/// </summary>
	void SuccessfullyWatchedAd()
	{
		int coinsThisAd = coinsEarnedFromNextAd;
		if( Game.CoinDoublerOwned ) {
			coinsThisAd *= 2;
		}
		if( adWatchIsForRevive ) {
			coinsThisAd = 0;
			adWatchIsForRevive = false;
		}
		Inventory.Instance.AdsWatched.Value++;
		Inventory.Instance.TimeOfLastAdWatch.TimeUntil = TimeSpan.FromSeconds( 0 );
		Inventory.Instance.WatchAdSeenCountSinceAvailable.Value = 0;

		watchAdButton.interactable = false;

		coinsEarnedFromAdText.numberToInsert = coinsThisAd;
		coinsEarnedFromAdText.translationKey = Strings.CoinsEarnedFromAd;

		// Confetti and coins appear 4 units in front of the camera.
		var position = MainCamera.InstanceTransform.TransformPoint( Vector3.forward * 4 );
		if( confettiPrefab != null ) {
			GameObject.Instantiate( confettiPrefab, position, Quaternion.identity );
		}

		earnedCoinAdCoinsAtTime = Game.unscaledTime;

		if( coinsThisAd > 0 ) {
			Game.Instance.AddCollectedCoin( position, Quaternion.identity, Coin.Destination.CoinCounter_MainMenu, coinsThisAd, 0.05f, false, false );
		} else {
			// With no coins, the timestamp is pushed 3 s back so the 2 s popup and the 2.25 s
			// button hiding are both already over. Example: t = 50 gives 47. The 0.01 floor keeps
			// it from reading as the -1 "unset" value.
			earnedCoinAdCoinsAtTime = Mathf.Max( 0.01f, earnedCoinAdCoinsAtTime - 3 );
		}

		specialButtonsInAmount = 0;
		specialButtons.gameObject.SetActive( false );

		coinsEarnedFromAdNumberText.numberToInsert = coinsThisAd;

		resetMenuButtonsInGames = 1;
	}

	/// <summary>
	/// The SDK state names set the watching flag, the mute flag and the next fetch time. A
	/// successful fetch delays the next fetch by 60 s, and a failed fetch retries after 10 s.
	/// </summary>
	void IncentivisedAdListener( string adState, string adTag )
	{
		if( adState.Equals( "incentivized_result_complete" ) ) {
			SuccessfullyWatchedAd();
		}
		if( adState.Equals( "show" ) ) {
			isWatchingAd = true;
		}
		if( adState.Equals( "failed" ) ) {
			isWatchingAd = false;
		}
		if( adState.Equals( "hide" ) ) {
			isWatchingAd = false;
		}
		if( adState.Equals( "available" ) ) {
			callFetchAtTime = UnbiasedTime.Now.AddSeconds( 60 );
		}
		if( adState.Equals("fetch_failed") ) {
			callFetchAtTime = UnbiasedTime.Now.AddSeconds( 10 );
		}


		if( adState.Equals( "audio_starting" ) ) {
			shouldMuteSoundForAd = true;
		}
		if( adState.Equals( "audio_finished" ) ) {
			shouldMuteSoundForAd = false;
		}
	}


	void PlayRewardedAd()
	{
		if( adIsReady ) {
			callFetchAtTime = UnbiasedTime.Now.AddSeconds( 60 );
			showedAdAtTime = Game.unscaledTime;
			Heyzap.HZIncentivizedAd.Show();
		}
	}

	/// <summary>
	/// Coins still flying to the counter are not yet counted as displayed.
	/// </summary>
	int displayedCoins { get { return Inventory.Instance.Coins.Value - game.transientCollectedCoinValue; } }
	int coinsShort { get { return MainButtons.coinsNeededForNextPrize - displayedCoins; } }

	bool adIsReady { get {
			return Heyzap.HZIncentivizedAd.IsAvailable();
		} }

	public bool shouldShowUploadCanvas { get; private set; }

	public bool shouldShowReviveMenu {
		get { return reviveMenuTimer > 0; }
		set {
			// Turning it on restarts the countdown at the full duration.
			reviveMenuTimer = value ? totalReviveCountDownTime : 0;
		}
	}


	/// <summary>
	/// Runs at the end of a run and decides what the menu offers next. In order it decides the
	/// revive offer, a pending revive ad, the upload canvas, then the gift, ad and prize buttons,
	/// and finally whether the bottom buttons are delayed.
	/// </summary>
	public void ResetMenuButtons()
	{
		var inventory = Inventory.Instance;

		// The first time the revive option is offered, and the next, the countdown is 8 s; once it
		// has been offered more than once, it is 5 s.
		totalReviveCountDownTime = 8;
		if( inventory.ReviveOptionShowCount.Value > 1 ) {
			totalReviveCountDownTime = 5;
		}

		adWatchIsForRevive = false;
	    
		delayBottomButtons = false;
		shouldShowUploadCanvas = false;
		shouldShowReviveMenu = false;

		inventory.GamesSinceShowedUploadCanvas.Value += 1;
	    
		coinsAtMainMenuReset = inventory.Coins.Value;
		earnedCoinAdCoinsAtTime = -1;

		bool enoughCoins = coinsAtMainMenuReset >= MainButtons.coinsNeededForNextPrize;
		// A free gift stops counting as openable after it has been shown twice since it became
		// available.
		bool canOpenFreeGift = Inventory.CanOpenNextFreeGift && inventory.FreeGiftSeenCountSinceAvaiable.Value < 2;
		// Unless re-rolled below, each button keeps the state it had last run.
		bool showFreeGift = freeGiftButton.gameObject.activeSelf;
		bool showWatchAd = watchAdButton.gameObject.activeSelf;
		bool showWinAPrize = winAPrizeButton.gameObject.activeSelf;
		// Ads are offered only when an ad is loaded, more than 2.5 minutes have passed since the
		// last one, and the player has bought a prize at least once.
		bool canWatchAd = adIsReady && inventory.TimeOfLastAdWatch.TimeSince > TimeSpan.FromMinutes( 2.5 ) && inventory.WinAPrizePurchaseCount > 0;

		bool shouldShowReviveOption = false;

		if( BiPed.Instance.numberOfRevives == 0 ) {
			inventory.BestScoreWithoutRevive.SetMax( Score.effectiveScore );
		}

		if( Score.effectiveScore < inventory.BestScore.Value && BiPed.Instance.numberOfRevives == 0 && inventory.DistanceReached.Value > 80 && 
			(inventory.BestScore.Value > 50 || (inventory.BestScore.Value > 20 && inventory.Games.Value > 20))) {
			// only show if the player has not reached their highscore, and hasn't revived before this run
			int gamesSinceReviveShown = Inventory.Instance.Games.Value - Inventory.Instance.LastShowedReviveOptionAtGameCount.Value;

			float showCountScalar = 1;
			if( Inventory.Instance.ReviveOptionShowCount.Value >= 5 ) {
				// After five offers, the offer chance shrinks with low use. Example: 2 revives
				// used over 10 offers gives (2 + 3) / 10 + 0.25 = 0.75, so the third rule below
				// fires with chance 1.2 × 0.75 = 0.9.
				showCountScalar = Mathf.Clamp( Mathf.Max( inventory.RevivesUsed.Value + 3f ) / inventory.ReviveOptionShowCount.Value + 0.25f, 0.5f, 1f ); 
			}

			var gamesSinceLastCheckpoint = Inventory.Instance.Games.Value - Inventory.Instance.GamesTotalWhenReachedLastCheckpoint.Value;
			if( Score.effectiveScore > 4 && gamesSinceLastCheckpoint >= 10 && UnityEngine.Random.value < 0.5f*showCountScalar && gamesSinceReviveShown > 4 ) {
				shouldShowReviveOption = true;
			}
			if( Score.effectiveScore >= 25 && Score.effectiveScore > inventory.BestScoreWithoutRevive.Value * 0.50f && UnityEngine.Random.value < 0.6f*showCountScalar && gamesSinceReviveShown > 2 ) {
				shouldShowReviveOption = true;
			}
			if( Score.effectiveScore >= 100 && Score.effectiveScore > inventory.BestScoreWithoutRevive.Value * 0.65f && UnityEngine.Random.value < 1.2f*showCountScalar ) {
				shouldShowReviveOption = true;
			}
		}

		if( DebugOptions.ForceAlwaysShowReviveOption ) {
			shouldShowReviveOption = true;
		}

		if( watchAdAtEndOfGame ) {
			shouldShowReviveOption = false; // don't show revive if they've died on themselves and tapped watch ad
			canWatchAd = false;
			showWatchAd = false;
			adWatchIsForRevive = true;
			hideButtonsAndWatchAd = true;
			watchAdAtEndOfGame = false;
		}
    
		// The menu is offered only before the first revive of this run.
		if( shouldShowReviveOption && BiPed.Instance.numberOfRevives == 0 ) {
			bool canShowCoins = Inventory.Instance.Coins.Value >= currentReviveScoreCost;
			bool canShowVideo = this.adIsReady && Inventory.Instance.TimeOfLastAdWatch.TimeSince > TimeSpan.FromMinutes( 1.5 );
			// When both options are possible, about 16.6% of the time the video option is hidden,
			// about 16.4% of the time the coin option is hidden, and otherwise both are shown.
			if( canShowVideo && canShowCoins ) {
				float value = UnityEngine.Random.value;
				if( value < 0.166f ) {
					canShowVideo = false;
				} else if( value < 0.33f ) {
					canShowCoins = false;
				}
			}

			shouldShowReviveMenu = canShowCoins || canShowVideo;
			if( shouldShowReviveMenu ) {
				inventory.ReviveOptionShowCount.Value += 1;
				inventory.LastShowedReviveOptionAtGameCount.Value = Inventory.Instance.Games.Value;

				// Seeds the counter with the full countdown so the first tick in
				// UpdateEndGameButtons does not play the countdown sound.
				reviveMenuCounter.customDesiredValue = reviveMenuTimer;
				reviveMenuCounter.Reset();

				foreach( var coinObject in reviveFromCoinsObjects ) {
					coinObject.SetActive( canShowCoins );
				}
				foreach( var videoObject in reviveFromVideoObjects ) {
					videoObject.SetActive( canShowVideo );
				}

				reviveCost.SetActualText( currentReviveScoreCost.ToString() );
			} 
		}

		if( shouldShowReviveMenu == false && gameplayRecorder.IsRecording ) {
			if( Score.Instance.isNewBest && inventory.GamesSinceShowedUploadCanvas.Value > 5 ) {
				shouldShowUploadCanvas = true;
			}
			
			if( inventory.GamesSinceShowedUploadCanvas.Value > 40 && 
				Mathf.InverseLerp( 0, Mathf.Max( 50, inventory.BestScore.Value ), 
					Score.Instance.score + (inventory.GamesSinceShowedUploadCanvas.Value - 40) ) > 0.75f ) {
				shouldShowUploadCanvas = true;
			}
			
			if( DebugOptions.NoEndGameButtons || shouldShowReviveMenu ) {
				shouldShowUploadCanvas = false;
			}
		} 
		shouldShowUploadCanvas = false;
	    
		if( shouldShowUploadCanvas == false && shouldShowReviveMenu == false ) {

			if( enoughCoins && inventory.WinAPrizeSeenCountSinceAvaiable.Value == 0 ) {
				showWinAPrize = true;
			}
	    
			// Buttons are re-rolled every third reset, or sooner after a gift or ad sets the
			// counter to 1.
			resetMenuButtonsInGames--;
			if( resetMenuButtonsInGames <= 0 ) {
				resetMenuButtonsInGames = 3;
		    
				showWatchAd = false;
				showFreeGift = false;
				showWinAPrize = false;
		    
				if( enoughCoins && inventory.WinAPrizeSeenCountSinceAvaiable.Value < 4 ) {
					showWinAPrize = true;
				}
				// A gift that can be opened, or a player who has never opened one, always gets the
				// gift slot; it is shown only after six games.
				if( canOpenFreeGift || inventory.GiftsOpened == 0 ) {
					showFreeGift = inventory.Games > 6;
					showWatchAd = false;
				} else if( canWatchAd && inventory.WatchAdSeenCountSinceAvailable.Value < 2 ) {
					showWatchAd = true;

					int coinsRequired = MainButtons.coinsNeededForNextPrize - coinsAtMainMenuReset;
					if( coinsRequired > 5 && coinsRequired <= 25 ) {
						showWinAPrize = true;
					}
				} else {
					// Random fallback. The prize chance is the square root of prob when the player
					// has enough coins: 0.333 becomes about 0.577, and 0.5 becomes about 0.707. If
					// every roll fails, one button is still forced on.
					float prob = canWatchAd ? 0.333f : 0.5f;

					showWatchAd |= canWatchAd && UnityEngine.Random.value < prob;
					showFreeGift |= UnityEngine.Random.value < prob;

					var winAPrizeProb = prob;
					if( enoughCoins ) {
						winAPrizeProb = Mathf.Pow( winAPrizeProb, 0.5f );
					}

					showWinAPrize |= UnityEngine.Random.value < winAPrizeProb;

					if( enoughCoins && inventory.WinAPrizeSeenCountSinceAvaiable.Value < 4 ) {
						showWinAPrize = true;
					}

					if( showWatchAd == false && showFreeGift == false && showWinAPrize == false ) {
						if( enoughCoins ) {
							showWinAPrize = true;
						} else {
							showFreeGift = true;
						}
					}
				}
			}
	    
			if( DebugOptions.NoEndGameButtons ) {
				showWinAPrize = false;
				showWatchAd = false;
				showFreeGift = false;
			}

			if( enoughCoins && showWinAPrize ) {
				inventory.WinAPrizeSeenCountSinceAvaiable.Value += 1;
			}
			if( Inventory.CanOpenNextFreeGift && showFreeGift ) {
				if( inventory.FreeGiftSeenCountSinceAvaiable.Value == 0 ) {
					// The first time a gift or ad appears since it became available, the bottom
					// buttons wait until the player has been dead for 2 s, drawing attention to
					// it.
					delayBottomButtons = true;
				}
				inventory.FreeGiftSeenCountSinceAvaiable.Value += 1;
			}
			if( showWatchAd ) {
				if( inventory.WatchAdSeenCountSinceAvailable.Value == 0 ) {
					delayBottomButtons = true;
				}
				inventory.WatchAdSeenCountSinceAvailable.Value += 1;
			}
		}

		if( shouldShowUploadCanvas ) {
			inventory.GamesSinceShowedUploadCanvas.Value = 0;

			if( gameplayRecorder != null ) {
				gameplayRecorder.m_saveWhenRecordingHasStopped = true;
			}
			uploadCanvasInAmount = 0;
			specialButtonsInAmount = 0;
			delayBottomButtons = true;
		} else {
			uploadCanvasInAmount = 0;
			specialButtonsInAmount = 11;
		}

		freeGiftButton.gameObject.SetActive( showFreeGift );
		watchAdButton.gameObject.SetActive( showWatchAd );
		winAPrizeButton.gameObject.SetActive( showWinAPrize );

		watchAdButton.interactable = true;

		// Moves the truck to the depth of the menu camera's look-at point.
		deliveryTruck.transform.position = UnityEngine.Vector3.forward * game.mainMenuCameraLookat.z;
	    
		if( delayBottomButtons ) {
			bottomButtonsInAmount = 0;
		} else {
			bottomButtonsInAmount = 1;
		}
	    
		watchAdAtEndOfGame = false;
	}

	public float bottomButtonsInAmount { get; private set; }

	/// <summary>
	/// Runs every frame after the button states. It advances the revive countdown and ad fetch
	/// timer, handles tap-to-continue, animates the special buttons, bottom buttons and upload
	/// canvas, and starts a requested ad once both button groups are fully hidden.
	/// </summary>
	void UpdateEndGameButtons()
	{
		// Where the camera's x lies between the menu canvas x and the pre-game camera x, left
		// unclamped. The thresholds below (0.9, 0.96, 0.99) gate actions on the camera transition.
		float inAmount = Utils.InverseLerpUnclamped(
			mainMenuCanvas.position.x,
			Game.Instance.preGameCameraPosition.x,
			MainCamera.InstancePos.x );

		bool inputIsHeld = game.IsInputHeld;

		if( reviveMenuTimer > 0 ) {
			// The countdown pauses until the camera has nearly finished moving.
			if( inAmount > 0.9f ) {
				reviveMenuTimer -= Game.unscaledDeltaTime;
			}
		} else {
			reviveMenuTimer = 0;
		}
		if( reviveMenuCounter != null && reviveMenuTimer > 0 ) {
			// Shows whole seconds rounded up, never below 1, and plays a tick only when the shown
			// number drops. Example: a timer at 4.3 shows 5.
			int ceil = Mathf.Max( 1, Utils.CeilToInt( reviveMenuTimer ) );
			int oldCeil = Utils.RoundToInt( reviveMenuCounter.customDesiredValue );
			if( ceil != oldCeil ) {
				reviveMenuCounter.customDesiredValue = ceil;

				if( ceil < oldCeil ) {
					// not first update.
					Utils.PlayUI( GlobalReferences.Instance.reviveCountDownSound, 0.3f );
				}
			}
		}

		if( reviveMenuRadialCounter != null && reviveMenuTimer > 0 ) {
			reviveMenuRadialCounter.fillAmount = Mathf.Clamp01( reviveMenuTimer/totalReviveCountDownTime );
		}

		// After a fetch, the next is scheduled 45 s later unless an SDK callback reschedules it
		// sooner.
		if( callFetchAtTime.Ticks > 0 && UnbiasedTime.Now > callFetchAtTime ) {
			callFetchAtTime = UnbiasedTime.Now.AddSeconds( 45 );
			Heyzap.HZIncentivizedAd.Fetch();
		}

		bool hideGameplayElements = false;
		// Acts only on the frame the input becomes held, so holding does not repeat continue
		// presses.
		if( inputWasHeld != inputIsHeld ) {
			if( inputIsHeld && Game.Instance.HasPlayerDied && inAmount > 0.96f ) {
				ContinueButtonPressed();
			}
		}

		if( game.transitionBackTotal > 0.99f ) {
			hideGameplayElements = true;
			inAmount = 0;
		}

		if( game.HasPlayerStartedStepping == false ) {
			hideGameplayElements = true;
		}

		if( hideGameplayElements && deliveryTruck.gameObject.activeSelf ) {
			deliveryTruck.gameObject.SetActive( false );
		}


		if( MainCamera.overrideCameraState.IsValid ) {
			inAmount = 0;
		}

		bool canvasActive = inAmount > 0 && Utils.IsAbout( game.settingsMenuAmount, 1, 0.001f ) == false;
        

		bool shouldShowSpecialButtons = inAmount > 0 && game.HasPlayerDied && game.IsInGameplay;
		bool shouldShowBottomButtons = true;

		// The buttons stay hidden while an ad is pending or playing, and for 2.25 s after a reward
		// ad, just past the 2 s coins popup.
		if( hideButtonsAndWatchAd || isWatchingAd ||
			(earnedCoinAdCoinsAtTime >= 0 && Game.unscaledTime - earnedCoinAdCoinsAtTime < 2.25f) ) {
			shouldShowSpecialButtons = false;
			shouldShowBottomButtons = false;
		}

		if( delayBottomButtons ) {
			if( shouldShowUploadCanvas && (gameplayRecorder.HasSaved == false) )
				shouldShowBottomButtons = false;

			if(BiPed.ActiveDeadInstance == null ||  BiPed.ActiveDeadInstance.unscaledTimeSinceDeath < 2) {
				shouldShowBottomButtons = false;
			}
		}

		if( shouldShowUploadCanvas ) {
			shouldShowSpecialButtons = false;
		}

		if( shouldShowSetReminderMenu || Utils.IsVisible( SetReminderMenuState ) ) {
			shouldShowSpecialButtons = false;
			shouldShowBottomButtons = false;
		}
        
		// An open revive menu hides both groups at once, with no animation.
		if( Utils.IsVisible( ReviveMenuState ) ) {
			shouldShowSpecialButtons = false;
			shouldShowBottomButtons = false;
			specialButtonsInAmount = 0;
			bottomButtonsInAmount = 0;
		}

		var dt = Game.unscaledDeltaTime * 2;
         
		uploadCanvasInAmount = Utils.MoveUnilateralTowards( uploadCanvasInAmount, 
			shouldShowUploadCanvas  && specialButtonsInAmount < 0.1f && gameplayRecorder.IsRecording == false, dt*2, dt*2 );
		 
		if( uploadCanvasInAmount > 0 ) {
			shouldShowSpecialButtons = false;
		}

		float canvasSpeed = dt;
		// When the canvas switches on or off, the groups move at a very high speed so they snap to
		// place.
		if( mainMenuCanvas.gameObject.activeSelf != canvasActive ) {
			mainMenuCanvas.gameObject.SetActive( canvasActive );
			canvasSpeed = 100;
		}

		specialButtonsInAmount = Utils.MoveUnilateralTowards( specialButtonsInAmount, shouldShowSpecialButtons, canvasSpeed*2, canvasSpeed*4 );
		bottomButtonsInAmount = Utils.MoveUnilateralTowards( bottomButtonsInAmount, shouldShowBottomButtons, canvasSpeed*2, canvasSpeed*4 );

		uploadButton.flashInvertColours = shouldShowUploadCanvas;

		float yScale = scaleCurveY.Evaluate( specialButtonsInAmount );

		specialButtons.gameObject.SetActive( yScale > 0 );
		specialButtons.localScale = new Vector3( 1, yScale, 1 );
        
		if( uploadCanvas != null ) {
			Vector2 uploadSize = new Vector2( 10, 10.75f );
			Vector2 uploadCanvasAnchor = new Vector2( 0.5f, 1f );
			Vector2 uploadCanvasOffset = new Vector2( 0, -uploadSize.y * 0.5f - 3 );

			Vector2 uploadCanvasAnchorOut = new Vector2( 0.5f, 0f );
			Vector2 uploadCanvasOffsetOut = new Vector2( -4f, 1.5f );

			float uploadInAmount = uploadCanvasArcAmountCurve.Evaluate( uploadCanvasInAmount );
			// The canvas travels along a quarter-circle arc. As uploadInAmount goes from 0 to 1,
			// the sine term moves the anchor y from 0 (bottom) to 1 (top), and the offset y from
			// 1.5 to −10.75 × 0.5 − 3 = −8.375.
			Vector2 anchorArcAmount = new Vector2( Utils.LinearInverse( Mathf.Cos( uploadInAmount * Mathf.PI * 0.5f ) ), Mathf.Sin( uploadInAmount * Mathf.PI * 0.5f ) );

			Vector2 uploadCanvasAnchorAdjusted = new Vector2(
				                                     Mathf.LerpUnclamped( uploadCanvasAnchorOut.x, uploadCanvasAnchor.x, anchorArcAmount.x ),
				                                     Mathf.LerpUnclamped( uploadCanvasAnchorOut.y, uploadCanvasAnchor.y, anchorArcAmount.y ) );
			Vector2 uploadCanvasOffsetAdjusted = new Vector2(
				                                     Mathf.LerpUnclamped( uploadCanvasOffsetOut.x, uploadCanvasOffset.x, anchorArcAmount.x ),
				                                     Mathf.LerpUnclamped( uploadCanvasOffsetOut.y, uploadCanvasOffset.y, anchorArcAmount.y ) );
           
			uploadCanvas.anchorMin = uploadCanvasAnchorAdjusted;
			uploadCanvas.anchorMax = uploadCanvasAnchorAdjusted;
			uploadCanvas.offsetMin = uploadCanvasOffsetAdjusted - uploadSize*0.5f;
			uploadCanvas.offsetMax = uploadCanvasOffsetAdjusted + uploadSize*0.5f;

			uploadCanvas.localScale = new Vector3( 
				scaleCurveX.Evaluate( uploadCanvasInAmount ),
				scaleCurveY.Evaluate( uploadCanvasInAmount ), 
				uploadCanvasInAmount );
			
			uploadCanvas.gameObject.SetActive( uploadCanvasInAmount > 0f );
		}

		for( int i = bottomButtons.childCount - 1; i >= 0; i-- ) {
			Transform child = bottomButtons.GetChild( i );
			// Staggers the bottom buttons by distance from the centre. Example: a child at x = 0
			// animates over in-amount 0 to 0.75, and one at the right edge over 0.25 to 1.0.
			float delay = Mathf.InverseLerp( 0, bottomButtons.rect.xMax, Utils.Abs( child.localPosition.x ) ) * 0.25f;

            
			float currentInAmount = Mathf.InverseLerp( delay, delay + 0.75f, bottomButtonsInAmount );
            
			if( shouldShowUploadCanvas && child == uploadButton.transform ) {
				currentInAmount = 1;
			}
            
			if( DebugOptions.NoEndGameButtons ) {
				currentInAmount = 0;
			}

			child.gameObject.SetActive( currentInAmount > 0 );
			// As currentInAmount drops, the child slides further down.
			Utils.SetLocalYPosition( child, -Game.GetDistanceForTime( 1 - currentInAmount )*5 );
		}

		// The rewarded ad plays only after both button groups are fully out and the camera has
		// arrived, then the request flag is cleared so it plays once.
		if( hideButtonsAndWatchAd && specialButtonsInAmount == 0 && bottomButtonsInAmount == 0 && inAmount > 0.99f ) {
			hideButtonsAndWatchAd = false;
			PlayRewardedAd();
		}

		if( mainMenuCanvas.gameObject.activeInHierarchy && DebugOptions.NoEndGameButtons == false ) {

			if( leaderboardButton != null )
				leaderboardButton.interactable = Leaderboards.IsAuthenticated;
			
			if( uploadButton != null ) {
				uploadButton.interactable = Leaderboards.IsAuthenticated;
			}
	        
			if( freeGiftButton != null ) {
				if( Inventory.CanOpenNextFreeGift ) {
					// Once a gift can be opened, the gift button is forced visible even if this
					// run's roll hid it.
					freeGiftButton.gameObject.SetActive( true );
				}
				freeGiftButton.interactable = Inventory.CanOpenNextFreeGift ;

				if( freeGiftButton.interactable == false && timeTillFreeGiftText != null )
					timeTillFreeGiftText.SetActualText( Strings.SpecialDeliveryReadyIn.Formated( Utils.FormattedTimeString( Inventory.Instance.TimeOfNextFreeGift.TimeUntil ) ) );
			}

			if( winAPrizeButton != null ) {
				winAPrizeButton.interactable = Inventory.Instance.Coins >= MainButtons.coinsNeededForNextPrize;
				// Coins gained since the reset bring the prize button back into view.
				if( Inventory.Instance.Coins.Value > coinsAtMainMenuReset && winAPrizeButton.gameObject.activeSelf == false ) {
					winAPrizeButton.gameObject.SetActive( true );
				}
				if( coinsToGoText != null )
					coinsToGoText.numberToInsert = coinsShort;
			}
		}

		if( timeTillFreeGiftReminderText != null && timeTillFreeGiftReminderText.gameObject.activeInHierarchy )
			timeTillFreeGiftReminderText.SetActualText( Strings.SpecialDeliveryReadyIn.Formated( Utils.FormattedTimeString( Inventory.Instance.TimeOfNextFreeGift.TimeUntil ) ) );

		// Stored last so the next frame can detect a new press.
		inputWasHeld = inputIsHeld;
	}

	public Vector3 GetScaleForInAmount( float inAmount )
	{
		var scaleInAmount = Vector3.zero;

		scaleInAmount.x = scaleCurveX.Evaluate( inAmount );
		scaleInAmount.y = scaleCurveY.Evaluate( inAmount );
		// The z scale deliberately reuses the X curve.
		scaleInAmount.z = scaleCurveX.Evaluate( inAmount );

		return scaleInAmount;
	}
}
