/*
 * Drives the free-gift delivery crate on the menu. OnEnable resets the crate's child rigidbodies
 * to kinematic at their local origin, fills in the coin text, clears cars and moves a corpse lying
 * in the delivery area. ExplodeCrate releases and pushes the pieces. AwardCoins grants the gift,
 * schedules the next one and may request the reminder menu. Update then latches
 * hasZoomedOutCompletely, which zoomedInAmount depends on.
 */
using System;
using UnityEngine;

public class DeliveryTruck : MonoBehaviour
{
	public Transform explosionPos;
	public Transform coinSpawnPos;
	public FontRenderer coinsEarnedText;
	public float explosionForce = 3f;
	public float explosionForceTop = 10f;
	public float explosionRadius = 2f;
	public float explosionTopBackPush = 0.5f;

	/// <summary>
	/// A value of -1 means no coins have been awarded since the last enable; Update starts watching
	/// the zoom only after AwardCoins sets this value.
	/// </summary>
	private float awardedCoinsAtTime = -1f;
	private bool hasAttemptedRegisterForNotifications;

	public Transform noPlayerBounds;
	public float shadowDistanceWhenZoomedIn;
	private bool hasZoomedOutCompletely;

	public RandomSoundCollection crateCollisionSounds;

	void Start()
	{
	}

	public float zoomedInAmount
	{
		get
		{
			if( isActiveAndEnabled && !hasZoomedOutCompletely )
			{
				// Gives 0 at the pre-game camera x and 1 at x = 4, clamped, and drops to 0 for
				// good once zoom-out has latched.
				return Mathf.InverseLerp( Game.Instance.preGameCameraPosition.x, 4f, MainCamera.InstancePos.x );
			}

			return 0f;
		}
	}

	void Update()
	{
		RandomSoundCollectionHelper.PreloadNextClip( crateCollisionSounds );
		if( !hasZoomedOutCompletely && awardedCoinsAtTime >= 0f )
		{
			// Once this flag is latched true, zoomedInAmount stays at 0 until OnEnable or
			// OnDisable clears it.
			if( Game.Instance.menuState == MenuState.Gameplay || zoomedInAmount < 0.001f )
			{
				hasZoomedOutCompletely = true;
			}
		}
	}

	void OnDisable()
	{
		hasZoomedOutCompletely = false;
	}

	void OnEnable()
	{
		hasZoomedOutCompletely = false;
		awardedCoinsAtTime = -1f;

		Rigidbody[] rigidbodies = GetComponentsInChildren<Rigidbody>();

		foreach( var body in rigidbodies )
		{
			body.isKinematic = true;

			body.transform.localPosition = Vector3.zero;
			body.transform.localRotation = Quaternion.identity;
		}

		if( coinsEarnedText != null )
		{
			coinsEarnedText.numberToInsert = Inventory.Instance.CoinsToAwardNextGift.Value * ( Game.CoinDoublerOwned ? 2 : 1 );
		}

		Car.RemoveAllCars();

		if( BiPed.ActiveDeadInstance != null )
		{
			BiPed.ActiveDeadInstance.DontPlayImpactSoundsForUnscaledTime( 2f );

			//
			//  Fall in front of delivery guy
			//
			if( Physics.CheckBox( noPlayerBounds.position, noPlayerBounds.localScale * 0.5f, Quaternion.identity, Layers.PlayerCorpse.Mask ) )
			{
				BiPed.ActiveDeadInstance.RebaseWholeBody(
					basePos: Vector3.forward * ( Game.Instance.mainMenuCameraLookat.z + 15f ) + Vector3.up * 0.5f,
					baseRot: Quaternion.Euler( -90f, 90f, -90f ) );
			}
		}
	}

	public void ExplodeCrate()
	{
		Rigidbody[] rigidbodies = GetComponentsInChildren<Rigidbody>();

		foreach( var body in rigidbodies )
		{
			body.isKinematic = false;

			// Pieces whose name contains "Top" get the stronger force plus a leftward impulse.
			var isTop = body.name.Contains( "Top" );
			body.AddExplosionForce( isTop ? explosionForceTop : explosionForce, explosionPos.position, explosionRadius );
			if( isTop )
				body.AddForce( Vector3.left * explosionTopBackPush, ForceMode.Impulse );
		}
	}

	public void AwardCoins()
	{
		if( Inventory.CanOpenNextFreeGift )
		{
			var inventory = Inventory.Instance;
			// Read before the increment below, so the first gift (0 opened) schedules the next one
			// in 2 minutes, the second in 20 minutes, and the fifth and every later gift in 6
			// hours.
			int giftsOpened = (int)inventory.GiftsOpened;
			int coinsToAward = (int)inventory.CoinsToAwardNextGift;
			TimeSpan[] possibleTimeUntils = new[]
			{
				TimeSpan.FromMinutes( 2.0 ),
				TimeSpan.FromMinutes( 20.0 ),
				TimeSpan.FromHours( 1.0 ),
				TimeSpan.FromHours( 3.0 ),
				TimeSpan.FromHours( 6.0 )
			};
			int[] possibleCoinNumbers = new[]
			{
				100, 120, 90, 90, 80, 80, 60, 60, 60, 50, 50,
			};

			Game.Instance.AddCollectedCoins( Game.CoinDoublerOwned ? 2 : 1,
											 coinSpawnPos.position, Quaternion.identity,
											 Coin.Destination.CoinCounter_MainMenu,
											 coinsToAward, 1.5f / coinsToAward,
											 false, false );
			inventory.GiftsOpened.Value++;
			inventory.TimeOfNextFreeGift.TimeUntil = possibleTimeUntils[Mathf.Min( possibleTimeUntils.Length - 1, giftsOpened )];
			// 60 appears three times in the list and 100 and 120 once each, so lower amounts come
			// up more often.
			inventory.CoinsToAwardNextGift.Value = Utils.RandomElement( possibleCoinNumbers );
			inventory.FreeGiftSeenCountSinceAvaiable.Value = 0;
			awardedCoinsAtTime = Time.time;

			if( !inventory.HasRegisteredForNotifications.Bool )
			{
				// Requires a wait of over 3 minutes, so the 2-minute timer after the first gift
				// never triggers the offer. The flag is set right away, so the offer is made only
				// once.
				if( inventory.TimeOfNextFreeGift.TimeUntil.TotalMinutes > 3.0 )
				{
					Game.Instance.mainButtons.shouldShowSetReminderMenu = true;
					inventory.HasRegisteredForNotifications.Bool = true;
				}
			}
		}
	}
}
