using UnityEngine;
using System.Collections;

[System.Serializable]
public class StageMelodyInfo
{
	public AudioClip mMusicTrack;
}

/// <summary>
/// Uses two audio sources: source carries the intro, pre-round and looping stage tracks and is the
/// only one faded; source2 plays the post-stage one-shot.
/// </summary>
public class MusicGenerator : MonoBehaviour 
{
	  public AudioClip IntroTrack;
	  public AudioClip PostStageTrack;
	  public AudioClip PreRoundTrack;
	
	  public int NoteSequenceLength;
	  public int ChunkSubdivisions;    // Divide the ProceduralToneFrequency by this to get the rate the gameplay controls what note you are playing
	  public int RandomNoteFrequency;
	  public float DefaultMusicVolume = 0.5f;
	
	  public bool DebugDisplay;
	
	  private AudioClip[] ProceduralToneSequence;
	  private int CurrentStage;
	
	  private int BeatCount;
	  private bool initialized;
	
	  //sources
	  private AudioSource source;
	  private AudioSource source2;
	
	  private WorldSpawnManager mSpawnManager;
	  private Vector3 mLastPlayerPos;
	  private int mFadeCount;
	
	  public StageMelodyInfo[] allStageMelodyInfo;
	
	/// <summary>
	/// Runs once; later calls do nothing. Until it runs, mSpawnManager is null and Update skips all
	/// movement processing.
	/// </summary>
	public void Init()
	{
		if(!initialized)
		{
			mSpawnManager = GameState.Instance().SpawnManager();
			
			source = gameObject.AddComponent<AudioSource>();	
			source2 = gameObject.AddComponent<AudioSource>();	
			initialized = true;
		}
	}
	
	
	public void SetGameState(CurrentGameState state)
	{
		Init();
		
		if(state == CurrentGameState.GS_IntroScreen)
		{
			source.clip = IntroTrack;
			// The intro starts silent and fades up to 0.2 over 5 s.
			source.volume = 0f;
			source.loop = true;
			source.Play();
		
			FadeMusic(0.2f, 5f);
			
		}
		if(state == CurrentGameState.GS_Playing)
		{
			// When play begins the intro fades out. Stage tracks are later started at full volume
			// by PlayerPassedGridSubdivision.
			FadeMusic(0f, 1f);
		}
		
	}
	
	void Update()
	{		
		if(mSpawnManager)
		{
			//get player status
			Player player = GameState.Instance().mPlayer;
			
			//get grid size
			float chunkSize = mSpawnManager.mGridSize;
			
			//calculate local chunk
			int cX = (int) (player.transform.position.x / chunkSize);
			float chunkStartDist = cX * chunkSize;
			
			ProcessPlayerMovement(mLastPlayerPos, player.transform.position, player.transform.position.x - chunkStartDist, chunkSize);
			mLastPlayerPos = player.transform.position;
					
		}
		
	}
	
	//FADE MUSIC
	// A new fade takes over from the one running, which then stops writing the volume.
	void FadeMusic(float targetVolume, float fadeTime)
	{
		StartCoroutine(FadeMusicInternal( targetVolume, fadeTime, ++mFadeCount));	
	}
	IEnumerator FadeMusicInternal(float targetVolume, float fadeTime, int fade)
	{
		float start = source.volume;
		float timeLeft = fadeTime;

		while(timeLeft > 0f && fade == mFadeCount)
		{
			// Linear fade, e.g. from 0.5 to 0 over 1 s gives 0.375 after 0.25 s. A fadeTime of 0
			// skips the loop and sets the target directly.
			timeLeft = Mathf.Max(0f, timeLeft - Time.deltaTime);
	
			//we are going towards the target volume
			source.volume = Mathf.Lerp(start, targetVolume, (fadeTime - timeLeft) / fadeTime);
			
			yield return new WaitForEndOfFrame();
		}
		
		if(fade == mFadeCount)
			source.volume = targetVolume;
	}

	
	
