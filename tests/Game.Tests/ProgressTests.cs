using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ProgressTests
{
	/// <summary>
	/// Writes a one-run prefs file and adds gameversion 6 unless one is given, because a save from
	/// another version is wiped at first use.
	/// </summary>
	static string Prefs(params string[] lines)
	{
		string file = Path.GetTempFileName();
		File.WriteAllLines(file, lines.Any(l => l.StartsWith("gameversion")) ? lines : lines.Append("gameversion\t6"));
		return file;
	}

	/// <summary>
	/// Clicks the centre of the last drawn copy of an image, which is the one on top.
	/// </summary>
	static void ClickImage(string image)
	{
		Rect r = Engine.Drawn.Last(d => d.text == image).rect;
		Play.Do($"mouse {r.x + r.width / 2} {r.y + r.height / 2}", "click", "run 1");
	}

	[Fact]
	public void ALevelUpIsShownSavedAndLoadedInTheNextRun()
	{
		string prefs = Prefs();
		GameState state = Play.StartRound(prefsFile: prefs);
		// L only marks a level-up as pending; it is shown after the round ends on the tower.
		Play.PressForPhysics("L");
		Assert.True(state.mPlayer.Stats().mPendingLevelup);
		Play.Until(() => Play.Shows("[X] Collect 3 Tris in a round"), 60);
		Play.PlaceAhead(Play.Tower, 300);
		Play.Until(() => Play.Shows("NEW LEVEL: 2"), 1000);
		// Next must dismiss the level-up screen before DEATH can show.
		Play.Do("click Next");
		Play.Until(() => Play.Shows("DEATH"), 1000);
		int score = state.mPlayer.Score();
		// The next Start reads the same prefs file, so level, objectives and best score must
		// already be written to it.
		Engine.Quit();

		Play.Start(prefs);
		Play.Run(30);
		Assert.True(Play.Shows("Player Level: 2"));
		Assert.True(Play.Shows("[  ] Clear 1 Regions in a round"));
		Play.Do("click MORE STATS", "run 1");
		// The best score is formatted with thousands separators ("n0").
		Assert.True(Play.Shows("Best Score: " + score.ToString("n0")));
	}

	[Fact]
	public void RoundObjectivesStartAgainEachRoundWhileLifetimeOnesAddUp()
	{
		Play.Start();
		Player player = GameState.Instance().mPlayer;
		PlayerStats rules = player.mStatsTemplate;
		PlayerCurrentStats stats = player.Stats();
		for (int round = 0; round < 2; round++)
		{
			// ResetRound clears round progress but not lifetime totals: two rounds of 2 coins give
			// a lifetime count of 4, while only the third objective is done.
			rules.ResetRound(stats);
			rules.UpdateStat(stats, PlayerStatType.RoundsPlayed, 1);
			rules.UpdateStat(stats, PlayerStatType.CoinsCollected, 2);
		}
		Assert.Equal(new[] { false, false, true }, stats.mObjectiveStates);
		Assert.Equal(4, rules.GetStat(stats, PlayerStatType.CoinsCollected, true));
		// One more coin and a 5000-point score complete the rest, leaving a level-up pending.
		rules.UpdateStat(stats, PlayerStatType.CoinsCollected, 1);
		rules.UpdateStat(stats, PlayerStatType.Score, 5000);
		Assert.True(stats.mPendingLevelup);
	}

	[Fact]
	public void ACollisionEndsTheNoCollisionStreak()
	{
		Play.Start(Prefs("Stats.Level\t4"));
		Player player = GameState.Instance().mPlayer;
		PlayerStats rules = player.mStatsTemplate;
		PlayerCurrentStats stats = player.Stats();
		rules.UpdateStat(stats, PlayerStatType.RegionsCleared, 1);
		Assert.Equal(1, rules.GetStat(stats, PlayerStatType.Regions_NoCollisions, true));
		rules.UpdateStat(stats, PlayerStatType.Collisions, 1);
		Assert.Equal(0, rules.GetStat(stats, PlayerStatType.Regions_NoCollisions, true));
		// The region flown through during the collision does not count once cleared; only the next
		// two clears do, and they complete objective 1.
		rules.UpdateStat(stats, PlayerStatType.RegionsCleared, 1);
		Assert.Equal(0, rules.GetStat(stats, PlayerStatType.Regions_NoCollisions, false));
		rules.UpdateStat(stats, PlayerStatType.RegionsCleared, 1);
		rules.UpdateStat(stats, PlayerStatType.RegionsCleared, 1);
		Assert.Equal(2, rules.GetStat(stats, PlayerStatType.Regions_NoCollisions, true));
		Assert.True(stats.mObjectiveStates[1]);
	}

	[Fact]
	public void DailyObjectivesAtTheTopLevelRaiseTheMultiplierAndANewDayClearsThem()
	{
		int today = GameState.GetDateSeed();
		string prefs = Prefs("Stats.Level\t5", "ObjectiveState_0\t1", "datecode\t" + today);
		GameState state = Play.Start(prefs);
		Play.Run(30);
		Player player = state.mPlayer;
		Assert.True(Play.Shows("Today's objectives (complete each for a 5% point multiplier):"));
		// Three daily objectives at 5% each: one saved as done gives 1.05.
		Assert.Equal(3, PlayerStats.mDailyObjectives.Length);
		Assert.Equal(1.05f, player.mStatsTemplate.GetScoreMultiplier(player.Stats()), 4);
		// At level 5, ForceLevelUp completes the daily objectives: 3 × 5% gives 1.15.
		player.mStatsTemplate.ForceLevelUp(player.Stats());
		Assert.Equal(1.15f, player.mStatsTemplate.GetScoreMultiplier(player.Stats()), 4);

		Play.Do("click PLAY");
		Play.Until(() => player.Distance() > 400);
		Play.PlaceAhead(Play.Tower, 300);
		Play.Until(() => Play.Shows("DEATH"), 1000);
		Assert.True(Play.Shows("Bonus Multiplier: 15%"));

		// A datecode from another day drops the saved daily states, so the multiplier is back to
		// 1.
		Play.Start(Prefs("Stats.Level\t5", "ObjectiveState_0\t1", "datecode\t" + (today + 1)));
		Assert.Equal(1f, GameState.Instance().mPlayer.mStatsTemplate.GetScoreMultiplier(GameState.Instance().mPlayer.Stats()));
	}

	[Fact]
	public void ASaveLoadsWhateverTheObjectiveCountAndEmptyDailySetsAreSkipped()
	{
		Play.Start(Prefs("Stats.Level\t5", "ObjectiveState_3\t1", "datecode\t" + GameState.GetDateSeed()));
		PlayerStats rules = GameState.Instance().mPlayer.mStatsTemplate;
		RandomObjectiveCollection[] daily = rules.mDailyObjectiveDefs;
		// The empty set is skipped, so four usable sets give four states, and saved state 3 lands
		// on the last one.
		rules.mDailyObjectiveDefs = new[] { new RandomObjectiveCollection { mParms = new RandomObjectiveParms[0] }, daily[0], daily[1], daily[2], daily[1] };
		PlayerCurrentStats stats = new PlayerCurrentStats();
		rules.InitializeStats(stats);
		Assert.Equal(new[] { false, false, false, true }, stats.mObjectiveStates);
		Assert.DoesNotContain(null, PlayerStats.mDailyObjectives);
		rules.UpdateStat(stats, PlayerStatType.Collisions, 1);
		Assert.Equal(1, rules.GetStat(stats, PlayerStatType.Collisions, false));
	}

	[Fact]
	public void SavesFromAnotherVersionAreWipedAtFirstUseAndRWipesThem()
	{
		// gameversion 5 differs from the 6 that Prefs writes, so the save is wiped: best score 0
		// and level 1.
		Play.Start(Prefs("gameversion\t5", "LocalHighscore\t999", "Stats.Level\t3"));
		Assert.Equal(0, GameState.Instance().mPlayer.BestScore());
		Assert.Equal(1, GameState.Instance().mPlayer.Stats().Level);

		string prefs = Prefs("LocalHighscore\t999");
		GameState state = Play.StartRound(prefsFile: prefs);
		Assert.Equal(999, PlayerPrefs.GetInt("LocalHighscore"));
		// Holding R for three frames wipes the saves.
		Play.Do("hold R", "run 3", "release R");
		Assert.Equal(0, PlayerPrefs.GetInt("LocalHighscore"));

		// What is saved after the wipe is kept by the next run.
		state.mPlayer.mStatsTemplate.UpdateStat(state.mPlayer.Stats(), PlayerStatType.Collisions, 1);
		Engine.Quit();
		Play.Start(prefs);
		Assert.Equal(1, GameState.Instance().mPlayer.mStatsTemplate.GetStat(GameState.Instance().mPlayer.Stats(), PlayerStatType.Collisions, true));
	}

	[Fact]
	public void AbilitiesAreChosenAboveLevelThreeAndDoTheirJob()
	{
		GameState state = Play.Start(Prefs("Stats.Level\t4"));
		Play.Run(30);
		Player player = state.mPlayer;
		PlayerStats rules = player.mStatsTemplate;
		ClickImage("FullVersionIcon");
		Assert.True(Play.Shows("Only available in full version"));
		// The full-version icon only shows a notice; every slot stays -1, meaning empty.
		Assert.All(player.Stats().mAssignedAbilities, slot => Assert.Equal(-1, slot));

		ClickImage("JumpMasterIcon");
		Assert.True(rules.IsAbilityActive(player.Stats(), ItemID.Ability_JumpMaster));
		Play.Run(1);
		ClickImage("JumpMasterIcon");
		Assert.False(rules.IsAbilityActive(player.Stats(), ItemID.Ability_JumpMaster));
		ClickImage("JumpMasterIcon");
		// JumpMaster raises the jump cap, so 5 of the 7 pickups are taken.
		Assert.Equal(5, Enumerable.Range(0, 7).Count(i => player.NotifyTouchedPowerup(Powerup.PowerupType.PT_Jump, null)));

		ClickImage("MagnetIcon");
		Assert.True(rules.IsAbilityActive(player.Stats(), ItemID.Ability_Magnet));
		// Magnet takes JumpMaster's place.
		Assert.False(rules.IsAbilityActive(player.Stats(), ItemID.Ability_JumpMaster));
		// Hovering the slots, the second holding an ability that has no unlock entry: a tooltip, and no renaming.
		rules.SetAbilityActive(player.Stats(), 2, 1, true);
		Play.Run(1);
		Rect slot = Engine.Drawn.Last(d => d.text == "MagnetIcon").rect;
		Play.Do($"mouse {slot.x + 10} {slot.y + 10}", "run 1");
		Assert.True(Play.Shows("Magnet: Bigger pickup range"));
		Assert.Equal("Player", player.name);
		object[] args = { 0, 0 };
		GameObject coins = (GameObject)state.spawnManager.GetType().GetMethod("GetRandomPowerup", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(state.spawnManager, args);
		// With Magnet active, coin colliders get radius 20, the bigger pickup range.
		Assert.All(coins.GetComponentsInChildren<CapsuleCollider>(), c => Assert.Equal(20f, c.radius));
	}
}
