/*
 * Shows an in-game offer for a starter pack. The static ShowOnesieUpsell spawns at most one
 * instance from a global prefab and tracks it in ActiveInstance. Each frame, Update reads the
 * Game's upsell state to fade between a world button and a zoomed-in menu, and writes the
 * localized price into the purchase button. It leaves the upsell when the pack is owned or the
 * player has died. It destroys itself once the player's 20-unit distance chunk differs from its
 * own. Buttons route through Game.ShowInGameUpsell and ExitInGameUpsell, and PurchaseMade grants
 * the coins afterwards.
 */
using UnityEngine;
using System.Collections.Generic;

public class OnesieUpsell : MonoBehaviour {
	public Transform zoomedInMenu;
	public MeshButton worldButton;
	public CanvasGroup gradients;

	public MeshButton purchaseButton;
	
	public GameObject cameraOverride;

	public Transform spawnCoinsFrom;

	public float transitionSpeed = 1.8f;
	
	static public OnesieUpsell ActiveInstance = null;

	/// <summary>
	/// Spawns only when the pack is not owned, at least two characters are unlocked, and fewer than
	/// 8 views have been recorded. The cooldown since the last view is 0.5 minutes, or 3 minutes
	/// once views exceed 5: at 6 views, an offer seen 2 minutes ago is not shown. Returns true only
	/// when an instance was created.
	/// </summary>
	static public bool ShowOnesieUpsell() {
		if (ActiveInstance == null) {
			var inventory = Inventory.Instance;
			float minutes = 0.5f;
			if (inventory.OnesiePackViews.Value > 5) {
				minutes = 3 * 1f;
			}
			if (!inventoryItem.Bool
				&& inventory.CharacterUnlockCount.Value >= 2
				&& inventory.OnesiePackViews.Value < 8
				&& inventory.OnesiePackLastViewedAtTime.TimeSince > System.TimeSpan.FromMinutes(minutes)
				) {
				ActiveInstance = GameObject.Instantiate(GlobalReferences.Instance.onesieUpsellPrefab).GetComponent<OnesieUpsell>();
				if (ActiveInstance != null) {
					ActiveInstance.gameObject.SetActive(true);
					UnityEngine.Analytics.Analytics.CustomEvent("spawnedUpsell", new Dictionary<string, object> {
						{"upsell", "OnesiePack"},
					});
					
					// Views and the last-view time are recorded only after a successful spawn, so
					// a prefab without the component uses up no view.
					inventory.OnesiePackViews.Value++;
					inventory.OnesiePackLastViewedAtTime.SetToNow();
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Reports 0 when no offer exists, so callers can read it unconditionally.
	/// </summary>
	public static float InAmount { 
		get {
			if (ActiveInstance != null) {
				return ActiveInstance.menuTransitionAmount;
			}
			return 0f;
		}
	}

	public static string packId { get { return "packs.onesiestarter"; } }
	public static InventoryItem inventoryItem { get => Inventory.Instance.OnesieStarterPackOwned; }
	
	void OnEnable() {
		

	}
	void OnDestroy() {
		if (ActiveInstance == this)
			ActiveInstance = null;
	}
	 
	float worldButtonInAmount = 0f;
	float menuTransitionAmount = 0f;
	int chunkSpawnedIn = 0;

    static UnityEngine.Purchasing.Product packProduct { get => Inventory.GetProduct(packId); }
	static string priceString {
		get {
			var product = packProduct;
			if (product != null) {
				return product.metadata.localizedPriceString;
			}
			return string.Empty;
		}
	}

	void Update() {
		bool inMenu = Game.Instance.inGameUpsellState == InGameUpsellState.OnesiePack;
		bool showWorldButton = Game.Instance.IsInGameplay && !Game.Instance.HasPlayerDied;
		
		// menuTransitionAmount is the shared 0–1 progress that the zoomed menu, world button,
		// gradients and button guards all read. It advances by Game.unscaledDeltaTime.
		this.menuTransitionAmount = Utils.MoveUnilateralTowards(this.menuTransitionAmount, inMenu, Game.unscaledDeltaTime * transitionSpeed, minSpeed: -1f);
		this.worldButtonInAmount = Utils.MoveUnilateralTowards(this.worldButtonInAmount, showWorldButton, Game.unscaledDeltaTime * transitionSpeed * 2f, minSpeed: -1f);

		// The gradients only head toward visible once the menu transition has fully reached 1.
		gradients.alpha = Utils.MoveUnilateralTowards(gradients.alpha, menuTransitionAmount >= 1f, Game.unscaledDeltaTime * transitionSpeed * 2f, Game.unscaledDeltaTime * transitionSpeed * 6f);
		
		if (cameraOverride != null) {
			cameraOverride.SetActive(inMenu);
		}
		if (zoomedInMenu != null) {
			// The menu occupies the upper half of the transition: at 0.75 it is half scaled in. It
			// is deactivated at 0.
			var zoomMenuAmount = Mathf.InverseLerp(0.5f, 1f, menuTransitionAmount);
			zoomedInMenu.gameObject.SetActive(zoomMenuAmount > 0);
			zoomedInMenu.localScale = Game.Instance.mainButtons.GetScaleForInAmount(zoomMenuAmount);
			if (zoomMenuAmount > 0 && purchaseButton != null) {
				var priceString = OnesieUpsell.priceString;
				var priceTextRenderer = purchaseButton.fontRenderers.GetElementOrDefault(0);
				if (priceTextRenderer != null) {
					priceTextRenderer.SetActualText(priceString);
				}
				// With no price available (empty string) the shop icon is shown instead of text.
				purchaseButton.icon = priceString.IsNullOrEmpty() ? GlobalReferences.Instance.UIButtonShopIcon : null;
				purchaseButton.interactable = Inventory.Instance.canInteractWithPurchaseUI;
			}
		}
		if (worldButton != null) {
			// The world button occupies the lower half of the transition, is capped by its own
			// gameplay-driven amount, and is hidden once the pack is owned.
			var worldButtonInAmount = Mathf.InverseLerp(0.5f, 0f, menuTransitionAmount);
			worldButtonInAmount = Mathf.Min(worldButtonInAmount, this.worldButtonInAmount);

			if (inventoryItem.Bool) {
				worldButtonInAmount = 0f;
			}
			
			worldButton.gameObject.SetActive(worldButtonInAmount > 0f);
			worldButton.transform.localScale = Game.Instance.mainButtons.GetScaleForInAmount(worldButtonInAmount);
		}
		
		// Dynamic removal
		if (inventoryItem.Bool || Game.Instance.HasPlayerDied) {
			Game.Instance.ExitInGameUpsell();
		}

		// RemoveWhenNoLongerOnCoinPath upsell
		if ((int)Inventory.Instance.DistanceReached / 20 != Game.Instance.GetDistanceForWorldPosition(transform.position.z) / 20) {
			Utils.DestroyObject(gameObject, true);
		}
	
	}
	public void WorldButtonPressed() {
		// Presses are accepted only at the fully-out or fully-in ends, so a press during a
		// transition is ignored.
		if (menuTransitionAmount == 0f) {
			Game.Instance.ShowInGameUpsell(InGameUpsellState.OnesiePack);
		}
	}
	public void BackPressed() {
		if (menuTransitionAmount == 1f) {
			Game.Instance.ExitInGameUpsell();
		}

	}
	public void StartPurchase() {
		// Coins are granted separately through PurchaseMade, not here.
		Inventory.Instance.PurchaseProduct(packProduct);
	}

	public static void PurchaseMade() {
		if (ActiveInstance != null) {
			// With the offer still on screen, the 300 coins fly in as 30 animated coins of 10;
			// without it, they are added directly.
			Game.Instance.AddCollectedCoins(10, ActiveInstance.spawnCoinsFrom.position, ActiveInstance.spawnCoinsFrom.transform.rotation, destination: Coin.Destination.CoinCounter_MainMenu, count: 30, timeDelayBetweenEachCoin: 0.05f);
		}
		else {
			Inventory.Instance.Coins.Value += 300; // just grant coins, no fancy animations or anything.
		}
	}
}