	public void EndStage(int stageNum)
	{
		// -1 marks the call before the first stage. It gives newStage 0, which skips the
		// post-stage track.
		if(stageNum == -1)
			Init();
		
		BeatCount = 0;
		
		StartCoroutine(NextStageLogic(stageNum + 1));
	}
	
	
	IEnumerator NextStageLogic(int newStage)
	{
		//wait until the player resumes playing!
		while(GameState.Instance().mCurrentState != CurrentGameState.GS_Playing)
		{
			yield return new WaitForEndOfFrame();
		}
		
		//POST STAGE MUSIC
		//-----------------
		if(PostStageTrack && newStage > 0) //hacky but dont want this to play at very start of the game
		{
			FadeMusic(0f, 1f);
			
			//wait a moment before music comes in
			yield return new WaitForSeconds(0.5f);
			
			if(PostStageTrack)
			{
				source2.volume = DefaultMusicVolume;
				source2.PlayOneShot(PostStageTrack);
			}
		}
		
		//WAIT FOR STAGE TO START
		//-------------------
		
		//calculate player distance to stage
		//estimate time to see when we would actually get there
		//play intro early
		
		//get player status
		Player player = GameState.Instance().mPlayer;
		CharacterController controller = player.GetComponent<CharacterController>();
		//get grid size
		float chunkSize = mSpawnManager.mGridSize;
		
		if(PreRoundTrack)
		{
			float audioL = PreRoundTrack.length;
		
			while(GameState.Instance().mCurrentState == CurrentGameState.GS_Playing)
			{
				float vel = controller.velocity.x;
				
				//calculate local chunk
				int localChunk = (int) (player.transform.position.x / chunkSize);
				float chunkStart = localChunk * chunkSize;
				
				float distIntoChunk = player.transform.position.x - chunkStart;
				
				//calculate number of chunks we are inside?
				//=0 means we are in the start chunk
				int chunksToStageStart = -mSpawnManager.GetStageGridProgress();
				float distToStageStart = (chunksToStageStart-1) * chunkSize + (chunkSize - distIntoChunk);
				
				float timeToStageStart = distToStageStart / vel;
	
				// The pre-round track starts once the time left drops below its length, so it ends
				// about when the stage begins. E.g. 260 units at 100/s is 2.6 s against a 3 s
				// clip.
				if(timeToStageStart < audioL)
				{
					//play sound!
					source.clip = PreRoundTrack;
					source.volume = DefaultMusicVolume;
					source.loop = false;
					source.Play();
					
					//wake up player!
					GameState.Instance().mPlayer.BeginStageMessage(timeToStageStart);
					break;
				}
				else if(distToStageStart < 0f)
				{
					break;
				}
					
				yield return new WaitForEndOfFrame();
			}
		}

	}
	
	
	public void PlayerDied()
	{
		FadeMusic(0.0f, 0.2f);
	}
	
	public void PlayerJumped()
	{
		// Ducks to 30% of the default volume while airborne.
		FadeMusic(0.3f*DefaultMusicVolume, 0.5f); //if were in the air, cut the music
		
		StartCoroutine(HandleJumpMusic());
	}
	IEnumerator HandleJumpMusic()
	{
		Player p = GameState.Instance().mPlayer;

		// The wait lets the player leave the ground before the height check. Any y above 10 counts
		// as still in the air.
		yield return new WaitForSeconds(0.5f);
			
		//wait until we reach the ground
		while(p.transform.position.y > 10f)
		{
			yield return new WaitForEndOfFrame();	
		}
		
		// Restores the volume only if still playing, so a fade from death or round end is not
		// undone.
		if(GameState.Instance().mCurrentState == CurrentGameState.GS_Playing)
		{
			FadeMusic(DefaultMusicVolume, 0.5f); //if we came back down re-unmute!
		}
			
	}
	
	public void StartRound()
	{
		//reset start point
		Player player = GameState.Instance().mPlayer;
		
		//create initial state
		mLastPlayerPos = player.transform.position;
	}
	 
	public void PlayerStartedSpeedPowerup()
	{
	}
	
	public void PlayerEndingSpeedPowerup()
	{
	}
	
	// Apply gameplay conditions to the audio source
	public void ProcessPlayerMovement(Vector3 frameStartPos, Vector3 frameEndPos, float chunkStartDist, float chunkSize)
	{
		// E.g. chunk size 100 with 4 subdivisions gives 25-unit sub-chunks.
		float subChunkSize = chunkSize / ChunkSubdivisions;
		
		//update position
		float distIntoFrameStart = -frameStartPos.x - chunkStartDist; //this is flipped
		float distIntoFrameEnd = -frameEndPos.x - chunkStartDist;
		
		int frameStartChunk = (int) (distIntoFrameStart / subChunkSize);
		int frameEndChunk = (int) (distIntoFrameEnd / subChunkSize);
		
		// The int cast truncates toward zero, so -0.5 and 0.5 both give index 0. Crossing zero is
		// therefore tested separately.
		if(frameStartChunk != frameEndChunk || (distIntoFrameStart < 0f && distIntoFrameEnd > 0f))
		{
			PlayerPassedGridSubdivision(frameEndChunk);
		}
		
	}
	
	public void PlayerPassedGridSubdivision(int subDiv)
	{
		int stageGridProgress = mSpawnManager.GetStageGridProgress();
		
		if(GameState.Instance().mCurrentState != CurrentGameState.GS_Playing)
		{
			//we are not playing, don't update music
			return;
		}
		
		int newStage = GameState.Instance().mPlayer.Stage();
		
		//-------------------------
		// SELECT A NEW TRACK?
		//--------------------------
		if(stageGridProgress >= 0) //in some new stage
		{
			// && binds tighter: stage start with nothing playing, or any change of stage.
			if(stageGridProgress == 0 && !source.isPlaying || CurrentStage != newStage)
			{
				source.volume = DefaultMusicVolume;
				CurrentStage = newStage;
			
				//CHOOSE NEW MUSIC TO PLAY
				if(allStageMelodyInfo.Length > 0)
				{
					// Stages wrap around the melody list, e.g. 5 melodies and stage 7 give index
					// 2.
					int melodyIndex = CurrentStage % allStageMelodyInfo.Length;
					StageMelodyInfo stageInfo = allStageMelodyInfo[melodyIndex];
					
					if(stageInfo.mMusicTrack)
					{
						source.audio.clip = stageInfo.mMusicTrack;
						source.loop = true;
						source.Play();
					}
				}
			}
		}
		
		if(DebugDisplay)
			GameState.Instance().mPlayer.SetPlayerMessage("beat: " + BeatCount);
	}
	

}
