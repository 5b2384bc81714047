/*
 * Loads the achievement asset from Resources on first access and, in play mode, links each
 * achievement to a static "<id>IsUnlocked" method of this class and to a saved inventory flag.
 * CheckAchievements then unlocks achievements that are already saved as unlocked, or that pass
 * their method and every inventory requirement.
 */
using UnityEngine;

[CreateAssetMenu]
public class Achievements : ScriptableObject
{
	static Achievements __instance;
	public Achievement[] achievements = null;
	public static Achievements Instance
	{
		get
		{
			if(__instance == null)
			{
				__instance = (Achievements)Resources.Load("Achievements");
				if(__instance != null && Application.isPlaying)
				{
					__instance.InitAchievements();
				}
			}
			
			return __instance;
		}
	}
	
	public void InitAchievements()
	{
		foreach(var a in achievements)
		{
			a.isUnlockedMethod = Utils.GetStaticDelegateWithName<Achievement.IsUnlocked>(GetType(), a.id + "IsUnlocked");
			a.unlockedSaveValue = Inventory.Instance.GetItem("AchievementUnlocked_" + a.id);
		}
	}
	
	public void CheckAchievements()
	{
		foreach(var a in achievements)
		{
			if(!a.hasUnlockedThisSession)
			{
				// An achievement with neither requirements nor a method can only unlock from its
				// saved flag.
				bool canBeUnlocked = a.requirements.Length > 0 || a.isUnlockedMethod != null;
				// A saved unlock skips the checks but is still reported to Leaderboards once.
				if(a.unlockedSaveValue.Bool)
				{
					canBeUnlocked = true;
				}
				else
				{
					if(a.isUnlockedMethod != null)
					{
						if(!a.isUnlockedMethod())
						{
							canBeUnlocked = false;
						}
					}
				
					foreach(var req in a.requirements)
					{
						if(req.inventoryItem == null || req.inventoryItem.Value < req.minimumValue)
						{
							canBeUnlocked = false;
							break;
						}
					}
				}

				// Without authentication nothing is marked, so a later call tries again.
				if(canBeUnlocked && Leaderboards.IsAuthenticated)
				{
					a.unlockedSaveValue.Bool = true;
					a.hasUnlockedThisSession = true;
					Leaderboards.UnlockAchievement(a);
				}
			}
		}
	}
	
	public static bool EquipWholeSetIsUnlocked()
	{
		BiPed bp = BiPed.Instance;
		// Only counts before the character starts stepping.
		if(bp != null && !bp.HasStartedStepping)
		{
			int charID = bp.characterIndex;
			// Index 0 never qualifies, so slices 1 and 2 must both match a nonzero character
			// index.
			if(charID > 0 && bp.properties.characterProperties.canBeUnlockedInLauncher)
			{
				for(int i = 1;i < 3;++i)
				{
					CharacterSlice cs = bp.GetMatchingSlice(i);
					if(cs.characterIndex != charID) return false;
				}
				return true;
			}
		}
		return false;
	}
	
	public static bool SeeTheDevelopersIsUnlocked()
	{
		// Needs the credits amount above 0.99 while in settings.
		return Game.Instance.IsInSettings && Game.Instance.creditsSettingsMenuAmount > 0.99f;
	}
	
	public Achievement GetAchievementById(string id)
	{
		foreach(var a in achievements)
		{
			if(id == a.id) return a;
		}
		return null;
	}
}
