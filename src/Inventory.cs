/*
 * Persists player progress and settings in PlayerPrefs through InventoryItem (int) and SavedDate
 * (DateTime) wrappers. Each wrapper caches its value and rereads it whenever the static
 * currentGenerationId changes. The lazily built Inventory singleton uses reflection to bind each
 * public wrapper field to a PlayerPrefs key equal to the field name. It then sets defaults, wipes
 * old-version data and calls Reload to seed values. It also serves as the Unity IAP store
 * listener: InitPurchasing registers products from the GlobalReferences characters, and
 * ProcessPurchase turns purchases into saved flags or slice unlocks. Setters write to PlayerPrefs
 * immediately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;


public class InventoryItem
{
	public string name;
	public int defaultValue;

	/// <summary>
	/// Generation that tempValue belongs to. It starts at 0 while currentGenerationId starts at 1,
	/// so the first read always loads from PlayerPrefs.
	/// </summary>
	private int loadedGenerationId;
	private bool hasChangedSinceLoaded;
	private int tempValue;

	/// <summary>
	/// Writes only if the value changed since it was loaded. Because the Value setter already calls
	/// Save, this is usually a no-op. SetInt does not itself call PlayerPrefs.Save.
	/// </summary>
	public void Save ()
	{
		if(hasChangedSinceLoaded)
		{
			loadedGenerationId = Inventory.currentGenerationId;
			PlayerPrefs.SetInt(name, tempValue);
			hasChangedSinceLoaded = false;
		}
	}

	/// <summary>
	/// If current value is lower, set it to the argument. Returns the value.
	/// </summary>
	public int SetMax(int max)
	{
		// For example, with Value at 10, SetMax(15) stores and returns 15, while SetMax(8) or
		// SetMax(10) returns 10 and writes nothing.
		if(max > Value)
		{
			Value = max;
			return max;
		}
		else
		{
			return Value;
		}
		
	}


	public int Value 
	{ 
		get
		{
			// A new generation discards the cached value and rereads the key, falling back to
			// defaultValue when the key is absent.
			if(loadedGenerationId != Inventory.currentGenerationId)
			{
				hasChangedSinceLoaded = false;
				loadedGenerationId = Inventory.currentGenerationId;
				tempValue = PlayerPrefs.GetInt(name, defaultValue);
			}
			return tempValue;
		}
		set 
		{
			// Stamps the current generation so the next read keeps this value instead of rereading
			// PlayerPrefs.
			tempValue = value;
			loadedGenerationId = Inventory.currentGenerationId;
			hasChangedSinceLoaded = true;
			Save();
		} 
	}

	public bool Bool
	{
		get
		{
			// Any non-zero value counts as true, including -1.
			return Value != 0;
		}
		set
		{
			// Comparing first avoids a PlayerPrefs write when nothing changes; true is stored as
			// 1.
			if(Bool != value)
			{
				Value = value ? 1 : 0;
			}
		}
	}

	/// <summary>
	/// Lets an item be used directly as an int; a null item throws NullReferenceException here.
	/// </summary>
	public static implicit operator int(InventoryItem item)
	{
		return item.Value;
	}
}

public class SavedDate
{
	public void Save ()
	{
		if(hasChangedSinceLoaded)
		{
			loadedGenerationId = Inventory.currentGenerationId;
			// PlayerPrefs has no long type, so DateTime.ToBinary, which also encodes the DateTime
			// kind, is stored as a decimal string.
			PlayerPrefs.SetString(name, tempValue.ToBinary().ToString());
			hasChangedSinceLoaded = false;
		}
	}

	public DateTime Value 
	{ 
		get
		{
			if(loadedGenerationId != Inventory.currentGenerationId)
			{
				hasChangedSinceLoaded = false;
				loadedGenerationId = Inventory.currentGenerationId;
				// A missing key reads as "0" and yields defaultValue. A stored string that is not
				// a number makes Convert.ToInt64 throw FormatException.
				long val = Convert.ToInt64((PlayerPrefs.GetString(name, "0")));
				if(val == 0)
				{
					tempValue = defaultValue;
				}
				else
				{
					tempValue = DateTime.FromBinary(val);
				}
				
			}
			return tempValue;
		}
		set 
		{
			tempValue = value;
			loadedGenerationId = Inventory.currentGenerationId;
			hasChangedSinceLoaded = true;
			Save();
		} 
	}

	public string name;
	public DateTime defaultValue;

	private int loadedGenerationId;
	private bool hasChangedSinceLoaded;
	private DateTime tempValue;

	/// <summary>
	/// True when Ticks is non-zero; with the default defaultValue, an unset date has Ticks 0.
	/// </summary>
	public bool HasBeenSet
	{
		get
		{
			return Value.Ticks != 0;
		}	
	}

	public void SetToNow()
	{
		Value = UnbiasedTime.Now;
	}

	/// <summary>
	/// Negative once the date is behind UnbiasedTime.Now. Setting one hour stores now plus one
	/// hour.
	/// </summary>
	public TimeSpan TimeUntil
	{
		get
		{
			return Value - UnbiasedTime.Now;
		}
		set
		{
			Value = UnbiasedTime.Now + value;
		}
	}

	/// <summary>
	/// Setting it to one hour stores a date one hour before now.
	/// </summary>
	public TimeSpan TimeSince
	{
		get
		{
			return UnbiasedTime.Now - Value;
		}
		set
		{
			Value = UnbiasedTime.Now - value;
		}
	}

	/// <summary>
	/// An unset date never counts as passed. A set date counts as passed once TimeUntil drops below
	/// zero.
	/// </summary>
	public bool HasBeenPassed
	{
		get
		{
			if(HasBeenSet)
			{
				return TimeUntil.TotalMilliseconds < 0;
			}
			else
			{
				return false;//if not set, time has not passed
			}
			
		}
	}
}

public class Inventory : IStoreListener
{
	#region purchasing

	private IStoreController storeController;          // The Unity Purchasing system.
	private IExtensionProvider storeExtensionsProvider; // The store-specific Purchasing subsystems.

	public InventoryItem Version;
	public int PreviousVersion; //set when first loaded, to check for updates
	public InventoryItem DistanceReached;
	public InventoryItem LastLevelRank;
	public InventoryItem GoldCheckpointsTotal;
	public InventoryItem CurrentGoldCheckpointsInARow;
	public InventoryItem BestGoldCheckpointsInARow;
	public InventoryItem GamesTotalWhenReachedLastCheckpoint;//used to check if they want no coins to enter no revives (only if no goldcheckpoint achieved in time limit)
	public InventoryItem Games;
	public InventoryItem Coins;
	public InventoryItem BestScore;
	public InventoryItem BestScoreWithoutRevive;
	public InventoryItem SelectedCharacter;
	public InventoryItem CharacterUnlockCount;
	public InventoryItem LastGotRepeatAtUnlockCount;
	public InventoryItem RandomValueForNextCharacterUnlock;
	public InventoryItem DeathByCarCount;
	public InventoryItem DisableShadows;
	//Available Slices
	public InventoryItem SelectedLegs;
	public InventoryItem SelectedBody;
	public InventoryItem SelectedHead;


	//settings
	public InventoryItem MusicVolume;
	public InventoryItem SFXVolume;
	public InventoryItem CurrentLanguage;
	public InventoryItem BeFemale;

	public SavedDate StartedPlayingAtTime;
	public SavedDate TimeOfLastAdWatch;
	public SavedDate TimeOfLastRevive;
	public InventoryItem RevivesUsed;
	public InventoryItem ReviveOptionShowCount;
	public InventoryItem LastShowedReviveOptionAtGameCount;

	public InventoryItem AdsWatched;
	public InventoryItem WatchAdSeenCountSinceAvailable;

	public SavedDate TimeOfNextFreeGift;
	public InventoryItem GiftsOpened;
	public InventoryItem FreeGiftSeenCountSinceAvaiable;
	public InventoryItem CoinsToAwardNextGift;

	/// <summary>
	/// User has clicked on yes for notification system in this game's settings.
	/// </summary>
	public InventoryItem HasRegisteredForNotifications;

	public InventoryItem WinAPrizeSeenCountSinceAvaiable;
	public InventoryItem WinAPrizePurchaseCount;

	public InventoryItem GamesSinceShowedUploadCanvas;

	public InventoryItem OnesiePackViews;
	public SavedDate OnesiePackLastViewedAtTime;

	public InventoryItem MoneybagsOwned;
	public InventoryItem OnesieStarterPackOwned;
	#endregion


	public Dictionary<string,InventoryItem> inventoryItems = new Dictionary<string, InventoryItem>();
	public Dictionary<string, InventoryItem> premiumItems = new Dictionary<string, InventoryItem>();
	public Dictionary<string,SavedDate> savedDates = new Dictionary<string, SavedDate>();

	private Inventory()
	{
		//Set premiumItem member vars
		MoneybagsOwned = GetItem("character.moneybags");
		OnesieStarterPackOwned = GetItem("packs.onesiestarter");
		// Every other public InventoryItem field left null, and every public SavedDate field, is
		// bound under its own field name, so renaming a field changes its PlayerPrefs key.
		System.Reflection.FieldInfo [] fieldInfos = typeof(Inventory).GetFields(); 
		foreach(System.Reflection.FieldInfo i in fieldInfos)
		{
			if(i.FieldType.Equals(typeof(InventoryItem)) && i.GetValue(this) == null)
			{
				i.SetValue(this, GetItem(i.Name));
			}
			if(i.FieldType.Equals(typeof(SavedDate)))
			{
				i.SetValue(this, GetDate(i.Name));
			}
		}

		//setup default values
		CoinsToAwardNextGift.defaultValue = 100;
		MusicVolume.defaultValue = 100;
		SFXVolume.defaultValue = 100;
		RandomValueForNextCharacterUnlock.defaultValue = -1;
		CurrentLanguage.defaultValue = -1;
		DisableShadows.defaultValue = 1;

		// Captured before Reload writes 2. A stored version below 2, including 0 on a fresh
		// install, wipes all prefs.
		PreviousVersion = Version.Value;
		if(PreviousVersion < 2)
		{
			PlayerPrefs.DeleteAll();
		}

		// Reload bumps the generation, so every item rereads from the possibly cleared prefs.
		Reload();
	}

	



	/// <summary>
	/// Bumped by Reload; any wrapper holding an older id rereads on its next access.
	/// </summary>
	public static int currentGenerationId = 1;

	public string GenerateLetter (System.Random rand)
	{
		// 65 plus 0 to 25 gives an uppercase letter from 'A' to 'Z'.
		return Convert.ToChar(65 + rand.Next(26)).ToString();
	}

	public string GenerateNumber (System.Random rand)
	{
		return rand.Next(10).ToString();
	}

	private string m_userID;
	public string UserID
	{
		get
		{
			// The ID is derived from the start-time ticks and rebuilt whenever they differ from
			// those used last time. The seed is the ticks truncated to int, so the same start time
			// always yields the same ID.
			long newId = StartedPlayingAtTime.Value.Ticks;
			if(m_userID == string.Empty || idIsBasedOffDate != newId)
			{
				idIsBasedOffDate = newId;
				System.Random rand = new System.Random((int)newId);
				//eg A1B2C3D4
				m_userID = string.Empty;
				m_userID += GenerateLetter(rand);
				m_userID += GenerateNumber(rand);
				m_userID += GenerateLetter(rand);
				m_userID += GenerateNumber(rand);
				m_userID += GenerateLetter(rand);
				m_userID += GenerateNumber(rand);
				m_userID += GenerateLetter(rand);
				m_userID += GenerateNumber(rand);
			}
			return m_userID;
		}			
	}

	long idIsBasedOffDate;

	/// <summary>
	/// Creates on demand and returns the one shared item per name, so callers using the same name
	/// see the same cached value. A null or empty name returns null.
	/// </summary>
	public InventoryItem GetItem(string name)
	{
		if(string.IsNullOrEmpty(name))
		{
			return null;
		}

		

		if(inventoryItems.ContainsKey(name) == false)
		{
			inventoryItems.Add(name, new InventoryItem{name = name});
		}
		return inventoryItems[name];
	}
	
	public SavedDate GetDate(string name)
	{
		if(string.IsNullOrEmpty(name))
		{
			return null;
		}
		
		if(savedDates.ContainsKey(name) == false)
		{
			savedDates.Add(name, new SavedDate{name = name});
		}
		return savedDates[name];
	}


	public void InitPurchasing()
	{
		// Runs only in play mode. Characters unlocked by default register no products.
		if (UnityEngine.Application.isPlaying)
		{
			ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			var charactersWithIAP = from character in GlobalReferences.Instance.characters
				where !character.unlockedByDefault
					select character;
			
			foreach(var character in charactersWithIAP)
			{
				if(Utils.IsNotNullOrEmpty(character.premiumProductName))
				{
					
					var productName = character.premiumProductName;
					// Names starting with "unlock." and duplicates are skipped. Each registered
					// name gets a premiumItems entry, looked up again in ProcessPurchase, and a
					// non-consumable product with the same prefixed store ID for both stores.
					if(!productName.StartsWith("unlock.") && !premiumItems.ContainsKey(character.premiumProductName))
					{
						//used by list controls
						premiumItems[productName] = GetItem(character.premiumProductName);

						builder.AddProduct(productName, ProductType.NonConsumable, new IDs{{ "steppypants." + productName, "AppleAppStore" }, { "steppypants." + productName, "GooglePlay" },});
					}
				}
				else
				{
					// Index 0 is skipped. ProcessPurchase reads each index as a bitmask of slices,
					// so 0 would unlock none.
					for (int i = 1; i < character.lockedCombinationProductNames.Length; i++) 
					{
						var productName= character.lockedCombinationProductNames[i];
						builder.AddProduct(productName, ProductType.NonConsumable, new IDs{{ "steppypants." + productName, "AppleAppStore" }, { "steppypants." + productName, "GooglePlay" }, });
					}
				}
			}
			// Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
			// and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
			UnityPurchasing.Initialize(this, builder);
		}
		
	}
	#region getus/setus
	
	/// <summary>
	/// The first access runs the constructor, which may wipe PlayerPrefs.
	/// </summary>
	public static Inventory Instance {
		get{ 
			if (_instance == null) {
				_instance = new Inventory ();
			}
			return _instance;
		}
	}
	private static Inventory _instance;

	/// <summary>
	/// Saves every wrapper created through GetItem and GetDate, not only the named fields.
	/// </summary>
	public void Save()
	{	
		foreach (var item in inventoryItems)
		{
			item.Value.Save();
		}

		foreach (var item in savedDates)
		{
			item.Value.Save();
		}
	}

	public void Reload()
	{
		// Must come first: the following writes and reads then belong to the new generation, and
		// every other wrapper rereads PlayerPrefs on next access.
		currentGenerationId++;//marks previous references as invalidated
		Version.Value = 2;
		if(!StartedPlayingAtTime.HasBeenSet)
		{
			StartedPlayingAtTime.SetToNow();		
		}

		if(RandomValueForNextCharacterUnlock.Value < 0)
		{
			// Seeds a non-negative value; the -1 default marks it as not yet chosen.
			RandomValueForNextCharacterUnlock.Value = UnityEngine.Random.Range( 0, Int32.MaxValue );
		}

		// Backfills values that are still 0 from related counters, so old saves get sensible
		// starting values.
		if(BestScoreWithoutRevive.Value == 0)
		{
			BestScoreWithoutRevive.Value = BestScore.Value;
		}


		if(GamesTotalWhenReachedLastCheckpoint.Value == 0)
		{
			GamesTotalWhenReachedLastCheckpoint.Value = Games.Value;
		}
	}

	public static void DeleteAll()
	{
		if(!Game.Instance.HasPlayerDied && BiPed.Instance != null)
		{
			//to prevent ads being called aftwards on a fresh install
			BiPed.Instance.FallOver(BiPed.DeathType.Stretch);
		}


		// After the wipe, Reload rewrites the version and seeded values, and the scene reload
		// rebuilds game state from them.
		PlayerPrefs.DeleteAll();

		if(_instance != null)
		{
			_instance.Reload();
		}
		if (UnityEngine.Application.isPlaying)
		{
			Game.Instance.ReloadScene();
		}
	}
	#endregion

	/// <summary>
	/// The purchasing flag stays set until ProcessPurchase or OnPurchaseFailed clears it.
	/// storeController is null until OnInitialized runs.
	/// </summary>
	public void PurchaseProduct (Product product )
	{
		if(product != null)
		{
			isPerformingPurchase = true;
			storeController.InitiatePurchase(product);
		}
	}
	/// <summary>
	/// On failure storeController stays null, so GetProduct returns null and RestorePurchases does
	/// nothing.
	/// </summary>
	public void OnInitializeFailed(InitializationFailureReason reason)
	{
	}

	//Restore stuff
	public bool isRestoringPurchases { get; private set; }
	public bool isPerformingPurchase { get; private set; }

	/// <summary>
	/// True if not busy purchasing or restoring
	/// </summary>
	public bool canInteractWithPurchaseUI { get { return !isRestoringPurchases && !isPerformingPurchase; } }

	public void RestorePurchases()
	{
		// Works only after initialization and only on iPhone or macOS players. Restored purchases
		// arrive through ProcessPurchase.
		if(storeExtensionsProvider != null)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
			{
				// Fetch the Apple store-specific subsystem.

				Debug.Log("RestorePurchases started ...");


				IAppleExtensions apple = storeExtensionsProvider.GetExtension<IAppleExtensions>();

				// Begin the asynchronous process of restoring purchases.
				isRestoringPurchases = true;
				// The flag is cleared in the callback whatever the result, which re-enables the
				// purchase UI.
				apple.RestoreTransactions((bool result) => {
					// The first phase of restoration. If no more responses are received on ProcessPurchase then 
					// no purchases are available to be restored.
					Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
					if(!result)
					{

					}
					isRestoringPurchases = false;
				});
			}
			else
			{
				Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
			}
		}		
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		
		// Cleared first so the UI is unblocked whichever branch handles the product.
		isPerformingPurchase = false;
		string productName = args.purchasedProduct.definition.id;

		InventoryItem targetItem = null;
		if(premiumItems.TryGetValue(productName, out targetItem))
		{
			// Only the first delivery of a premium item runs its effects; a repeat or restored
			// delivery of an owned item changes nothing.
			if(targetItem.Bool == false)
			{
				targetItem.Bool = true;
				if (productName == "character.moneybags")
				{
					//Money Bags is special because it needs to use crack based logic to spawn
					//Find some nearby crack to start from
					Crack currentCrack = Ground.Instance.ClosestCrackAfterPosition(-0.01f);

					//jump along cracks setting them to money bags
					for(int i = 7; currentCrack != null && i > 0; currentCrack = currentCrack.nextCrack, i--)
					{
						if(!currentCrack.isSpeedupCrack)
						{
							//Every other crack will include a money bag
							if(Utils.Mod(i, 2) == 0)
							{
								currentCrack.isCoinBag = true;
								currentCrack.hasCoin = true;	
							}
						}
					}
				}


				if (productName == "packs.onesiestarter")
				{
					OnesieUpsell.PurchaseMade();
				}
			}
		}
		else if (productName.StartsWith("character."))
		{
			// Every character whose baseProductName prefixes the id is checked; break ends the
			// search only within that character.
			foreach(var character in GlobalReferences.Instance.characters)
			{
				if(productName.StartsWith(character.baseProductName))
				{
					for (int j = 1; j < character.lockedCombinationProductNames.Length; j++) 
					{
						if(productName == character.lockedCombinationProductNames[j])
						{
							// Bit k of the matched index j unlocks slice type k. For example, j =
							// 5 (binary 101) sets unlockedValue to -1 for slice types 0 and 2.
							for (int sliceIndex = 0; sliceIndex < 3; sliceIndex++) 
							{
								if((j & (1 << sliceIndex)) != 0)
								{
									var sliceProps = character.GetPropertiesForSliceType((CharacterSlice.Type)sliceIndex);
									sliceProps.unlockedValue.Value = -1;
								}
							}
							break;
						}
					}
				}
			}
		}
		// Return a flag indicating whether this product has completely been received, or if the application needs 
		// to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
		// saving purchased products to the cloud, and when that save is delayed. 
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
	{
		// A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
		// this reason with the user to guide their troubleshooting actions.
		isPerformingPurchase = false;
	}


	/// <summary>
	/// Until this runs, GetProduct returns null and purchases cannot start.
	/// </summary>
	public void OnInitialized(IStoreController controller, IExtensionProvider provider)
	{
		storeController = controller;
		storeExtensionsProvider = provider;
	}

	/// <summary>
	/// True when no next-gift time is stored or that time has passed.
	/// </summary>
	public static bool CanOpenNextFreeGift
	{
		get
		{
			var date = Inventory.Instance.TimeOfNextFreeGift;
			return !date.HasBeenSet || date.HasBeenPassed;
		}
	}

	public static void Update()
	{
	}

	public static InventoryItem GetSelectionValueForSliceType(int type)
	{
		// Maps a slice type int to its saved selection; unknown values return null.
		switch((CharacterSlice.Type)type)
		{
		case CharacterSlice.Type.Legs:
			return Inventory.Instance.SelectedLegs;
		case CharacterSlice.Type.Head:
			return Inventory.Instance.SelectedHead;
		case CharacterSlice.Type.Body:
			return Inventory.Instance.SelectedBody;
		default:
			return null;
		}
	}
	public static Product GetProduct(string productName)
	{
		if(Instance != null && Instance.storeController != null)
		{
			return Instance.storeController.products.WithID(productName);
		}
		return null;
	}
}
