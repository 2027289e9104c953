/*
 * Tracks each player stat both per round and as a lifetime total, and checks level objectives and
 * item unlocks against those counters. It stores them through SaveGame keys. InitializeStats must
 * run before anything else: it sizes the arrays, builds the item lookup and rolls the daily
 * objectives from the date seed, then loads saved values and marks items unlocked by past levels.
 * UpdateStat feeds the counters, completes matching objectives and sets a pending level-up flag,
 * which DoLevelup applies later. A player is at max level when Level equals mLevelDefs.Length + 1;
 * from then on the daily objectives replace the level objectives.
 */
using System;
using UnityEngine;

[System.Serializable]
public class PlayerObjective
{
	public PlayerStatType mType;
	/// <summary>
	/// When true the objective is checked against mStatsTotals, otherwise against
	/// mCurrentRoundStats.
	/// </summary>
	public bool mIsLifetimeTotal;
	/// <summary>
	/// The objective is met once the chosen counter is greater than or equal to this value.
	/// </summary>
	public int mValue;
}

[System.Serializable]
public class RandomObjectiveParms
{
	public PlayerStatType type;
	/// <summary>
	/// minVal and maxVal go to the int overload of UnityEngine.Random.Range, whose upper bound is
	/// exclusive, so min 5 and max 10 yield 5 to 9.
	/// </summary>
	public int minVal;
	public int maxVal;
}

[System.Serializable]
public class RandomObjectiveCollection
{
	/// <summary>
	/// Each day one entry is picked at random from each non-empty collection, and an empty
	/// collection adds no objective.
	/// </summary>
	public RandomObjectiveParms[] mParms;
}

[System.Serializable]
public class PlayerAbility
{
	public Texture Icon;
	public string Description;
	public ItemID Item;		//NOTE: ItemUnlock must be the correct item in order for this to work!
}

[System.Serializable]
public class ItemUnlock
{
	public ItemID mItemID;
	public string mItemName;
	public string mItemDesc;
	public Texture mItemTexture;
}

[System.Serializable]
public class PlayerLevelDefinition
{
	/// <summary>
	/// Every entry must have its mObjectiveStates flag set before CheckLevelup reports the level
	/// complete.
	/// </summary>
	public PlayerObjective[] Objectives;
	public ItemID mItemUnlock;	//If not None, this item will be unlocked when this level is reached.
}

[System.Serializable]
public class PlayerCurrentStats
{
	/// <summary>
	/// Both arrays are indexed by (int)PlayerStatType; only the lifetime totals are saved, each
	/// under its enum name.
	/// </summary>
	public int[] mStatsTotals;
	public int[] mCurrentRoundStats;

	public int Level = 1;		//Corresponds to LevelDefs array+1 (First element of LevelDefs is level 2, being the first level after the player is 'born')

	/// <summary>
	/// Set by CheckLevelup and cleared by DoLevelup, which the caller must invoke to actually
	/// advance.
	/// </summary>
	public bool mPendingLevelup;
	/// <summary>
	/// Persistent completion flags whose indices match the array returned by GetCurrentObjectives;
	/// SetPlayerStatLevel reallocates them, which clears them.
	/// </summary>
	public bool[] mObjectiveStates;
	/// <summary>
	/// Per-round flags, so the HUD notification fires at most once per objective per round.
	/// </summary>
	public bool[] mThisRoundCompletedObjectives;

	/// <summary>
	/// Each slot holds an index into mAbilityDefs, or -1 when empty.
	/// </summary>
	public int[] mAssignedAbilities = new int[3];

	/// <summary>
	/// Indexed by (int)ItemID and rebuilt from Level on every load.
	/// </summary>
	public bool[] mUnlockedItems;

	/// <summary>
	/// Date seed stamped at the last initialization; a mismatch on load discards daily objective
	/// progress.
	/// </summary>
	public int mSaveDateCode;

	/// <summary>
	/// Decides whether clearing a region also counts toward Regions_NoCollisions.
	/// </summary>
	public bool bCollidedThisRegion;
}

public class PlayerStats : MonoBehaviour
{
	/// <summary>
	/// Element i holds the objectives that take the player from level i+1 to i+2, so N entries make
	/// N+1 the max level.
	/// </summary>
	public PlayerLevelDefinition[] mLevelDefs;
	public ItemUnlock[] mItemDefs;
	public PlayerAbility[] mAbilityDefs;
	public RandomObjectiveCollection[] mDailyObjectiveDefs = new RandomObjectiveCollection[3];

