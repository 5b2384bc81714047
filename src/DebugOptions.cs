/*
 * Holds debug switches as plain static fields and wraps each one in an SROptions property so that
 * a debug panel can bind to them. Reading or writing a property goes straight to the matching
 * DebugOptions field. SROptions also offers actions that edit inventory timers, coins, costumes
 * and distance, and then reload the scene where needed. A single shared instance is reached
 * through Current.
 */
using System;
using System.ComponentModel;
using UnityEngine;

public static class DebugOptions
{
	//
	//  These options should control static properties. They will be controllable
	//  at runtime from within the game, and at any time from anywhere via DebugOptions.Blah
	//

	public static bool AllowFirstPerson;
	public static bool Invincible;
	public static bool InvertControls;
	public static bool PostProcessing;
	public static bool Slomo;
	public static bool SuperSlomo;
	public static bool ShowMusicDebug;
	public static bool PoorDevice;
	public static bool NoEndGameButtons;
	public static bool ForceAlwaysShowReviveOption;

	public static bool Force_9x16_AspectRatio;

	public static bool AllowCameraChange = true;

	public static bool AllowMusic = true;

	public static int ForcedCameraAngle = -1;

	/// <summary>
	/// Any negative value means no override; CurrentForcedDeathText returns " - " in that case.
	/// </summary>
	public static int ForceDeathText = -1;
}


/// <summary>
/// Holds no option state of its own: every option property reads and writes a DebugOptions static,
/// so changes made here and changes made directly to DebugOptions are the same change.
/// </summary>
public class SROptions
{
	//
	//  These options are exposed as public properties on this class.
	//  They operate in the same way as the options above, but modifying these
	//  options affects the values in the "backing fields" above. As such these
	//  options are bindable.
	//


	[AttributeUsage(AttributeTargets.Property)]
	public sealed class NumberRangeAttribute : Attribute
	{
		/// <summary>
		/// Only stores the bounds; none of the properties shown here carry this attribute.
		/// </summary>
		public readonly double Max;
		public readonly double Min;

