/*
 * Drives a track checkpoint marker. Enabling it finds the marker's distance from its world z, sets
 * the distance label and shows the plain flag lowered. Each Update compares the inventory's
 * reached distance with that distance. Once it is reached, the flag either stands upright at once
 * or rises while coins, labels and a sound are triggered. The last level rank decides whether the
 * gold flag, effects and sound are used.
 */
using UnityEngine;

public class Checkpoint : MonoBehaviour
{
	public FontRenderer levelFont;
	public FontRenderer checkPointFont;
	public Transform rotateTransform;
	public GameObject flag;
	public GameObject flagGold;
	public GameObject effects;
	public GameObject effectsGold;
	public AudioClip triggerSound;
	public AudioClip triggerSoundGold;
	[System.NonSerialized]
	public bool isGold;
	private bool isFirstUpdate = true;
	/// <summary>
	/// -1 means not yet reached, 0 to 1 is the raise animation in progress, and 1 means fully
	/// upright.
	/// </summary>
	private float upRightAmount = -1.0f;

	/// <summary>
	/// Reruns the disable and enable steps to clear state and rebuild the label without toggling
	/// the object.
	/// </summary>
	public void ResetCheckpoint()
	{
		OnDisable();
		OnEnable();
	}

	void OnEnable()
	{
		isFirstUpdate = true;
		// The same +0.01 offset is used in Update, so both compute the same distance.
		int distance = Game.Instance.GetDistanceForWorldPosition(transform.position.z + 0.01f);
		// Integer division rounds the label down to a multiple of 20 meters, and level 1 shows the
		// start text instead.
		int level = distance / 20;

		if (checkPointFont != null)
			checkPointFont.gameObject.SetActive(false);
		if (levelFont != null)
		{
			levelFont.gameObject.SetActive(false);
			if (level == 1)
			{
				levelFont.translationKey = Strings.Start;
			}
			else
			{
				levelFont.translationKey = null;
				int meters = level * 20;

				if (meters >= 1000)
				{
					// For example, 1020 m gives k 1 and dec 20, with one padding zero; trailing
					// zeros strip dec to 2, giving 1.02km, while 2000 m has dec 0 and gives 2km.
					int k = meters / 1000;
					int dec = meters % 1000;
					int numExtraNullsAfterCommaBeforeDigit = dec < 10 ? 2 : dec < 100 ? 1 : 0;
					while (dec > 0 && (dec % 10) == 0)
						dec /= 10;
					string kText = k.ToString();
					if (dec > 0)
					{
						kText += ".";
						while (numExtraNullsAfterCommaBeforeDigit-- > 0)
							kText += "0";
						kText += dec.ToString();
					}
					kText += "km";
					levelFont.SetActualText(kText);
				}
				else
				{
					levelFont.SetActualText(meters.ToString() + "m");
				}
			}
		}
		flag.SetActive(true);
		flagGold.SetActive(false);
		effects.SetActive(false);
		effectsGold.SetActive(false);
	}

	void OnDisable()
	{
		upRightAmount = -1.0f;
		isFirstUpdate = true;
		isGold = false;
	}

	public void Update()
	{
		if (upRightAmount < 0.0f)
		{
			if (Inventory.Instance.DistanceReached.Value >= Game.Instance.GetDistanceForWorldPosition(transform.position.z + 0.01f))
			{
				isGold = Inventory.Instance.LastLevelRank.Value > 0;
				// On the first frame after enabling, an already reached checkpoint snaps upright
				// with no reward.
				if (isFirstUpdate)
				{
					upRightAmount = 1.0f;
					if (levelFont != null)
					{
						levelFont.gameObject.SetActive(true);
						levelFont.animateInStartingAtUnscaledTime = -100.0f;
					}
				}
				else
				{
					Inventory.Instance.GamesTotalWhenReachedLastCheckpoint.Value = Inventory.Instance.Games.Value;

					upRightAmount = 0.0f;
					// Gold pays 2 coins and plain pays 1, and owning the coin doubler doubles
					// either amount.
					int amount = (isGold ? 2 : 1);
					if (Game.CoinDoublerOwned)
						amount *= 2;
					Game.Instance.AddCollectedCoin((isGold ? effectsGold : effects).transform.position, Quaternion.identity, Coin.Destination.CoinCounter_MainMenu, amount, 0.05f, true, true);
					if (levelFont != null)
					{
						levelFont.gameObject.SetActive(true);
						levelFont.animateInStartingAtUnscaledTime = Game.unscaledTime + 2.2f;
					}
					if (checkPointFont != null)
					{
						checkPointFont.gameObject.SetActive(true);
						checkPointFont.animateInStartingAtUnscaledTime = Game.unscaledTime;
						checkPointFont.animateOutStartingAtUnscaledTime = Game.unscaledTime + 2.0f;
					}

					if (isGold)
						Utils.PlayUI(triggerSoundGold, 1.0f);
					else
						Utils.PlayUI(triggerSound, 1.0f);
				}

				flag.SetActive(!isGold);
				flagGold.SetActive(isGold);
			}
		}
		else if (upRightAmount < 1.0f)
		{
			// Rising at 4 per unscaled second makes the raise take a quarter second.
			upRightAmount += Game.unscaledDeltaTime * 4;
			if (upRightAmount >= 1.0f)
			{
				upRightAmount = 1.0f;
				GameObject effects = isGold ? effectsGold : this.effects;
				effects.SetActive(true);
			}
		}

		// Clamping gives the pending value -1 the same angle as 0.
		float amt = Mathf.Clamp01(upRightAmount);
		rotateTransform.localRotation = Quaternion.Euler(-(1f - Game.GetDistanceForTime(amt)) * 90f, 0.0f, 0.0f);
		isFirstUpdate = false;
	}
}
