/*
 * Plays rounds through the Play helpers and checks how a round ends and how stages, the sun,
 * clouds and each powerup change the ship. It also checks that the building layout depends on the
 * day. Play.StartRound uses a clear track, so whatever the ship meets is put on its path with
 * Play.PlaceAhead. Play.Until steps frames until a condition holds, or fails the test at its
 * limit.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RoundTests
{
	[Fact]
	public void HeadOnCrashEndsTheRoundAndMainMenuReturns()
	{
		GameState state = null;
		// The round runs inside Play.Output so that the Finished_Round lines printed at game over
		// are captured for the checks below.
		string output = Play.Output(() =>
		{
			state = Play.StartRound();
			Play.PlaceAhead(Play.Tower, 300);
			Play.Until(() => state.mCurrentState == CurrentGameState.GS_GameOver, 200);
			// The game-over state comes first, and the PLAY AGAIN button follows within 600 more
			// frames.
			Play.Until(() => Play.Shows("PLAY AGAIN"), 600);
		});

		Assert.True(state.mPlayer.Dead());
		Assert.Contains("Finished_Round | dist | " + (int)state.mPlayer.Distance(), output);
		Assert.Contains("Finished_Round | Score | " + state.mPlayer.Score(), output);
		Assert.True(Play.Shows("DEATH"));
		Assert.True(Play.Shows("Score: " + state.mPlayer.Score().ToString("n0")));
		Assert.True(Play.Shows("New High Score!"));
		AudioSource cameraAudio = Camera.main.audio;
		Assert.True(cameraAudio.clip == state.mAudio_GameOver && cameraAudio.loop && cameraAudio.isPlaying);

		Play.Do("click Main Menu", "run 2");
		Assert.Equal(CurrentGameState.GS_IntroScreen, state.mCurrentState);
		Assert.True(Play.Shows("PLAY"));
	}

	[Fact]
	public void SunsetSlowsTheShipAndEndsTheRoundThenPlayAgainStartsTheNext()
	{
		GameState state = Play.StartRound();
		Player player = state.mPlayer;
		// Turning the sun by 200 must set it within 200 frames. The ship then slows and the round
		// ends on its own.
		state.spawnManager.sunPivot.AddRotation(200f, 1f);
		Play.Until(() => state.spawnManager.sunPivot.SunIsSet(), 200);
		float speed = player.mDesiredVelocity.x;
		Play.Run(300);
		Assert.True(player.mDesiredVelocity.x < speed);
		Play.Until(() => state.mCurrentState == CurrentGameState.GS_GameOver, 2000);
		Assert.Equal(1, Play.RoundStat(PlayerStatType.SunsetsReached));

		Play.Until(() => Play.Shows("PLAY AGAIN"), 600);
		Play.Do("click PLAY AGAIN", "run 2");
		Assert.Equal(CurrentGameState.GS_Playing, state.mCurrentState);
		// PLAY AGAIN must keep a single music generator and reset the score. RoundsPlayed, read
		// with true rather than RoundStat's false, counts both rounds.
		Assert.Single(Engine.SceneObjects(), g => g.name == "MusicGenerator");
		Assert.Equal(0, player.Score());
		Assert.Equal(2, player.mStatsTemplate.GetStat(player.Stats(), PlayerStatType.RoundsPlayed, true));
	}

	/// <summary>
	/// Seeding Random before the start leaves the day as the only varying input. The ground
	/// buildings' names and positions form the compared string.
	/// </summary>
	static string Layout(int day)
	{
		UnityEngine.Random.seed = 1;
		Play.Start(day: day);
		Play.Run(60);
		return string.Join(";", Engine.SceneObjects().Where(g => g.tag == "buildings" && g.transform.position.y == 0).Select(g => g.name + g.transform.position));
	}

	[Fact]
	public void TheLayoutFollowsTheDay()
	{
		string first = Layout(100);
		Assert.Contains("Building", first);
		Assert.Equal(first, Layout(100));
		Assert.NotEqual(first, Layout(101));
	}

	[Fact]
	public void CloudsComeOnACloudyLaterStageOnly()
	{
		// Picks the first day whose seed d + 2 makes the first Random.Range(0, 1) exceed 0.5, and
		// expects that day to bring clouds.
		int day = Enumerable.Range(1, 365).First(d => { UnityEngine.Random.seed = d + 2; return UnityEngine.Random.Range(0f, 1f) > 0.5f; });
		GameState state = Play.StartRound(day: day);
		System.Func<bool> clouds = () => GameObject.Find("Cloud0") || GameObject.Find("Cloud1");
		Play.Until(() =>
		{
			Assert.False(clouds() && state.mPlayer.Stage() < 2);
			return state.mPlayer.Stage() == 2;
		}, 6000);
		Play.Until(clouds, 600);
	}

	[Fact]
	public void AStageEndsWithRegionClearedAFasterShipAndCoinsScoreWhatTheyShow()
	{
		GameState state = Play.StartRound();
		Player player = state.mPlayer;
		float stageZeroSpeed = player.CurrentStageSpeed();
		bool cleared = false;
		// The |= keeps the Region Cleared! sighting even if the banner is gone by the frame the
		// stage reaches 1.
		Play.Until(() => (cleared |= Play.Shows("Region Cleared!")) && player.Stage() == 1, 3000);
		Assert.True(player.CurrentStageSpeed() > stageZeroSpeed);
		Assert.Equal(1, Play.RoundStat(PlayerStatType.RegionsCleared));
		Play.Until(() => GameObject.Find("SkyMessage") && GameObject.Find("SkyMessage").GetComponent<TextMesh>().text == "Region2", 3000);

		// At stage 1 a coin is worth twice its points, shown and scored alike; chained coins add 100 each.
		int score = player.Score(), extra = player.ExtraPoints();
		// The three coins chain to 100, 200 and 300, which doubled give 200 + 400 + 600 = 1200.
		// The score range allows for anything else gained in the one frame run.
		foreach (int i in new[] { 1, 2, 3 })
		{
			Assert.True(player.NotifyTouchedPowerup(Powerup.PowerupType.PT_Coin, null));
		}
		Play.Run(1);
		Assert.Equal(1200, player.ExtraPoints() - extra);
		Assert.InRange(player.Score() - score, 1200, 1230);
		Assert.True(Play.Shows("+200") && Play.Shows("+400") && Play.Shows("+600"));
		Play.Run(60);
		// After 60 frames the chain has restarted, so this coin adds 100 × 2 = 200, making 1400.
		player.NotifyTouchedPowerup(Powerup.PowerupType.PT_Coin, null);
		Assert.Equal(1400, player.ExtraPoints() - extra);
	}

	[Fact]
	public void ChainedCoinsOnTheTrackArePickedUp()
	{
		GameState state = Play.StartRound();
		// Prefab 0 is a chain of five coins, worth 100 to 500 undoubled at stage 0, 1500 in all,
		// and every one must be removed.
		GameObject chain = Play.PlaceAhead(Play.PowerupPrefab(0), 300);
		Play.Run(90);
		Assert.Equal(5, Play.RoundStat(PlayerStatType.CoinsCollected));
		Assert.Equal(100 + 200 + 300 + 400 + 500, state.mPlayer.ExtraPoints());
		Assert.Empty(chain.GetComponentsInChildren<Powerup>());
	}

	[Fact]
	public void EachPowerupDoesItsJobAndASecondJumpIsRefused()
	{
		GameState state = Play.StartRound();
		Player player = state.mPlayer;
		SunPivot sun = state.spawnManager.sunPivot;

		Play.PlaceAhead(Play.PowerupPrefab(2), 300);
		// The ship holds only one jump, so the second jump powerup must still exist after the
		// first is taken.
		GameObject secondJump = Play.PlaceAhead(Play.PowerupPrefab(2), 600);
		Play.Run(90);
		Assert.Equal(1, player.NumJumpPowerups);
		Assert.True(secondJump);
		Assert.True(Play.Shows("1") && Play.Shows("JumpPowerup"));
		Play.Do("press UpArrow", "run 15");
		Assert.True(player.transform.position.y > 10f);
		Assert.Equal(0, player.NumJumpPowerups);
		Play.Run(30);
		Assert.True(GameObject.Find("MusicGenerator").audio.volume < 0.2f);
		Play.Until(() => player.transform.position.y < 3f, 200);

		Play.PlaceAhead(Play.PowerupPrefab(1), 300);
		bool extended = false;
		// After the banner, the sun angle must fall, rolling daylight back, and the desired speed
		// must exceed the default maximum.
		Play.Until(() => extended |= Play.Shows("Daylight Extended!"), 100);
		float angle = sun.transform.eulerAngles.z;
		Play.Run(60);
		Assert.True(sun.transform.eulerAngles.z < angle);
		Assert.True(player.mDesiredVelocity.x > player.MaxSpeedDefault());

		Play.Run(300);
		float speed = player.mDesiredVelocity.x;
		angle = sun.transform.eulerAngles.z;
		GameObject pain = Play.PlaceAhead(Play.PowerupPrefab(3), 300);
		// A destroyed Unity object compares as false, so !pain holds once prefab 3 is taken. It
		// must more than halve the speed and push the sun on by over 1.
		Play.Until(() => !pain, 100);
		Assert.True(player.mDesiredVelocity.x < speed * 0.5f);
		Play.Run(60);
		Assert.True(sun.transform.eulerAngles.z > angle + 1f);

		GameObject carrier = Play.PlaceAhead(Play.PowerupPrefab(4), 400);
		Assert.True(carrier.GetComponent<Powerup>().DoSpecialSpawn(carrier.transform.position));
		float z = carrier.transform.position.z;
		Play.Run(30);
		Assert.True(carrier && carrier.transform.position.z != z);
	}

	[Fact]
	public void DaylightBoostsAreOfferedOnlyAfterAPartOfTheDay()
	{
		GameState state = Play.StartRound();
		PowerupPrefabInfo boost = state.spawnManager.mPowerupPrefabs[1];
		// The private method is reached through reflection. At the start the daylight boost is
		// refused and the jump allowed. After the sun turns by 20, the boost is allowed.
		Assert.False((bool)Play.Call(state.spawnManager, "ValidatePrefabSpawnChoice", boost, 0));
		Assert.True((bool)Play.Call(state.spawnManager, "ValidatePrefabSpawnChoice", state.spawnManager.mPowerupPrefabs[2], 0));
		state.spawnManager.sunPivot.AddRotation(20f, 0.1f);
		Play.Run(30);
		Assert.True((bool)Play.Call(state.spawnManager, "ValidatePrefabSpawnChoice", boost, 0));
	}

	[Fact]
	public void CloudShadowHalvesTheLightDrainsThePowerAndSpeedsTheSun()
	{
		GameState state = Play.StartRound();
		Player player = state.mPlayer;
		SunPivot sun = state.spawnManager.sunPivot;
		Play.Run(120);
		Vector3 eye = Camera.main.transform.position;
		Vector3 toSun = (sun.mSun.transform.position - eye).normalized;
		// A cloud 400 units from the camera toward the sun, scaled by 5 in x and z, puts the ship
		// in shadow.
		GameObject cloud = (GameObject)Object.Instantiate(state.spawnManager.mCloudPrefabs[0], eye + toSun * 400f, Quaternion.identity);
		cloud.transform.localScale = new Vector3(5, 1, 5);

		bool hinted = false;
		float angle = sun.transform.eulerAngles.z;
		for (int i = 0; i < 60; i++)
		{
			Play.Run(1);
			hinted |= Play.Shows("Avoid The Shadows!");
		}
		Assert.True(hinted);
		Assert.True(sun.InShadow());
		Assert.Equal(0.5f, player.CurrentLightLevel);
		// In shadow the light level must be exactly 0.5 and the sun must turn faster, by more than
		// 1.5 × rotRate over 60 frames.
		Assert.True(sun.transform.eulerAngles.z - angle > sun.rotRate * 1.5f);
		float speed = player.mDesiredVelocity.x;
		bool power = false;
		for (int i = 0; i < 300; i++)
		{
			Play.Run(1);
			power |= Play.Shows("[Power]");
		}
		Assert.True(power);
		Assert.True(player.mDesiredVelocity.x < speed);
	}

	[Fact]
	public void AGlancingHitBouncesAndCostsDaylight()
	{
		GameState state = Play.StartRound();
		Player player = state.mPlayer;
		float z = player.transform.position.z;
		// The tower's edge overlaps the ship's side by a unit.
		Play.PlaceAhead(Play.Tower, 300, 2.5f + 20f - 1f);
		float target = Play.Private<float>(state.spawnManager.sunPivot, "targetAngles");
		// The hit must count as a collision without killing the ship, bounce it to lower z and
		// raise the sun's target angle by at least 1.5.
		Play.Until(() => Play.RoundStat(PlayerStatType.Collisions) > 0, 100);
		Play.Run(20);
		Assert.False(player.Dead());
		Assert.True(player.transform.position.z < z);
		Assert.True(Play.Private<float>(state.spawnManager.sunPivot, "targetAngles") >= target + 1.5f);
	}
}
