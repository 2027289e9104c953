/*
 * Drives the round lifecycle. Start loads strings, spawns the world spawn manager, takes the sun
 * pivot and player from it, and enters the intro state. Player notifications move the state
 * between intro, playing and game over, and SetGameState pushes each change to the HUD and the
 * music generator. A per-session round counter decides when the email popup appears.
 */
using UnityEngine;
using System.Collections;

public class GameState : MonoBehaviour {

	public static string VersionString = "0.15";
	
	public Transform mPlayerStartPoint;
	public Player mPlayer;
	
	public float mMaxSunAngle;
	public float mMinSunAngle;
	
	public AudioClip mAudio_Playing;
	public AudioClip mAudio_GameOver;
	
	public CurrentGameState mCurrentState;
	
	public WorldSpawnManager mSpawnManagerPrefab;
	
	private SunPivot sunPivot;
	
	const string emailDontAskKey = "email_dontask";
	public bool bAskedForEmailThisSession = false;
	int mRoundsPlayedThisSession = 0;
	
	private WorldSpawnManager mSpawnManager;
	
	private static GameState m_Singleton;
	
	void Start ()
	{
		//Init singletons
		StringManager.LoadStrings();
		
		//spawn building manager prefab
		mSpawnManager = ((GameObject) GameObject.Instantiate(mSpawnManagerPrefab.gameObject, Vector3.zero, Quaternion.identity)).GetComponent<WorldSpawnManager>();
		mSpawnManager.Init();
		
		//populate
		sunPivot = mSpawnManager.sunPivot;
		mPlayer = mSpawnManager.player;

		// GotoIntro uses mPlayer and sunPivot, so it must come after the lines that assign them.
		GotoIntro();
		
		string prefix = VersionString + "_";
		Analytics.Init(prefix);
		Analytics.TrackPageView("GameLaunch");
	}
	
	public static GameState Instance()
	{
		//lazy initialize the reference
		if( m_Singleton == null)
		{
			// Finds the scene's GameState on the first call and caches it. If none exists, it logs
			// an error, returns null and searches again on the next call.
			m_Singleton = (GameState)FindObjectOfType(typeof(GameState));
			if( !m_Singleton)
				Debug.LogError("There needs to be one active GameState script on a GameObject in your scene.");
		}
		
		return m_Singleton;
	}
	
	public float GetRotationPct()
	{
		// Maps the sun pivot's z angle to a fraction between the min and max angles. For example,
		// min 10, max 50 and angle 30 give 0.5. The result is not clamped.
		return (sunPivot.transform.rotation.eulerAngles.z - mMinSunAngle) / (mMaxSunAngle - mMinSunAngle);
	}
	
	public WorldSpawnManager SpawnManager()
	{
		return mSpawnManager; 
	}
	
	public WorldSpawnManager spawnManager
	{
		get{return mSpawnManager;}
		set
		{
			mSpawnManager = value;
		}
	}
	
	int RoundsPlayedThisSession
	{
		set
		{
			mRoundsPlayedThisSession = value;
		}
		get{return mRoundsPlayedThisSession;}
	}
	
	IEnumerator DoRoundStartSequence()
	{
		mRoundsPlayedThisSession ++;
		mPlayer.StartRound(mPlayerStartPoint);
		sunPivot.BeginRound();
		
		Analytics.TrackEvent("Gameplay", "Started_Round");
		
		// Started by name so that RoundEnd and NotifyPlayerDied can stop it with StopCoroutine
		// using the same string.
		StartCoroutine("DoRoundProgressionSequence");
		yield return null;
	}
	
	IEnumerator DoRoundProgressionSequence()
	{		
		//wait until the sun reaches this angle?
		while(sunPivot && !sunPivot.SunIsSet())
		{
			yield return new WaitForEndOfFrame();
		}
		
		yield return null;
	}
	
	IEnumerator DoGameOverSequence()
	{
		yield return null;
	}
	
	void SetGameState(CurrentGameState state)
	{
		mCurrentState = state;
		mPlayer.GetComponent<RaceTheSunHUD>().SetState(state);
		
		mPlayer.mMusicGenerator.SetGameState(state);
	}
	
	
	void GotoIntro()
	{
		mPlayer.ResetRound(mPlayerStartPoint);

		SetGameState(CurrentGameState.GS_IntroScreen);
		
		mSpawnManager.ResetGame();
		sunPivot.ResetRound();
		
		Camera.main.audio.Stop();
		
		mPlayer.MusicGenerator().StartRound();
	}
	
	void RoundEnd()
	{
		// Makes the game-over work run once per round even if RoundEnd is called again.
		if (mCurrentState != CurrentGameState.GS_GameOver)
		{
			Debug.Log("GameState.RoundEnd()");
			
			SetGameState(CurrentGameState.GS_GameOver);
		
			mPlayer.EndRound();
			
			sunPivot.EndRound();
			
			
			Camera.main.audio.clip = mAudio_GameOver;
			Camera.main.audio.loop = true;
			Camera.main.audio.Play();
			
			StopCoroutine("DoRoundProgressionSequence");
		}
	}
	
	//EVENT HANDLERS FROM PLAYER
	
	public void NotifyPlayerDied()
	{
		StopCoroutine("DoRoundProgressionSequence");
		RoundEnd();
	}

	public void NotifyPlayerRoundStart()
	{
		// A round starts only from the intro screen, so start input during play or game over is
		// ignored.
		if( mCurrentState  == CurrentGameState.GS_IntroScreen)
		{
			SetGameState(CurrentGameState.GS_Playing);
			StartCoroutine(DoRoundStartSequence());
		}
	}
	public void NotifyPlayerRestart()
	{
		if( mCurrentState == CurrentGameState.GS_GameOver)
		{
			GotoIntro();
			// GotoIntro has just set the intro state, so this check passes and a new round begins
			// at once.
			NotifyPlayerRoundStart();
		}
	}
	public void NotifyPlayerMainMenu()
	{
		GotoIntro();
	}
	
	public bool ShouldShowEmailSubscriptionPopup()
	{
		if(SaveGame.GetInt(emailDontAskKey, 0) == 1)
		{
			return false;	
		}
		// The popup shows only after more than 5 rounds this session and once per session, unless
		// the saved don't-ask flag is 1.
		return !bAskedForEmailThisSession && mRoundsPlayedThisSession > 5;			
	}
	
	public void DismissEmailDialog(bool dontAskAgain)
	{
		if(dontAskAgain)
		{
			SaveGame.SetInt(emailDontAskKey, 1, true);	
		}
		bAskedForEmailThisSession = true;
	}
	
	static int DateCode = -1;
	public static int GetDateSeed()
	{
		if(DateCode == -1)
		{
			// Day of year (1 to 366) in local time, cached on the first call so it stays the same
			// for the rest of the run.
			DateCode = System.DateTime.Now.DayOfYear;
		}
		return DateCode;
	}
}
