/*
 * Checks the email sign-up popup by driving the game with Play: a test plays rounds that end when
 * the player hits a tower placed ahead, clicks PLAY AGAIN, and then checks what is drawn and what
 * PlayerPrefs holds. One MailingListService is static state shared by all the tests; its
 * Subscribed list records the addresses that were posted. PopupShown sets the private count of
 * rounds played this session, so a single crash brings up the popup, and Submit steps frames until
 * the waiting message is gone. The tests cover a success, a refusal, a failed request and Never.
 */
using System;
using UnityEngine;
using Xunit;

public class EmailTests
{
	static readonly MailingListService service = new MailingListService();
	/// <summary>
	/// Start(0) leaves the choice of a free port to the system and returns it; the static
	/// constructor and the restart in the failure test both use that port.
	/// </summary>
	static readonly int port = service.Start(0);

	static EmailTests()
	{
		// The game's fixed address reaches the stand-in through the proxy setting.
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
	}

	static void CrashAndPlayAgain(GameState state)
	{
		// Runs past distance 400, then places a tower 300 ahead so that the player crashes into
		// it.
		Play.Until(() => state.mPlayer.Distance() > 400);
		Play.PlaceAhead(Play.Tower, 300);
		Play.Until(() => Play.Shows("PLAY AGAIN"), 1000);
		Play.Do("click PLAY AGAIN", "run 1");
	}

	/// <summary>A round that is the session's sixth, ended, with PLAY AGAIN clicked.</summary>
	static GameState PopupShown()
	{
		GameState state = Play.Start(clearTrack: true);
		// With five rounds already counted, the crash below ends the sixth round, which the first
		// test reaches by playing all six.
		typeof(GameState).GetField("mRoundsPlayedThisSession", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(state, 5);
		Play.Do("run 30", "click PLAY");
		CrashAndPlayAgain(state);
		Assert.True(Play.Shows("Register your email for Race The Sun news!"));
		return state;
	}

	static void Submit(string address)
	{
		Play.Do("type " + address, "click Submit", "run 1");
		// The request runs in real time, beside the frames.
		DateTime deadline = DateTime.Now.AddSeconds(20);
		while (Play.Shows("Just a moment..."))
		{
			// Fails the test if the waiting message lasts past 20 seconds.
			Assert.True(DateTime.Now < deadline);
			System.Threading.Thread.Sleep(5);
			Engine.Step();
		}
	}

	[Fact]
	public void AfterSixRoundsPlayAgainAsksForAnEmailThatIsSubscribed()
	{
		GameState state = Play.Start(clearTrack: true);
		Play.Do("run 30", "click PLAY");
		for (int round = 1; round < 6; round++)
		{
			CrashAndPlayAgain(state);
			Assert.Equal(CurrentGameState.GS_Playing, state.mCurrentState);
		}
		CrashAndPlayAgain(state);
		Assert.Equal(CurrentGameState.GS_GameOver, state.mCurrentState);
		Assert.True(Play.Shows("Register your email for Race The Sun news!"));
		Assert.Contains(Engine.Drawn, d => d.kind == "textfield");
		Assert.True(Play.Shows("Submit") && Play.Shows("Later") && Play.Shows("Never"));

		Submit("racer@example.com");
		Assert.True(Play.Shows("Success! Check your email for a confirmation message"));
		Assert.Contains("racer@example.com", service.Subscribed);
		Play.Do("click Ok", "run 1");
		Assert.False(Play.Shows("Success! Check your email for a confirmation message"));
		Assert.Equal(1, PlayerPrefs.GetInt("email_dontask"));
		Play.Do("click PLAY AGAIN", "run 1");
		Assert.Equal(CurrentGameState.GS_Playing, state.mCurrentState);
	}

	[Fact]
	public void ARefusalStaysForAnotherTryButDismissesTheAskForGood()
	{
		GameState state = PopupShown();
		Submit(string.Empty);
		Assert.True(Play.Shows("Sorry, there was a server issue or something... Maybe try again?"));
		Assert.True(Play.Shows("Submit"));
		Assert.Equal(1, PlayerPrefs.GetInt("email_dontask"));
		Assert.False(state.ShouldShowEmailSubscriptionPopup());
	}

	[Fact]
	public void AFailedRequestDoesNotDismissTheAskAndLaterClosesItForTheSession()
	{
		GameState state = PopupShown();
		service.Stop();
		try
		{
			Submit("someone@example.com");
		}
		finally
		{
			// Restarted on the same port in finally, so the proxy setting still reaches it in the
			// other tests even when Submit throws.
			service.Start(port);
		}
		Assert.True(Play.Shows("Sorry, there was a server issue or something... Maybe try again?"));
		Assert.Equal(0, PlayerPrefs.GetInt("email_dontask"));
		Assert.True(state.ShouldShowEmailSubscriptionPopup());
		Play.Do("click Later", "run 1");
		Assert.False(Play.Shows("Submit"));
		Assert.False(state.ShouldShowEmailSubscriptionPopup());
		Assert.Equal(0, PlayerPrefs.GetInt("email_dontask"));
	}

	[Fact]
	public void NeverClosesItForGood()
	{
		GameState state = PopupShown();
		Play.Do("click Never", "run 1");
		Assert.False(Play.Shows("Submit"));
		Assert.Equal(1, PlayerPrefs.GetInt("email_dontask"));
		Play.Do("click PLAY AGAIN", "run 1");
		Assert.Equal(CurrentGameState.GS_Playing, state.mCurrentState);
	}
}
