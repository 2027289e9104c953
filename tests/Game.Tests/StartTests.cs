/*
 * Checks what a fresh start logs, draws and plays: the launch page view, the menu buttons and
 * level objectives, the intro music fading in, and an intro story found in the strings file. It
 * also checks that PLAY during the fade silences the music, and that loading strings keeps the
 * first of two same-named entries and logs the duplicate.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartShowsTheIntroScreenMusicStoryAndPageView()
	{
		string output = Play.Output(() =>
		{
			Play.Start();
			Play.Run(240);
		});

		Assert.Contains("Analytics page view: 0.15_/GameLaunch", output);
		foreach (string button in new[] { "PLAY", "Help", "Full Version" })
		{
			Assert.Contains(Engine.Drawn, d => d.kind == "button" && d.text == button);
		}
		Assert.True(Play.Shows("Player Level: 1"));
		Assert.True(Play.Shows("Next Level Objectives:"));
		Assert.True(Play.Shows("[  ] Score 5,000 points in a round"));

		AudioSource intro = GameObject.Find("MusicGenerator").GetComponent<AudioSource>();
		Assert.Equal("IntroTrack", intro.clip.name);
		Assert.True(intro.isPlaying);
		float volume = intro.volume;
		Play.Run(30);
		// The intro music fades in, so it must be louder after 30 frames but still under 0.2.
		Assert.True(intro.volume > volume && intro.volume < 0.2f);

		string story = GameObject.Find("SkyMessage_Intro").GetComponent<TextMesh>().text;
		Assert.Contains(story, File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Resources", "Strings.xml")));
	}

	[Fact]
	public void PlayDuringTheIntroFadeFadesTheMusicOutForGood()
	{
		Play.Start(clearTrack: true);
		Play.Do("run 30", "click PLAY");
		AudioSource music = GameObject.Find("MusicGenerator").GetComponent<AudioSource>();
		// Once faded out, the music stays silent and the intro clip is not replaced.
		Play.Until(() => music.volume == 0f, 300);
		Play.Run(30);
		Assert.Equal("IntroTrack", music.clip.name);
		Assert.Equal(0f, music.volume);
	}

	[Fact]
	public void StringLookupKeepsTheFirstOfTwoSameNames()
	{
		string file = Path.Combine(System.AppContext.BaseDirectory, "Resources", "Strings.xml");
		string original = File.ReadAllText(file);
		try
		{
			File.WriteAllText(file, "<resources><string name=\"a\">first</string><string name=\"b\">other</string><string name=\"a\">second</string></resources>");
			string output = Play.Output(StringManager.LoadStrings);
			Assert.Equal("first", StringManager.GetString("a"));
			Assert.Equal("other", StringManager.GetString("b"));
			Assert.Contains("Found the same string name twice: a", output);
		}
		finally
		{
			// Restoring and reloading the real strings file lets later tests see the real text.
			File.WriteAllText(file, original);
			StringManager.LoadStrings();
		}
	}
}