	/// <summary>
	/// Static, so every instance shares the set rolled by the latest InitializeStats call.
	/// </summary>
	public static PlayerObjective[] mDailyObjectives;

	/// <summary>
	/// Maps (int)ItemID to a position in mItemDefs, or -1 when no definition exists.
	/// </summary>
	static int[] mItemLookup;
	bool initializedItemLookup = false;
	int numStats;

	#region Item lookups
	/// <summary>
	/// Fills every slot with -1, then writes each definition's position; if two definitions share
	/// an ItemID, the later one wins.
	/// </summary>
	void InitItemLookup()
	{
		initializedItemLookup = true;
		mItemLookup = new int[Enum.GetValues(typeof(ItemID)).Length];
		for (int i = 0; i < mItemLookup.Length; i++)
		{
			mItemLookup[i] = -1;
		}
		for (int i = 0; i < mItemDefs.Length; i++)
		{
			mItemLookup[(int)mItemDefs[i].mItemID] = i;
		}
	}

	/// <summary>
	/// Returns null before InitItemLookup has run and for IDs without a definition.
	/// </summary>
	public ItemUnlock GetItemUnlock(ItemID id)
	{
		if (mItemLookup == null)
		{
			return null;
		}

		int i = mItemLookup[(int)id];
		if (i >= 0)
		{
			return mItemDefs[i];
		}

		return null;
	}

	public bool IsItemUnlocked(PlayerCurrentStats stats, ItemID itemID)
	{
		return stats.mUnlockedItems[(int)itemID];
	}