		public NumberRangeAttribute(double min, double max)
		{
			this.Min = min;
			this.Max = max;
		}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class IncrementAttribute : Attribute
	{
		public readonly double Increment;

		public IncrementAttribute(double increment)
		{
			this.Increment = increment;
		}
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
	public sealed class SortAttribute : Attribute
	{
		public readonly int SortPriority;

		public SortAttribute(int priority)
		{
			this.SortPriority = priority;
		}
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
	public sealed class DisplayNameAttribute : Attribute
	{
		public readonly string Name;

		public DisplayNameAttribute(string name)
		{
			this.Name = name;
		}
	}


	//
	//	Singleton stuff
	// 
	private static readonly SROptions _current = new SROptions();

	/// <summary>
	/// Returns the one instance created when the type initializes.
	/// </summary>
	public static SROptions Current
	{
		get
		{
			return SROptions._current;
		}
	}

	//
	//  Observable options
	//
	public int ForcedCameraAngle
	{
		// Each of these option properties is a direct pass-through to the static field of the same
		// name.
		get { return DebugOptions.ForcedCameraAngle; }
		set { DebugOptions.ForcedCameraAngle = value; }
	}

	public bool Force_9x16_AspectRatio
	{
		get { return DebugOptions.Force_9x16_AspectRatio; }
		set { DebugOptions.Force_9x16_AspectRatio = value; }
	}

	public bool AllowFirstPerson
	{
		get { return DebugOptions.AllowFirstPerson; }
		set { DebugOptions.AllowFirstPerson = value; }
	}

	public bool ForceAlwaysShowReviveOption
	{
		get { return DebugOptions.ForceAlwaysShowReviveOption; }
		set { DebugOptions.ForceAlwaysShowReviveOption = value; }
	}

	public bool PoorDevice
	{
		get { return DebugOptions.PoorDevice; }
		set { DebugOptions.PoorDevice = value; }
	}

	public bool PostProcessing
	{
		get { return DebugOptions.PostProcessing; }
		set { DebugOptions.PostProcessing = value; }
	}

	public bool AllowCameraChange
	{
		get { return DebugOptions.AllowCameraChange; }
		set { DebugOptions.AllowCameraChange = value; }
	}

	public bool AllowMusic
	{
		get { return DebugOptions.AllowMusic; }
		set { DebugOptions.AllowMusic = value; }
	}

	public bool Invincible
	{
		get { return DebugOptions.Invincible; }
		set { DebugOptions.Invincible = value; }
	}

	public bool Slomo
	{
		get { return DebugOptions.Slomo; }
		set { DebugOptions.Slomo = value; }
	}

	public bool SuperSlomo
	{
		get { return DebugOptions.SuperSlomo; }
		set { DebugOptions.SuperSlomo = value; }
	}

	public bool ShowMusicDebug
	{
		get { return DebugOptions.ShowMusicDebug; }
		set { DebugOptions.ShowMusicDebug = value; }
	}

	public bool NoEndGameButtons
	{
		get { return DebugOptions.NoEndGameButtons; }
		set { DebugOptions.NoEndGameButtons = value; }
	}

	public bool InvertControls
	{
		get { return DebugOptions.InvertControls; }
		set { DebugOptions.InvertControls = value; }
	}

	/// <summary>
	/// This is the only setter that raises PropertyChanged, and it names CurrentForcedDeathText so
	/// that a bound display refreshes the derived text; the other setters raise nothing.
	/// </summary>
	public int ForceDeathText
	{
		get { return DebugOptions.ForceDeathText; }
		set { DebugOptions.ForceDeathText = value; OnPropertyChanged( "CurrentForcedDeathText" ); }
	}

	/// <summary>
	/// Walks the translation entries in index order and counts only the keys that begin with
	/// DeathPhrase and are translated for the Unknown language. It returns the entry whose count
	/// equals ForceDeathText, so a value of 2 gives the third such phrase. A negative value, or one
	/// past the last phrase, returns " - ".
	/// </summary>
	public string CurrentForcedDeathText
	{
		get
		{
			int thisDeathText = 0;
			if( DebugOptions.ForceDeathText >= 0 )
			{
				Translations t = Translations.Instance;
				for( int i = 0; i < t.NumTranslations; i++ )
				{
					string key = t.GetTranslationKey( i );
					if( key.StartsWith( "DeathPhrase" ) && t.IsTranslated( i, Translations.SupportedLanguage.Unknown ) )
					{
						if( DebugOptions.ForceDeathText == thisDeathText )
						{
							return Translations.Instance.GetTranslation( i, Translations.SupportedLanguage.Unknown );
						}
						// Incremented only for matching phrases, so non-phrase entries between
						// them do not shift the numbering.
						thisDeathText++;
					}
				}
			}
			return " - ";
		}
	}



	public void ResetProgress()
	{
		// Clears all saved inventory through Inventory's own delete.
		Inventory.DeleteAll();
	}

	public void Give100Coins()
	{
		Inventory.Instance.Coins.Value += 100;
	}

	public int NumberOfGames
	{
		get { return Inventory.Instance.Games.Value; }
	}

	public void ResetGamesCount()
	{
		Inventory.Instance.Games.Value = 0;
	}

	public void UnlockAllCostumes()
	{
		foreach( var character in GlobalReferences.Instance.characters )
		{
			// The null check sits in the loop condition, so a null character skips all three
			// slices; the loop casts the values 0, 1 and 2 to CharacterSlice.Type.
			for( int slice = 0; character != null && slice < 3; slice++ )
			{
				var props = character.GetPropertiesForSliceType( (CharacterSlice.Type)slice );
				if( props != null )
				{
					props.Unlock();
				}
			}
		}
	}

	public void LockAllCostumes()
	{
		// Locks by zeroing values instead of calling a lock method: first the premium item counts,
		// then each slice's unlockedValue.
		foreach( var item in Inventory.Instance.premiumItems )
		{
			item.Value.Value = 0;
		}

		foreach( var character in GlobalReferences.Instance.characters )
		{
			for( int slice = 0; character != null && slice < 3; slice++ )
			{
				var props = character.GetPropertiesForSliceType( (CharacterSlice.Type)slice );
				if( props != null )
				{
					props.unlockedValue.Value = 0;
				}
			}
		}
	}

	public void TestHeyzap()
	{
		Heyzap.HeyzapAds.ShowMediationTestSuite();
	}

	public void MakeNextDeliveryAvailable()
	{
		var completionTime = Inventory.Instance.TimeOfNextFreeGift;
		// Only moves a gift that is already scheduled; if the timer was never set, nothing
		// changes.
		if( completionTime.HasBeenSet )
		{
			completionTime.SetToNow();
		}
	}

	public void MakeNextDeliveryAvailableIn10Seconds()
	{
		var completionTime = Inventory.Instance.TimeOfNextFreeGift;
		if( completionTime.HasBeenSet )
		{
			completionTime.TimeUntil = TimeSpan.FromSeconds( 10.0 );
		}
	}

	public void MakeNextAdAvailable()
	{
		// Places the last ad watch an hour in the past.
		Inventory.Instance.TimeOfLastAdWatch.TimeSince = TimeSpan.FromHours( 1.0 );
	}

	public void SetWindowToCaptureSize()
	{
		DebugOptions.Force_9x16_AspectRatio = true;
		// 1080 / 3 * 4 is integer arithmetic, 360 * 4 = 1440, so the window becomes 1440 wide by
		// 1920 tall, full screen at 60 Hz.
		Screen.SetResolution( 1080 / 3 * 4, 1920, true, 60 );
	}

	public void CycleLanguage()
	{
		Translations.Instance.CycleLanguage();
	}

	public void ResurectPlayer()
	{
		if( Game.Instance.HasPlayerDied )
		{
			BiPed.Instance.StartRevive();
		}
	}

	public void DistancePlus100()
	{
		Inventory.Instance.DistanceReached.Value += 100;
		Game.Instance.ReloadScene();
	}

	public void DistanceMinus100()
	{
		// Clamped at zero, so 50 becomes 0 rather than -50; the scene is then reloaded so the new
		// distance takes effect.
		Inventory.Instance.DistanceReached.Value = Mathf.Max( 0, Inventory.Instance.DistanceReached.Value - 100 );
		Game.Instance.ReloadScene();
	}

	//
	//  Events
	//
	public event SROptionsPropertyChanged PropertyChanged;

	/// <summary>
	/// The null check skips raising the event when nothing is subscribed.
	/// </summary>
	public void OnPropertyChanged( string propertyName )
	{
		if( PropertyChanged != null )
			PropertyChanged( this, propertyName );
	}

}
