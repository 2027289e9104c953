/*
 * Drives the title menu and in-round controls through Play's command strings, then checks drawn
 * text, the game state, Time.timeScale, positions and captured console output. Each test begins
 * with Play.Start or Play.StartRound, which resets the engine and gives the test a new temporary
 * prefs file, so stats start at zero.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
	[Fact]
	public void FullVersionPopupOpensBlocksPlayAndCloses()
	{
		GameState state = Play.Start();
		// The 30-frame wait matters because a click just after a state change is ignored, and
		// Play.Start runs only 2 frames.
		Play.Run(30);
		Play.Do("click Full Version", "run 1");
		Assert.True(Play.Shows("Get The Full Version!"));
		Assert.True(Play.Shows(StringManager.GetString("fullversioninfo")));
		Play.Do("click PLAY", "run 60");
		Assert.Equal(CurrentGameState.GS_IntroScreen, state.mCurrentState);

		// On the default WindowsPlayer platform the button calls Application.OpenURL, which the
		// engine logs to the console. On the web player below, it runs a window.open script
		// instead.
		string output = Play.Output(() => Play.Do("click Check it out!", "run 1"));
		Assert.Contains("OpenURL: http://www.studio.example/RaceTheSun/", output);
		Assert.False(Play.Shows("Get The Full Version!"));

		Application.platform = RuntimePlatform.WindowsWebPlayer;
		Play.Do("click Full Version", "run 1");
		output = Play.Output(() => Play.Do("click Check it out!", "run 1"));
		Assert.Contains("ExternalEval: window.open('http://www.studio.example/RaceTheSun/'", output);

		Play.Do("click Full Version", "run 1", "click No Thanks", "run 1");
		Assert.False(Play.Shows("Get The Full Version!"));
		Play.Do("click PLAY", "run 60");
		Assert.Equal(CurrentGameState.GS_Playing, state.mCurrentState);
	}

	[Fact]
	public void HelpStatsAndTheKeyboardPath()
	{
		GameState state = Play.Start();
		Play.Run(30);
		Play.Do("click Help", "run 1");
		Assert.True(Play.Shows("HelpScreen"));
		Play.Do("click PLAY", "run 60");
		Assert.Equal(CurrentGameState.GS_IntroScreen, state.mCurrentState);
		Play.Do("click OK", "run 1");
		Assert.False(Play.Shows("HelpScreen"));

		Play.Do("click MORE STATS", "run 1");
		// All zero, since this test's prefs file is new.
		Assert.True(Play.Shows("Best Score: 0") && Play.Shows("Rounds Played: 0") && Play.Shows("Tris Collected: 0"));
		Play.Do("click LESS STATS", "run 1");
		Assert.False(Play.Shows("Best Score: 0"));

		// Two DownArrow presses select Full Version. After No Thanks, one more DownArrow must
		// reach PLAY for Return to start the round.
		Play.Do("press DownArrow", "press DownArrow", "press Return", "run 1");
		Assert.True(Play.Shows("Get The Full Version!"));
		Play.Do("click No Thanks", "press DownArrow", "press Return", "run 60");
		Assert.Equal(CurrentGameState.GS_Playing, state.mCurrentState);
	}

	[Fact]
	public void AClickRightAfterAStateChangeIsIgnored()
	{
		GameState state = Play.Start();
		// This click comes right after the start and must change nothing, while the same click 60
		// frames later starts the round.
		Play.Do("click PLAY", "run 60");
		Assert.Equal(CurrentGameState.GS_IntroScreen, state.mCurrentState);
		Play.Do("click PLAY", "run 60");
		Assert.Equal(CurrentGameState.GS_Playing, state.mCurrentState);
	}

	[Fact]
	public void EscapePausesTheRoundUntilResume()
	{
		GameState state = Play.StartRound();
		Play.Do("press Escape", "run 1");
		Assert.True(Play.Shows("Paused") && Play.Shows("Resume") && Play.Shows("Next Level Objectives:"));
		// With timeScale at 0, the ship and the sun must stay put for the 120 frames below.
		Assert.Equal(0f, Time.timeScale);
		Vector3 at = state.mPlayer.transform.position;
		float sun = state.spawnManager.sunPivot.transform.eulerAngles.z;
		Play.Run(120);
		Assert.Equal(at, state.mPlayer.transform.position);
		Assert.Equal(sun, state.spawnManager.sunPivot.transform.eulerAngles.z);
		Play.Do("click Resume", "run 10");
		Assert.True(state.mPlayer.transform.position.x > at.x);
		Play.Do("press Escape", "run 1", "press Escape", "run 10");
		Assert.Equal(1f, Time.timeScale);
		Assert.False(Play.Shows("Paused"));
	}

	[Fact]
	public void IPhoneTouchSteersAndItsButtonsJumpAndPause()
	{
		Play.Start(platform: RuntimePlatform.IPhonePlayer, clearTrack: true);
		GameState state = GameState.Instance();
		Play.Do("run 30", "click PLAY");
		Play.Until(() => state.mPlayer.Distance() > 400);
		float z = state.mPlayer.transform.position.z;
		// A 30-frame hold at x 1200 on the 1280-wide screen must steer the ship more than 10 units
		// toward lower z.
		Play.Do("mouse 1200 400", "hold Mouse0", "run 30", "release Mouse0");
		Assert.True(state.mPlayer.transform.position.z < z - 10f);
		Assert.False(Play.Shows("Boost"));
		Play.PressForPhysics("J");
		// On iPhone, UpArrow does not spend the jump granted by J. The Boost button does, lifting
		// the ship above y 10.
		Play.Do("run 1", "press UpArrow", "run 10");
		Assert.Equal(1, state.mPlayer.NumJumpPowerups);
		Play.Do("click Boost", "run 10");
		Assert.True(state.mPlayer.transform.position.y > 10f);
		Play.Do("click ||", "run 1");
		Assert.True(state.mPlayer.Paused() && Play.Shows("Paused"));
	}

	[Fact]
	public void A4By3ScreenIsLetterboxed()
	{
		Play.Start(width: 1024, height: 768);
		Play.Run(10);
		Rect view = Camera.main.rect;
		// (1024/768)/1.6 ≈ 0.833 of the height is used, and splitting the rest evenly above and
		// below puts y at ≈ 0.083.
		Assert.Equal(1024f / 768f / 1.6f, view.height, 3);
		Assert.Equal((1f - view.height) / 2f, view.y, 3);
		// Designed at 1280 wide: scaled by 0.8, below a bar of 80 virtual units.
		Rect level = Engine.Drawn.First(d => d.text == "Player Level: 1").rect;
		// (80 + 800 − 165) × 0.8 = 572, and 10 × 0.8 = 8.
		Assert.Equal((80 + 800 - 165) * 0.8f, level.y, 2);
		Assert.Equal(10 * 0.8f, level.x, 2);
	}

	[Fact]
	public void DebugToolsAndKeys()
	{
		GameState state = Play.StartRound();
		Assert.Contains(Engine.Drawn, d => d.text != null && d.text.StartsWith("fps: "));
		Assert.Contains(Engine.Drawn, d => d.text != null && d.text.StartsWith("Max frame time: "));
		// S and J are read in the physics step. Two J presses still leave a single jump powerup.
		Play.PressForPhysics("S");
		Assert.True(Play.Private<float>(state.mPlayer, "mPowerupBoostTimeLeft") > 0);
		Play.PressForPhysics("J");
		Play.PressForPhysics("J");
		Assert.Equal(1, state.mPlayer.NumJumpPowerups);
		SunPivot sun = state.spawnManager.sunPivot;
		float target = Play.Private<float>(sun, "targetAngles");
		// Each Equals adds 2 to the sun's target angle and each Minus takes 2 away, so +2 − 2 − 2
		// nets −2.
		Play.Do("press Equals");
		Assert.Equal(target + 2f, Play.Private<float>(sun, "targetAngles"));
		Play.Do("press Minus", "press Minus");
		Assert.Equal(target - 2f, Play.Private<float>(sun, "targetAngles"));

		bool fog = RenderSettings.fog;
		Play.Do("click Toggle Fog");
		Assert.NotEqual(fog, RenderSettings.fog);
		int buildings = Engine.SceneObjects().Count(g => g.tag == "buildings");
		Play.Do("click Add 100 Buildings");
		Assert.Equal(buildings + 100, Engine.SceneObjects().Count(g => g.tag == "buildings"));
	}
}