	/// <summary>
	/// True only when the item is unlocked and some slot points to an ability definition whose Item
	/// matches.
	/// </summary>
	public bool IsAbilityActive(PlayerCurrentStats stats, ItemID abilityID)
	{
		if (!IsItemUnlocked(stats, abilityID))
		{
			return false;
		}

		for (int i = 0; i < stats.mAssignedAbilities.Length; i++)
		{
			if (stats.mAssignedAbilities[i] != -1 && mAbilityDefs[stats.mAssignedAbilities[i]].Item == abilityID)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Activating with slotIdx -1 overwrites slot 0; deactivating clears the given slot without
	/// checking which ability it held.
	/// </summary>
	public void SetAbilityActive(PlayerCurrentStats stats, int abilityIdx, int slotIdx, bool active)
	{
		if (active)
		{
			if (slotIdx == -1) slotIdx = 0;
			stats.mAssignedAbilities[slotIdx] = abilityIdx;
		}
		else
		{
			stats.mAssignedAbilities[slotIdx] = -1;
		}
	}

	int TierIndex(PlayerCurrentStats stats)
	{
		// Level 1 maps to mLevelDefs[0].
		return stats.Level - 1;
	}

	bool IsMaxLevel(PlayerCurrentStats stats)
	{
		// For example, with 4 definitions the max level is 5.
		return stats.Level == mLevelDefs.Length + 1;
	}
	#endregion

	#region Serialization

	/// <summary>
	/// One ref parameter serves both directions, so a single call list defines the keys and order
	/// for saving and loading alike; the result is always true.
	/// </summary>
	bool SerializeItem(ref int val, string key, bool save, int defaultVal)
	{
		if (save)
		{
			SaveGame.SetInt(key, val, false);
			return true;
		}
		else
		{
			val = SaveGame.GetInt(key, defaultVal);
			return true;
		}
	}

	public void SaveToDisk(PlayerCurrentStats stats)
	{
		SerializeStats(stats, true);
	}

	/// <summary>
	/// When loading, Level is read first and passed to SetPlayerStatLevel, so the objective arrays
	/// match that level's objective count before their flags are read; at max level that count
	/// comes from mDailyObjectives, which must already exist.
	/// </summary>
	bool SerializeStats(PlayerCurrentStats stats, bool save)
	{
		SerializeItem(ref stats.Level, "Stats.Level", save, 1);
		if (!save)
		{
			// Size the objective states for the loaded level before they are read.
			SetPlayerStatLevel(stats, stats.Level);
		}

		// Enum names are the save keys, so renaming a PlayerStatType member leaves its saved total
		// behind.
		var statNames = Enum.GetNames(typeof(PlayerStatType));

		if (statNames.Length != stats.mStatsTotals.Length)
		{
			Debug.LogError("Error trying to serialize player stats!");
			return false;
		}

		for (int i = 0; i < statNames.Length; i++)
		{
			SerializeItem(ref stats.mStatsTotals[i], statNames[i], save, 0);
		}

		for(int i = 0; i < stats.mAssignedAbilities.Length; i++)
		{
			SerializeItem(ref stats.mAssignedAbilities[i], "ability_slot_" + i, save, -1);
		}

		//Objectives in the save file are only ever valid if loaded during a specified day.
		PlayerObjective[] currentObjectives = GetCurrentObjectives(stats);
		// Flags are saved as 0/1 under ObjectiveState_i, where i is relative to the current
		// level's or day's list.
		for (int i = 0; i < currentObjectives.Length; i++)
		{
			int temp = stats.mObjectiveStates[i] ? 1 : 0;
			SerializeItem(ref temp, "ObjectiveState_" + i, save, 0);
			if (!save)
			{
				stats.mObjectiveStates[i] = temp == 1;
			}
		}

		SerializeItem(ref stats.mSaveDateCode, "datecode", save, -1);

		return true;
	}

	public void InitializeStats(PlayerCurrentStats stats)
	{
		// Cached here for the loop bound in ResetRound.
		numStats = Enum.GetValues(typeof(PlayerStatType)).Length;

		stats.mStatsTotals = new int[numStats];
		stats.mCurrentRoundStats = new int[numStats];

		// All slots start empty; saved values replace them during loading.
		stats.mAssignedAbilities[0] = -1;
		stats.mAssignedAbilities[1] = -1;
		stats.mAssignedAbilities[2] = -1;

		// Sizes the objective arrays for level 1 in case nothing is loaded.
		SetPlayerStatLevel(stats, 1);

		InitItemLookup();

		//Set up daily objectives based on our date seed.
		UnityEngine.Random.seed = GameState.GetDateSeed();
		//Check to see how many daily objectives we should be using
		int numObjectives = 0;
		// Counts the non-empty collections; the fill loop below skips the empty ones.
		for (int i = 0; i < mDailyObjectiveDefs.Length; i++)
		{
			// The generator was seeded just above, so the draws below repeat for the same date
			// seed.
			if (mDailyObjectiveDefs[i].mParms.Length > 0)
			{
				numObjectives++;
			}
		}
		// Sized to the non-empty collections, and dailyIdx fills it without gaps.
		mDailyObjectives = new PlayerObjective[numObjectives];
		int dailyIdx = 0;
		for (int i = 0; i < mDailyObjectiveDefs.Length; i++)
		{
			if (mDailyObjectiveDefs[i].mParms != null && mDailyObjectiveDefs[i].mParms.Length > 0)
			{
				RandomObjectiveCollection col = mDailyObjectiveDefs[i];
				// The exclusive upper bound of Range(0, Length) always gives a valid index.
				RandomObjectiveParms parms = col.mParms[UnityEngine.Random.Range(0, col.mParms.Length)];
				PlayerObjective obj = new PlayerObjective();
				obj.mType = parms.type;
				obj.mValue = UnityEngine.Random.Range(parms.minVal, parms.maxVal);
				// Daily objectives are always measured within a single round.
				obj.mIsLifetimeTotal = false;
				mDailyObjectives[dailyIdx++] = obj;
			}
		}

		//Load saved stats from disk
		SerializeStats(stats, false);

		stats.mUnlockedItems = new bool[mItemLookup.Length]; //Make sure ItemID.Max == mItemLookup.Length!

		// Each level already passed grants its definition's item; Level 3 applies mLevelDefs[0]
		// and mLevelDefs[1].
		for (int i = 0; i < stats.Level - 1; i++)
		{
			int itemID = (int)mLevelDefs[i].mItemUnlock;
			stats.mUnlockedItems[itemID] = true;
		}


		// Only daily objectives depend on the date, so level objective flags survive a day change.
		if (IsMaxLevel(stats) && GameState.GetDateSeed() != stats.mSaveDateCode)
		{
			//Our daily objectives have been changed, so forget any save game for those objectives.
			for (int i = 0; i < stats.mObjectiveStates.Length; i++)
			{
				stats.mObjectiveStates[i] = false;
			}
		}
		// The new stamp is written at the next SaveToDisk.
		stats.mSaveDateCode = GameState.GetDateSeed();
	}

	#endregion

	#region Public Interface

	/// <summary>
	/// Zeros the round counters and reallocates the per-round completion flags for the current
	/// objective list, leaving the persistent flags alone.
	/// </summary>
	public void ResetRound(PlayerCurrentStats stats)
	{
		for (int i = 0; i < numStats; i++)
		{
			stats.mCurrentRoundStats[i] = 0;
		}

		stats.bCollidedThisRegion = false;

		int tierIndex = TierIndex(stats);
		if (!IsMaxLevel(stats))
		{
			int numNewObjectives = mLevelDefs[tierIndex].Objectives.Length;
			stats.mThisRoundCompletedObjectives = new bool[numNewObjectives];
		}
		else
		{
			//If we're at max level, the player just gets to keep accumulating daily objectives
			stats.mThisRoundCompletedObjectives = new bool[mDailyObjectives.Length];
		}
	}

	/// <summary>
	/// Adds the delta to both counters, applies side effects for special stats, then tests each
	/// unfinished objective of that type; any completion triggers CheckLevelup.
	/// </summary>
	public void UpdateStat(PlayerCurrentStats stats, PlayerStatType type, int deltaAmount)
	{
		stats.mCurrentRoundStats[(int)type] += deltaAmount;
		stats.mStatsTotals[(int)type] += deltaAmount;

		switch (type)
		{
			case PlayerStatType.RegionsCleared:
				if (!stats.bCollidedThisRegion)
				{
					// The recursive call runs the whole update for Regions_NoCollisions, including
					// its own objective checks.
					UpdateStat(stats, PlayerStatType.Regions_NoCollisions, 1);
				}
				stats.bCollidedThisRegion = false;
				break;
			case PlayerStatType.Collisions:
				//Collisions in a single round is a negative-objective, so reset the relevant stats
				stats.mCurrentRoundStats[(int)PlayerStatType.Regions_NoCollisions] = 0;
				// Zeroing both counters makes the stat count consecutive clean regions, and
				// SaveToDisk below persists the reset at once.
				stats.mStatsTotals[(int)PlayerStatType.Regions_NoCollisions] = 0;
				stats.bCollidedThisRegion = true;
				SaveToDisk(stats);
				break;
			default:
				break;
		}

		PlayerObjective[] currentObjectives = GetCurrentObjectives(stats);

		for (int i = 0; i < currentObjectives.Length; i++)
		{
			PlayerObjective obj = currentObjectives[i];

			// Skipping completed objectives keeps the HUD from being notified again.
			if (obj.mType == type && !stats.mObjectiveStates[i])
			{
				if (CheckObjectiveState(stats, obj, i))
				{
					CheckLevelup(stats);
				}
			}
		}
	}

	/// <summary>
	/// Returns the stored array itself, so changing elements changes the definitions.
	/// </summary>
	public PlayerObjective[] GetCurrentObjectives(PlayerCurrentStats stats)
	{
		if (IsMaxLevel(stats))
		{
			return mDailyObjectives;
		}
		
		int tierIndex = TierIndex(stats);
		return mLevelDefs[tierIndex].Objectives;
	}

	/// <summary>
	/// At max level each completed daily objective adds 0.05; two of three completed gives 1.10.
	/// Below max level the result is 1.0.
	/// </summary>
	public float GetScoreMultiplier(PlayerCurrentStats stats)
	{
		float baseMulti = 1.0f;
		const float MULTI_CHUNK = 0.05f;

		if (IsMaxLevel(stats))
		{
			for (int i = 0; i < stats.mObjectiveStates.Length; i++)
			{
				if (stats.mObjectiveStates[i])
				{
					baseMulti += MULTI_CHUNK;
				}
			}
		}

		return baseMulti;
	}

	

	/// <summary>
	/// The HUD is notified only the first time an objective is met this round; the result is true
	/// whenever the threshold is met, even if it was already flagged.
	/// </summary>
	bool CheckObjectiveState(PlayerCurrentStats stats, PlayerObjective obj, int currentIdx)
	{
		bool objectiveCompleted;

		if (obj.mIsLifetimeTotal)
		{
			objectiveCompleted = stats.mStatsTotals[(int)obj.mType] >= obj.mValue;
		}
		else
		{
			objectiveCompleted = stats.mCurrentRoundStats[(int)obj.mType] >= obj.mValue;
		}

		if (objectiveCompleted)
		{
			if (!stats.mThisRoundCompletedObjectives[currentIdx])
			{
				//We just got this one this round, so play the animation.
				GameState.Instance().mPlayer.GetComponent<RaceTheSunHUD>().NotifyCompletedObjective();
			}

			stats.mObjectiveStates[currentIdx] = true;
			stats.mThisRoundCompletedObjectives[currentIdx] = true;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Re-evaluates every objective of the level, not only the updated stat, so lifetime objectives
	/// that are already met complete as well; at max level this always returns false.
	/// </summary>
	bool CheckLevelup(PlayerCurrentStats stats)
	{
		PlayerObjective[] currentObjectives = GetCurrentObjectives(stats);

		int tierIndex = TierIndex(stats);

		if (!IsMaxLevel(stats))
		{
			PlayerLevelDefinition curLevel = mLevelDefs[tierIndex];

			bool levelComplete = true;
			for (int i = 0; i < curLevel.Objectives.Length; i++)
			{
				CheckObjectiveState(stats, curLevel.Objectives[i], i);
				if (!stats.mObjectiveStates[i])
				{
					levelComplete = false;
				}
			}

			if (levelComplete)
			{
				//This round had enough to carry us into the next level. We need to wait until the end of the round to level.
				stats.mPendingLevelup = true;
				return true;
			}
		}
		return false;
	}

	public void DoLevelup(PlayerCurrentStats stats)
	{
		//At this point, we should already have the completed objectives in CurrentStats and we just need to go store them
		//so the player is handed an objective for the next idx of mLevelObjectives
		PlayerLevelDefinition objectiveConfig = GetObjectiveInfoForCurrentLevel(stats);

		// Precondition: the player must be below max level, since the definition is null at max
		// level.
		if(objectiveConfig.mItemUnlock != ItemID.None)
		{
			stats.mUnlockedItems[(int)objectiveConfig.mItemUnlock] = true;
		}

		// This reallocates the objective flags, clearing the completion state of the level just
		// left.
		SetPlayerStatLevel(stats, stats.Level + 1);
		stats.mPendingLevelup = false;

		// SecondsPlayed is divided by 60 to get minutes. For example, 150 gives 2.
		int playedMinutes = stats.mStatsTotals[(int)PlayerStatType.SecondsPlayed] / 60;
		// Uses the new level number in the event names.
		Analytics.TrackEvent("Gameplay", "Reached_Level_" + stats.Level, "Total_Minutes_Played", playedMinutes);
		Analytics.TrackPageView("Reached_Level_" + stats.Level);

		ResetRound(stats);
		// The round counters were just zeroed, so only lifetime objectives can complete during
		// this check.
		CheckLevelup(stats);		//Make sure we didn't get enough progress during this level to level up again.
	}

	/// <summary>
	/// level is a raw index into mLevelDefs, and stats is not read.
	/// </summary>
	public PlayerLevelDefinition GetLevelDef(PlayerCurrentStats stats, int level)
	{
		return mLevelDefs[level];
	}

	/// <summary>
	/// Replaces both flag arrays with fresh ones sized to the level's objectives, or to the daily
	/// list at max level.
	/// </summary>
	public void SetPlayerStatLevel(PlayerCurrentStats stats, int level)
	{
		stats.Level = level;
		//Set up our new objectives data.
		int tierIndex = TierIndex(stats);
		int objectiveCount = 0;
		if (IsMaxLevel(stats))
		{
			objectiveCount = mDailyObjectives.Length;
		}
		else
		{
			objectiveCount = mLevelDefs[tierIndex].Objectives.Length;
		}
		stats.mObjectiveStates = new bool[objectiveCount];
		stats.mThisRoundCompletedObjectives = new bool[objectiveCount];
	}

	public int GetStat(PlayerCurrentStats stats, PlayerStatType type, bool lifetimeTotal)
	{
		if (lifetimeTotal)
		{
			return stats.mStatsTotals[(int)type];
		}
		else
		{
			return stats.mCurrentRoundStats[(int)type];
		}
	}

	public int GetNumObjectivesForCurrentLevel(PlayerCurrentStats stats)
	{
		int tierIndex = TierIndex(stats);
		// At max level tierIndex equals mLevelDefs.Length, so this returns 0.
		if (tierIndex < mLevelDefs.Length)
		{
			return mLevelDefs[tierIndex].Objectives.Length;
		}
		return 0;
	}

	public PlayerLevelDefinition GetObjectiveInfoForCurrentLevel(PlayerCurrentStats stats)
	{
		int tierIndex = TierIndex(stats);
		if (!IsMaxLevel(stats))
		{
			return mLevelDefs[tierIndex];
		}
		//If we're at max level, return null since we don't have any more LevelObjectives.
		return null;
	}
	#endregion	

	#region Presentation Helpers

	public static string GetObjectiveComparisonDesc(int val)
	{
		// "n0" adds group separators and no decimals under the current culture, so 12500 becomes
		// "12,500" in en-US.
		return val.ToString("n0");
	}

	public static string GetObjectiveTypeDescr(PlayerObjective obj)
	{
		// Stat types without a case below keep this text.
		string stringRep = "UNKNOWN OBJECTIVE";
		switch (obj.mType)
		{
			case PlayerStatType.CoinsCollected:
				stringRep = obj.mIsLifetimeTotal ? "Collect " + GetObjectiveComparisonDesc(obj.mValue) + " total Tris" : "Collect " + GetObjectiveComparisonDesc(obj.mValue) + " Tris in a round";
				break;
			case PlayerStatType.Score:
				stringRep = obj.mIsLifetimeTotal ? "Score " + GetObjectiveComparisonDesc(obj.mValue) + " total points" : "Score " + GetObjectiveComparisonDesc(obj.mValue) + " points in a round";
				break;
			case PlayerStatType.RegionsCleared:
				stringRep = obj.mIsLifetimeTotal ? "Clear " + GetObjectiveComparisonDesc(obj.mValue) + " Regions total" : "Clear " + GetObjectiveComparisonDesc(obj.mValue) + " Regions in a round";
				break;
			case PlayerStatType.RoundsPlayed:
				// RoundsPlayed and SunsetsReached word their per-round variants differently from
				// the other stats.
				stringRep = obj.mIsLifetimeTotal ? "Play " + GetObjectiveComparisonDesc(obj.mValue) + " Rounds" : "[Unsupported objective type: RoundsPlayed, mIsLifetimeTotal = false]";
				break;
			case PlayerStatType.SunsetsReached:
				stringRep = obj.mIsLifetimeTotal ? "Reach " + GetObjectiveComparisonDesc(obj.mValue) + " Sunsets" : "Survive until sunset in a round";
				break;
			case PlayerStatType.Collisions:
				stringRep = obj.mIsLifetimeTotal ? "Collide with " + GetObjectiveComparisonDesc(obj.mValue) + " objects" : "Collide with " + GetObjectiveComparisonDesc(obj.mValue) + " objects in one round";
				break;
			case PlayerStatType.Regions_NoCollisions:
				stringRep = obj.mIsLifetimeTotal ? "Clear " + GetObjectiveComparisonDesc(obj.mValue) + " consecutive Regions with no collisions" : "Clear " + GetObjectiveComparisonDesc(obj.mValue) + " consecutive Regions in one match, with no collisions";
				break;
			case PlayerStatType.SpeedBoosts_Collected:
				stringRep = obj.mIsLifetimeTotal ? "Collect " + GetObjectiveComparisonDesc(obj.mValue) + " total Boosters" : "Collect " + GetObjectiveComparisonDesc(obj.mValue) + " Boosters in one round";
				break;
			case PlayerStatType.JumpPowerupsUsed:
				stringRep = obj.mIsLifetimeTotal ? "Use the Jump ability " + GetObjectiveComparisonDesc(obj.mValue) + " times total" : "Use the Jump ability " + GetObjectiveComparisonDesc(obj.mValue) + " times in one round";
				break;
			default:
				break;
		}
		return stringRep;
	}

	public static string GetObjectiveDescription(PlayerObjective obj)
	{
		return GetObjectiveTypeDescr(obj);
	}

	public bool GetObjectiveProgress(PlayerCurrentStats stats, PlayerObjective obj, int objIndex, out int progress, out bool bCompleted)
	{
		// Completed objectives report progress -1; the return value is always true.
		bCompleted = stats.mObjectiveStates[objIndex];
		if (bCompleted)
		{
			progress = -1;
			return true;
		}

		if (obj.mIsLifetimeTotal)
		{
			progress = stats.mStatsTotals[(int)obj.mType];
		}
		else
		{
			progress = stats.mCurrentRoundStats[(int)obj.mType];
		}
		return true;
	}

	#endregion

	/// <summary>
	/// Adds each objective's target value to its stat, so any counter that starts at zero or more
	/// reaches the threshold; this sets the pending flag, but DoLevelup must still be called.
	/// </summary>
	public void ForceLevelUp(PlayerCurrentStats stats)
	{
		PlayerObjective[] currentObjectives = GetCurrentObjectives(stats);

		for (int i = 0; i < currentObjectives.Length; i++)
		{
			var type = currentObjectives[i].mType;
			int val = currentObjectives[i].mValue;
			UpdateStat(stats, type, val);
		}
	}
}
