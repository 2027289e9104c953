/*
 * Drives a player-controlled ship through round-based runs. Init caches the controller, camera
 * pose and stats; ResetRound places the ship and rebuilds the music generator; StartRound begins
 * racing; EndRoundCommon (crash or sunset) and EndRound finish a round. FixedUpdate moves the
 * CharacterController by mDesiredVelocity. UpdatePlayerDesiredVelocity rebuilds that velocity each
 * step from forward acceleration and steering input; FixedUpdate then rolls the ship and camera,
 * adds distance-based score and ends the round on backward motion. Update turns the light level
 * into a power meter level, whose speed scale sets maxSpeedTarget; maxSpeed is eased toward that
 * target. Powerups, building hits, coins and sky or HUD messages share the same state (velocity,
 * score, stats, camera aspect), and coroutines run the timed fades, camera moves and message
 * expiry.
 */
using UnityEngine;
using System.Collections;

public class Player : MonoBehaviour
{

    // player controls
    public float accel;
    /// <summary>
    /// Base top speed; maxSpeed and maxSpeedTarget start here each round, and the stage and power
    /// meter scale it from here.
    /// </summary>
    public float maxSpeedDefault;
    /// <summary>
    /// Upper limit for CurrentStageSpeed however high the stage gets.
    /// </summary>
    public float absoluteMaxSpeed;
    public float rotSpeed = 5.0f;

    /// <summary>
    /// Eased top speed used for steering; FixedUpdate moves it toward maxSpeedTarget.
    /// </summary>
    private float maxSpeed;
    private float maxSpeedTarget;

    /// <summary>
    /// Extra steering push given when input opposes the current sideways motion, scaled by how
    /// close that motion is to maxStrafeSpeed.
    /// </summary>
    public float switchBackAccelIncrease = 1.0f;

    public float strafeAccel;
    public float maxStrafeSpeed;

    // strafe returning accel & friction	
    public float strafeBrakeAccel;
    /// <summary>
    /// Fraction of sideways speed removed per second, scaled by forward speed and faded out as
    /// steering input grows.
    /// </summary>
    public float strafeBrakeFriction;

    public float mInputAccelPerSec;        // gyro input
    public float mInputBlendOutFactor;   // control dependant

    // player visuals
    public Transform mShipPivot;
    public MeshRenderer mShipMesh;
    public Transform mCameraPivot;

    /// <summary>
    /// Trail planes shown only while a speed boost is active.
    /// </summary>
    public MeshRenderer[] mBoosterTrailPlanes = new MeshRenderer[2];
    /// <summary>
    /// Jet meshes shown whenever the power meter is above its lowest level.
    /// </summary>
    public MeshRenderer[] mBoosterJets = new MeshRenderer[2];
    /// <summary>
    /// Scaled on x to the current power meter level's mMeterScale.
    /// </summary>
    public Transform mMeterMesh;
	public AudioClip mMeterSound;

    private Transform mCamera;

    public PlayerStats mStatsTemplate;
    /// <summary>
    /// Per-round stats instance created in Init; every change to it goes through mStatsTemplate.
    /// </summary>
    private PlayerCurrentStats mStats;

    public Transform mCameraRoot;
    public Transform mGroundMesh;
    public TextMesh mDistanceHUD;
    public ParticleSystem mParticlePrefab;

    /// <summary>
    /// Found by name in Init and moved in each FixedUpdate to follow the player's x and z at height
    /// 0, keeping the offset it had at Init.
    /// </summary>
    private Transform mHorizonObject;
    public Vector3 mHorizonOffset;

    public MeshRenderer mJumpPowerupMesh;
    /// <summary>
    /// Stored jumps, capped at 1, or at 5 with the jump ability; cleared on death.
    /// </summary>
    private int mNumJumpPowerups;
    public float mPowerupJumpImpulse = 100;

    public float mPowerupBoostTime;
    public float mPowerupBoostMaxSpeedScale;
    public float mPowerupBoostAccelScale;
    /// <summary>
    /// Seconds of speed boost left. While positive, it holds the light level at 1 and keeps the
    /// boosted speed target.
    /// </summary>
    private float mPowerupBoostTimeLeft;

    public GameObject SkyMessageTemplate;
    public GameObject SkyMessageTemplate_Intro;
    public ParticleSystem mDeathFXTemplate;
    /// <summary>
    /// When set, backward motion and head-on building hits no longer end the round.
    /// </summary>
    public bool bNoDeath = false;

    public StoryMessages StoryMsgs;

    // internal state
    public Vector3 mDesiredVelocity = Vector3.zero;
    private Vector3 mCameraStartPos;
    private Quaternion mCameraStartRot;
    private float mDistance;
    /// <summary>
    /// Fractional score carried between AddPoints calls so that sub-point distance steps are not
    /// lost.
    /// </summary>
    private float mPointRemainder = 0;
    private int mScore;
    /// <summary>
    /// Coin points only, already multiplied by the stage; they are also included in mScore.
    /// </summary>
    private int mExtraPoints;

    public float mCameraDefaultFOV;
    public float mCameraDefaultAspect;
    /// <summary>
    /// Set from outside, with 1 for full light. UpdatePowerMeter eases the meter toward it, and
    /// Update ends the round when it is 0 while the ship has nearly stopped.
    /// </summary>
    private float mCurrentLightLevel = 1.0f;

    /// <summary>
    /// Time of the last coin pickup; coinMultiplier counts coins picked within 0.75 s of each
    /// other, which raises coin value and pickup pitch.
    /// </summary>
    private float lastCoinTime = 0.0f;
    private int coinMultiplier = 0;

    public MusicGenerator mMusicGeneratorPrefab;
    /// <summary>
    /// Rebuilt from mMusicGeneratorPrefab on every ResetRound, after the old instance's object is
    /// destroyed.
    /// </summary>
    public MusicGenerator mMusicGenerator;

    // Sound Effects
    public AudioClip Sound_ScrapeBuilding;
    public AudioClip Sound_Crashed;
    public AudioClip Sound_Jumped;
    private AudioSource mCoinAudioSource;

    private CharacterController character;
    private bool sunWentDownThisRound = false;

    /// <summary>
    /// One step of the power meter: mMeterScale sizes the meter mesh, and mSpeedScale multiplies
    /// maxSpeedDefault to give the speed target while no boost runs.
    /// </summary>
    [System.Serializable]
    public class PowerMeterLevel
    {
        public float mMeterScale;
        public float mSpeedScale;
    }

    /// <summary>
    /// Ordered from empty to full; the index is the eased light level times Length - 1, so at least
    /// one entry is needed.
    /// </summary>
    public PowerMeterLevel[] mPowerMeterLevels;

    private float mCurrentPowerLevelScale;

    private int mCurrentPowerMeterLevel;

    /// <summary>
    /// -1 marks that the saved high score has not been read yet.
    /// </summary>
    private int mBestScore = -1;

    private float mTimeInShadow;

    /// <summary>
    /// Forward distance gained in the last physics step; never negative, and 0 while dead, stopped
    /// or not racing.
    /// </summary>
    private float LastFrameDistance;


    public PlayerCurrentStats Stats()
    {
        return mStats;
    }

    public int NumJumpPowerups
    {
        get
        { return mNumJumpPowerups; }
        set
        { mNumJumpPowerups = value; }
    }

    public float CurrentLightLevel
    {
        get
        {
            return mCurrentLightLevel;
        }
        set
        {

            mCurrentLightLevel = value;
        }
    }

    public float Distance()
    {
        return mDistance;
    }

    public int Score()
    {
        return mScore;
    }

    public int ExtraPoints()
    {
        return mExtraPoints;
    }

    public MusicGenerator MusicGenerator()
    {
        return mMusicGenerator;
    }

    public int Stage()
    {
        return GameState.Instance().SpawnManager().CurrentStage();
    }

    /// <summary>
    /// Reads the saved high score once, defaulting to 0, and then returns the cached value.
    /// </summary>
    public int BestScore()
    {
        if (mBestScore < 0)
        {
            mBestScore = SaveGame.GetInt("LocalHighscore", 0);
        }

        return mBestScore;
    }

    /// <summary>
    /// Updates the cache and the saved value together so BestScore needs no reload.
    /// </summary>
    private void SetHighscore(int score)
    {
        mBestScore = score;
        SaveGame.SetInt("LocalHighscore", score, true);
    }

    public float perStageSpeedIncrease = 0.2f;

    /// <summary>
    /// Example: maxSpeedDefault 100 at stage 2 with perStageSpeedIncrease 0.2 gives 100 * 1.4 =
    /// 140, unless absoluteMaxSpeed is lower.
    /// </summary>
    public float CurrentStageSpeed()
    {
        return Mathf.Min(absoluteMaxSpeed, maxSpeedDefault * (1 + Stage() * perStageSpeedIncrease));
    }

    /// <summary>
    /// Top speed during a boost at the current stage.
    /// </summary>
    public float AbsoluteMaxSpeed()
    {
        return CurrentStageSpeed() * mPowerupBoostMaxSpeedScale;
    }

    /// <summary>
    /// Stage 0 is the first stage, so a cleared region is only counted from the second stage on;
    /// the music generator is always given the index of the stage before this one.
    /// </summary>
    public void AdvanceToStage(int stage)
    {
        if (stage > 0)
        {
            // The next stage just started, so the previous stage has been completed
            mStatsTemplate.UpdateStat(mStats, PlayerStatType.RegionsCleared, 1);
            StartCoroutine(EndStageMessage());
        }
        mMusicGenerator.EndStage(stage - 1);
    }

    /// <summary>
    /// A coroutine, so the priority-1 message appears 1 s after the stage change and lasts 1.5 s.
    /// </summary>
    IEnumerator EndStageMessage()
    {
        // Make the region cleared message appear a bit after the stage ended.
        yield return new WaitForSeconds(1.0f);
        SetPlayerMessage("Region Cleared!", 1.5f, 1);
        yield return new WaitForSeconds(2.0f);
    }

    // Sets up the sky message for when the player reaches the next stage
    public void BeginStageMessage(float timeToStageStart)
    {
        if (Stage() > 0)
        {
            // The label is numbered from one. The message lives 0.5 s past the stage start, and
            // the spawn offset in AddSkyMessage puts it about where the player will be by then.
            AddSkyMessage("Region" + (Stage() + 1), timeToStageStart + 0.5f, 0.5f);
        }
    }

    public float MaxSpeedDefault()
    {
        return maxSpeedDefault;
    }

    /// <summary>
    /// The HUD message, the priority a new message must reach to replace it, and whether it blinks.
    /// </summary>
    private string sPlayerMessage;
    private int nPlayerMessagePriority;
    private bool bBlinkPlayerMessage;

    public string GetPlayerMessage()
    {
        const float kBlinkRate = 2.0f;
        // Hides a blinking message every other half second: at Time.time 1.3, (int)2.6 is 2, which
        // is even, so null is returned; at 1.6 it is 3 and the text shows.
        if (bBlinkPlayerMessage && ((int)(Time.time * kBlinkRate) % 2) == 0)
        {
            return null;
        }
        return sPlayerMessage;
    }

    public float LastFrameDist()
    {
        return LastFrameDistance;
    }

    /// <summary>
    /// Incremented for each accepted message; a timed message only clears itself if no newer
    /// message has taken over.
    /// </summary>
    private int mPlayerMsgIndex;
    public void SetPlayerMessage(string sMessage, float nForTime = -1.0f, int nPriority = 0, bool doBlink = false)
    {
        // A null message always passes, which is how callers clear the HUD; an equal priority also
        // replaces the current message.
        if (nPriority >= nPlayerMessagePriority || sMessage == null)
        {
            mPlayerMsgIndex++;
            StartCoroutine(SetPlayerMessageForTime(sMessage, nForTime, mPlayerMsgIndex));
            nPlayerMessagePriority = nPriority;
            bBlinkPlayerMessage = doBlink;
        }
    }

    private IEnumerator SetPlayerMessageForTime(string sMessage, float nForTime, int msgIndex)
    {
        sPlayerMessage = sMessage;
        // A duration of 0 or less leaves the message up until another replaces or clears it.
        if (nForTime > 0.0f)
        {
            yield return new WaitForSeconds(nForTime);
            if (mPlayerMsgIndex == msgIndex)
            {
                sPlayerMessage = null;
                // -1 lets a message of any priority through next.
                nPlayerMessagePriority = -1;
            }
        }
    }

    public void AddSkyMessage(string sMessage, float nVisibilityDuration, float rotation = 0.0f, float visibilityPct = 1.0f, Vector3? overridePosition = null, GameObject overridePrefab = null)
    {
        GameObject prefab = (overridePrefab ? overridePrefab : SkyMessageTemplate);
        if (prefab)
        {
            float speed = mDesiredVelocity.x;

            // Spawns ahead by the distance covered in nVisibilityDuration at the current forward
            // speed, so the player reaches the text after about that time and
            // CleanupObjectWhenPlayerPasses then removes it.
            float spawnHorizontalOffset = speed * nVisibilityDuration;

            // Longer-lived messages sit higher: 7 s gives 200 + 300 = 500.
            float extraHeight = Mathf.Max(0, (nVisibilityDuration - 4.0f) * 100.0f);

            Vector3 position = new Vector3(transform.position.x + spawnHorizontalOffset, 200.0f + extraHeight, transform.position.z);
            if (overridePosition != null)
            {
                position = overridePosition.Value;
            }

            GameObject obj = (GameObject)Instantiate(prefab, position, prefab.transform.rotation);
            // Swings the text around the player by rotation degrees about the vertical axis.
            obj.transform.RotateAround(this.transform.position, Vector3.up, rotation);

            TextMesh textMesh = obj.GetComponent<TextMesh>();
            MeshRenderer meshRenderer = obj.GetComponent<MeshRenderer>();

            textMesh.text = sMessage;

            // The text starts at a darkened fog colour so it emerges from the haze, and ends
            // visibilityPct of the way to the material colour; 0.5 ends halfway.
            Color startColor = RenderSettings.fogColor * 0.8f;
            Color endColor = (Color32)Color.Lerp(startColor, meshRenderer.sharedMaterial.color, visibilityPct);

            StartCoroutine(LerpTextObjectColor(meshRenderer, startColor, endColor, 1.0f));

            StartCoroutine(CleanupObjectWhenPlayerPasses(obj));
        }
    }

    /// <summary>
    /// The last step can leave time below 0, which pushes pct past 1; Color.Lerp clamps it, so the
    /// final colour is the target.
    /// </summary>
    private IEnumerator LerpTextObjectColor(MeshRenderer renderer, Color startColor, Color targetColor, float time)
    {
        float tTotal = time;
        while (time > 0.0f)
        {
            time -= Time.deltaTime;

            float pct = (tTotal - time) / tTotal;
            renderer.material.color = Color.Lerp(startColor, targetColor, pct);
            yield return new WaitForEndOfFrame();
        }
    }

    // Destroys a sky message object once the player has passed it
    private IEnumerator CleanupObjectWhenPlayerPasses(GameObject obj)
    {
        // Checks once per second and also stops on game over, so a round's messages are removed
        // when it ends.
        while ((this.transform.position.x < obj.transform.position.x) && (GameState.Instance().mCurrentState != CurrentGameState.GS_GameOver))
        {
            yield return new WaitForSeconds(1.0f);
        }

        // The object may already have been destroyed elsewhere, in which case it tests false.
        if (obj)
        {
            Destroy(obj);
        }
    }

    /// <summary>
    /// Must run before ResetRound or StartRound: it creates mStats and caches the controller and
    /// the camera's start pose, FOV and aspect that later calls restore.
    /// </summary>
    public void Init()
    {
        Application.targetFrameRate = 60;

        mCameraDefaultFOV = Camera.main.fov;

        this.mStats = new PlayerCurrentStats();
        mStatsTemplate.InitializeStats(mStats);

        mCameraDefaultAspect = Camera.main.aspect;

        character = GetComponent<CharacterController>();

        mCamera = Camera.main.transform;
        mCameraStartPos = mCamera.position;
        mCameraStartRot = mCamera.rotation;

        GameState.Instance().spawnManager.SetupShadowComponent(this.GetComponent<PlaneShadow>(), mShipMesh);

        mHorizonObject = GameObject.Find("HorizonObjRoot").transform;
        if (mHorizonObject)
        {
            // The horizon keeps this initial offset from the player, and FixedUpdate reapplies it
            // at ground height.
            mHorizonOffset = mHorizonObject.transform.position - transform.position;
        }

        // create a second audio source attached to this object for coin pickups,
        // which uses a pitch multiplier to increase every consecutive coin pickup
        mCoinAudioSource = this.gameObject.AddComponent<AudioSource>();
    }

    /// <summary>
    /// Maps an angle such as an eulerAngles value, reported from 0 to 360, into -180..180 so its
    /// sign shows direction: 270 becomes -90 and -190 becomes 170.
    /// </summary>
    public float clamp180(float angle)
    {
        //While the angle is greater than 180, reduce it by 360
        while (angle > 180)
        {
            angle -= 360;
        }
        //While it is less than -180, increase it by 360
        while (angle < -180)
        {
            angle += 360;
        }

        return angle;
    }

    /// <summary>
    /// Hides or shows the ship model and, once the shadow has been set up, its shadow.
    /// </summary>
    private void SetVisible(bool visible)
    {
        mShipPivot.gameObject.SetActiveRecursively(visible);

        PlaneShadow shadow = GetComponent<PlaneShadow>();
        if (shadow && shadow.IsSetup)
        {
            shadow.SetEnabled(visible);
        }
    }

    /// <summary>
    /// Puts the ship at startPoint and clears motion, powerups, distance and camera, then replaces
    /// the music generator; score and speed are reset separately in StartRound.
    /// </summary>
    public void ResetRound(Transform startPoint)
    {
        SetVisible(true);
        Debug.Log("Player.ResetRound()");
        SetPlayerMessage(null);
        // These are stopped by name, which only affects coroutines started with their string
        // names, as EndRound and LerpCameraAspect do.
        StopCoroutine("DoGameOverCameraSequence");
        StopCoroutine("LerpCameraAspectInternal");

        transform.position = startPoint.position;
        transform.rotation = startPoint.rotation;

        // Clears any roll left from the previous round or from the intro tilt.
        mShipPivot.localRotation = Quaternion.identity;

        // pitch and turn values
        mTurnAccel = 0.0f;
        mDesiredVelocity = Vector3.zero;

        mPowerupBoostTimeLeft = 0;
        mNumJumpPowerups = 0;

        mDistance = 0;
        sunWentDownThisRound = false;

        if (mCameraRoot)
        {
            Camera.main.transform.position = mCameraStartPos;
            Camera.main.transform.rotation = mCameraStartRot;
        }

        // Tear down the audio layer of the old round and put a new one in place.
        if (mMusicGenerator)
        {
            Destroy(mMusicGenerator.gameObject);
        }

        if (mMusicGeneratorPrefab)
        {
            GameObject newObj = (GameObject)Instantiate(mMusicGeneratorPrefab.gameObject, Vector3.zero, Quaternion.identity);
            mMusicGenerator = newObj.GetComponent<MusicGenerator>();
        }

        Camera.main.fov = mCameraDefaultFOV;
        bDead = false;

        mGyroWheel = 0;
        mStatsTemplate.ResetRound(mStats);

        // put the sky message on delay, otherwise it doesnt get rotated to the proper heading
        StartCoroutine(IntroSkyMessage());
    }

    /// <summary>
    /// Shows only if the game is still on the intro screen after the 3 s wait, at a fixed world
    /// position, using the intro prefab at half visibility.
    /// </summary>
    IEnumerator IntroSkyMessage()
    {
        yield return new WaitForSeconds(3.0f);
        if (StoryMsgs && GameState.Instance().mCurrentState == CurrentGameState.GS_IntroScreen)
        {
            AddSkyMessage(StoryMsgs.GetRandomMessage(), 7.0f, 0, 0.5f, new Vector3(311, 204, 163), SkyMessageTemplate_Intro);
        }
    }

    /// <summary>
    /// Starts racing; UpdatePowerMeter(0) snaps the meter straight to the light level instead of
    /// easing it. The time counter is started by name so EndRound can stop it by name.
    /// </summary>
    public void StartRound(Transform startPoint)
    {
        bRacing = true;
        mRoundStartTime = Time.time;

        maxSpeed = maxSpeedDefault;
        maxSpeedTarget = maxSpeedDefault;


        mScore = 0;
        mExtraPoints = 0;
        mCurrentPowerLevelScale = 0;
        UpdatePowerMeter(0);

        StartCoroutine(DoIntroSequence());

        mStatsTemplate.UpdateStat(mStats, PlayerStatType.RoundsPlayed, 1);
        StartCoroutine("CountRoundTimePlayed");
    }

    public void EndRound()
    {
        // Stays false until DoGameOverCameraSequence finishes; that sequence is started by name so
        // ResetRound can stop it.
        bReadyToRestart = false;
        bRacing = false;

        Analytics.TrackEvent("Gameplay", "Finished_Round", "dist", (int)mDistance);
        Analytics.TrackEvent("Gameplay", "Finished_Round", "Round_Time", (int)(Time.time - mRoundStartTime));
        Analytics.TrackEvent("Gameplay", "Finished_Round", "Regions_Cleared", Stage());
        Analytics.TrackEvent("Gameplay", "Finished_Round", "Score", Score());
        Analytics.TrackEvent("Gameplay", "Finished_Round", "ExtraPoints", ExtraPoints());

        StartCoroutine("DoGameOverCameraSequence");
        StopCoroutine("CountRoundTimePlayed");
    }

    /// <summary>
    /// Adds one second per second of scaled time while playing, so a pause with timeScale 0 also
    /// stops the count.
    /// </summary>
    IEnumerator CountRoundTimePlayed()
    {
        while (GameState.Instance().mCurrentState == CurrentGameState.GS_Playing)
        {
            yield return new WaitForSeconds(1.0f);
            mStatsTemplate.UpdateStat(mStats, PlayerStatType.SecondsPlayed, 1);
        }
    }

    /// <summary>
    /// True only in the frame the Action button goes down.
    /// </summary>
    private bool HitActionKey()
    {
        return Input.GetButtonDown("Action");
    }

    private bool WantsAccelerate()
    {
        return Input.GetButton("Action");
    }

    private bool bPendingAction;    // When we tap the screen right now, we remember it and we start the powerup coming from the Fixed update

    /// <summary>
    /// True from StartRound until EndRound; steering only runs while it is set and the ship is not
    /// dead.
    /// </summary>
    private bool bRacing;
    public bool bReadyToRestart = false;

    /// <summary>
    /// Set by EndRoundCommon; DeathSpot is the position FixedUpdate holds the ship at afterward.
    /// </summary>
    private bool bDead = false;
    private Vector3 DeathSpot;

    private bool bPaused;

    /// <summary>
    /// True while DoIntroSequence moves the camera; it blocks steering and the roll and scoring
    /// code.
    /// </summary>
    private bool bDoingIntro = false;

    /// <summary>
    /// Extra camera roll subtracted in FixedUpdate; reset to 0 each round.
    /// </summary>
    private float mGyroWheel;
    /// <summary>
    /// Last steering input in -1..1, kept for the roll code in FixedUpdate.
    /// </summary>
    private float mTurnAccel;
    private float mRoundStartTime;

    // control smoothing:
    // we smoothly move maxSpeed between multiple targets, because 
    // its a cool feeling to ride into a deep slowcurve and have this powerup kick in.

    public static float LinearLerp(float start, float target, float speed)
    {
        // Moves start toward target by at most speed and lands exactly on target when closer: from
        // 10 to 12 with speed 0.5 gives 10.5, and with speed 3 gives 12.
        float diff = target - start;

        float dst = start + Mathf.Sign(diff)*speed;
        if (Mathf.Abs(diff) <= speed)
        {
            dst = target;
        }

        return dst;
    }

    /// <summary>
    /// Time of the last building scrape handled; limits scrape sound, stats and particles to one
    /// per 0.1 s.
    /// </summary>
    private float mLastGlanceTime = 0.0f;
    /// <summary>
    /// Set when the first analogue steering value appears, so the analytics event is sent once per
    /// Player instance.
    /// </summary>
    private bool usedGamepad = false;
    private void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime gives the fixed step length, so PERSEC is the physics
        // step.
        float PERSEC = Time.deltaTime;

        if (mPowerupBoostTimeLeft <= 0)
        {
            // Without a boost, the speed target follows the power meter; a boost sets its own
            // target in NotifyTouchedPowerup.
            maxSpeedTarget = maxSpeedDefault * mPowerMeterLevels[mCurrentPowerMeterLevel].mSpeedScale;
        }

        // Input from keyboard for testing
        if (Debug.isDebugBuild)
        {
            if (Input.GetKeyDown(KeyCode.S))
            {
                NotifyTouchedPowerup(Powerup.PowerupType.PT_Boost, null);
            }
            if (Input.GetKeyDown(KeyCode.J))
            {
                NotifyTouchedPowerup(Powerup.PowerupType.PT_Jump, null);
            }
            if (Input.GetKey(KeyCode.R))
            {
                SaveGame.ResetAll();
            }
            if (Input.GetKey(KeyCode.L))
            {
                mStatsTemplate.ForceLevelUp(this.Stats());
            }
        }

        // Utilizing linear interpolation in order to increase and decrease max speed
        if (maxSpeedTarget != maxSpeed)
        {
            // Speed rises toward a higher target at 200 units/s but falls at only 50, so losing
            // power is gradual.
            float accel = 200.0f;
            if (maxSpeedTarget < maxSpeed)
            {
                accel = 50.0f;
            }


            maxSpeed = LinearLerp(maxSpeed, maxSpeedTarget, accel * PERSEC);
        }

        // Steer the player while the round is running
        if (!bDead && bRacing)
        {
            UpdatePlayerDesiredVelocity();
        }
        else
        {
            // Player has died, decelerate them to zero in a visually pleasing manner
            mDesiredVelocity *= (1.0f - PERSEC * 2.0f);
        }

        // Apply gravity while airborne
        if (!character.isGrounded && !bDead)
        {
            // Gravity is added to the y velocity only while airborne, so a jump's upward impulse
            // decays and the ship lands.
            mDesiredVelocity += Physics.gravity * PERSEC;
        }

        // apply velocity
        character.Move(mDesiredVelocity * PERSEC);

        if (bDead)
        {
            // The position is held at DeathSpot after Move, so the decaying velocity does not
            // shift a dead ship.
            this.transform.position = DeathSpot;
        }
        else
        {

            // Roll, scoring and backward-motion death only run while racing and after the intro
            // camera move.
            if (bRacing && !bDoingIntro)
            {
                //CAMERA REGION:

                //what is the max roll angle (in deg)
                float maxRoll = 45.0f;
                float currRoll = clamp180(mShipPivot.localRotation.eulerAngles.z);

                // correctingFactor shrinks as the ship rolls further: at 30 degrees of roll it is
                // 0.5, and at 60 or more it is 0.
                float currRollPct = Mathf.Clamp(Mathf.Abs(currRoll) / 60.0f, 0.0f, 1.0f);
                float correctingFactor = 1.0f - currRollPct;

                //From the reverse gyro direction 
                float desiredRoll = -mTurnAccel * maxRoll;

                // Blends part of the target roll into the current roll each step: at dt 0.02 that
                // part is 10%, so full right input from level gives -4.5 degrees.
                float gyroIncrease = Mathf.Clamp(Time.deltaTime * 5.0f, 0.0f, 1.0f);
                desiredRoll = desiredRoll * gyroIncrease + currRoll * (1.0f - gyroIncrease);
                desiredRoll = Mathf.Clamp(desiredRoll, -maxRoll, maxRoll);

                float delta = desiredRoll - currRoll;
                // While input is held, roll toward the input's target, which has the opposite sign
                // to mTurnAccel, is damped by correctingFactor, so rolling slows as it deepens;
                // rolling back is not damped.
                if ((mTurnAccel != 0) && (Mathf.Sign(mTurnAccel) != Mathf.Sign(delta)))
                {
                    delta *= correctingFactor;
                }

                //turn the ship due to input
                mShipPivot.Rotate(Vector3.forward, delta, Space.Self);

                //PITCH CONTROL
                //Controlling Pitch
                float desiredPitch = -clamp180(desiredRoll * 0.1f);
                float currPitch = clamp180(mShipPivot.localRotation.eulerAngles.y);
                float pitchDelta = desiredPitch - currPitch;
                mShipPivot.Rotate(Vector3.up, pitchDelta, Space.Self);

                // Zeroes the x Euler angle so the rotations above cannot build up a tilt on that
                // axis.
                mShipPivot.eulerAngles = new Vector3(0, mShipPivot.eulerAngles.y, mShipPivot.eulerAngles.z);

                if (mCamera && !bDoingIntro)
                {
                    // The camera rolls a tenth as much as the ship, offset by mGyroWheel.
                    float cameraRoll = clamp180(desiredRoll * 0.1f); //less roll

                    cameraRoll += -mGyroWheel;

                    float camCurrentRoll = clamp180(mCamera.localRotation.eulerAngles.z);
                    float cameraRollDelta = cameraRoll - camCurrentRoll;

                    //rotate the view
                    mCamera.Rotate(Vector3.forward, cameraRollDelta, Space.Self);

                    //Enable dynamic camera motion twirling if needed:
                    bool dynamicCamera = false;
                    if (dynamicCamera)
                    {
                        //forward/back strafe camera lean:
                        float unitStrafe = (mDesiredVelocity.z / maxStrafeSpeed);
                        float sign = -Mathf.Sign(unitStrafe);
                        unitStrafe = Mathf.Abs(unitStrafe);

                        if (unitStrafe > 0.2f)
                        {
                            unitStrafe = (unitStrafe - 0.2f) / 0.8f;
                        }
                        else
                        {
                            unitStrafe = 0;
                        }

                        float angle = sign * unitStrafe * 2;

                        Vector3 euler = mCameraPivot.eulerAngles;

                        //smooth in
                        float blendPer = Time.deltaTime * 2.0f;
                        mCameraPivot.eulerAngles = euler * (1.0f - blendPer) + blendPer * new Vector3(euler.x, 90 + angle, euler.z);
                    }
                }

                if (mNumJumpPowerups > 0 && bPendingAction)
                {
                    // Queued jumps fire here on platforms other than iPhone; on iPhone the OnGUI
                    // button calls DoJump directly.
                    if (Application.platform != RuntimePlatform.IPhonePlayer)
                    {
                        DoJump();
                        bPendingAction = false;
                    }
                }
                Transform startPoint = GameState.Instance().mPlayerStartPoint;
                if (startPoint)
                {
                    float lastframeDistance = mDistance;

                    // Score counts only forward progress. LastFrameDistance is the non-negative
                    // growth in distance since the last step and goes to AddPoints, so one unit
                    // travelled is one point before the score multiplier.
                    mDistance = Mathf.Abs(startPoint.position.x - this.transform.position.x);

                    if (!bDead && mDesiredVelocity != Vector3.zero && bRacing)
                    {
                        LastFrameDistance = Mathf.Max(0, mDistance - lastframeDistance);
                    }
                    else
                    {
                        LastFrameDistance = 0;
                    }

                    AddPoints(LastFrameDistance);
                }

                if (mDistance > 5.0f)
                {
                    // After the first 5 units, any backward x motion of the controller ends the
                    // round unless bNoDeath is set.
                    if (character.velocity.x < 0 && !bNoDeath)
                    {
                        mDesiredVelocity = Vector3.zero;

                        Die();
                    }
                }
            }

            if (mHorizonObject)
            {
                mHorizonObject.transform.position = new Vector3(transform.position.x,
                                                                0,
                                                                transform.position.z)
                                                               + mHorizonOffset;
            }
        }
    }

    /// <summary>
    /// timeScale 0 stops FixedUpdate and scaled-time waits, freezing movement and timed coroutines
    /// until unpaused.
    /// </summary>
    public void SetPaused(bool paused)
    {
        bPaused = paused;

        if (paused)
        {
            Time.timeScale = 0.0f;

        }
        else
        {
            Time.timeScale = 1.0f;

        }
    }

    public bool Paused()
    {
        return bPaused;
    }

    private void Update()
    {
        GameState gs = GameState.Instance();
        CurrentGameState state = gs.mCurrentState;

        // Jump input is read in Update, where GetButtonDown catches every press, and handed to
        // FixedUpdate through bPendingAction; this also runs during game over.
        if (HitActionKey() && mNumJumpPowerups > 0)
        {
            bPendingAction = true;
        }

        if (state == CurrentGameState.GS_GameOver)
        {
            return;
        }

        // While playing, update power meter, etc
        if (state == CurrentGameState.GS_Playing)
        {
            UpdatePowerMeter(Time.deltaTime);

            // A round ends when the light is fully out and the ship has nearly stopped moving
            // forward.
            if (CurrentLightLevel == 0 && mDesiredVelocity.x < 1.0f)
            {
                NotifySunWentDown();
            }
        }
    }

    /// <summary>
    /// Update the player movement vector for the current frame based on controller input.
    /// </summary>
    private void UpdatePlayerDesiredVelocity()
    {
        float InputAccelRight = 0.0f;

        float accel = this.accel;
        // Local copies, so boosts and speed scaling change only this step's values; maxSpeed here
        // also grows with the stage and has no absoluteMaxSpeed cap.
        float maxSpeed = this.maxSpeed * (1 + Stage() * perStageSpeedIncrease);
        float strafeAccel = this.strafeAccel;
        float maxStrafeSpeed = this.maxStrafeSpeed;
        float strafeBrakeAccel = this.strafeBrakeAccel;
        float strafeBrakeFriction = this.strafeBrakeFriction;

        Vector3 shipForward = transform.forward;
        Vector3 shipRight = transform.right;

        // Z axis always forwards:
        float distForward = Vector3.Dot(mDesiredVelocity, shipForward);
        // speedPct is forward speed relative to maxSpeedDefault, so strafing scales with how fast
        // the ship moves.
        float speedPct = distForward / maxSpeedDefault;

        // count down the speed boost powerup
        if (mPowerupBoostTimeLeft > 0)
        {
            mPowerupBoostTimeLeft -= Time.deltaTime;
            accel *= mPowerupBoostAccelScale;
            // EndBooster runs in the step where the timer crosses zero.
            if (mPowerupBoostTimeLeft <= 0)
            {
                EndBooster();
            }
        }

        // scale strafing with the forward speed, more gently above the default max speed
        float strafeSpeedScale = speedPct;
        float strafeAccelScale = speedPct;
        // Above default speed the scales grow more slowly: at speedPct 1.6, strafe speed scales by
        // 1.3 and strafe acceleration by 1.12.
        if (speedPct > 1.0f)
        {
            strafeSpeedScale = 1.0f + (speedPct - 1.0f) * 0.5f;
            strafeAccelScale = 1.0f + (speedPct - 1.0f) * 0.2f;
        }

        maxStrafeSpeed *= strafeSpeedScale;
        strafeAccel *= strafeAccelScale;
        strafeBrakeFriction *= speedPct;

        // Debug code: held shift will speed up strafe acceleration
        if (Debug.isDebugBuild && Input.GetKey(KeyCode.LeftShift))
        {
            strafeAccel *= 2.0f;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (Input.GetMouseButton(0)) // Did anyone just touch the screen?
            {
                // Maps the touch position across the screen to -1..1: a touch at 75% of the width
                // gives 0.5, and the centre gives 0.
                InputAccelRight = Mathf.Clamp((Input.mousePosition.x / Screen.width - 0.5f) * 2, -1, 1);
            }
        }
        else
        {
            InputAccelRight = Input.GetAxisRaw("Steering");
            // A raw steering value strictly between 0 and ±1 is taken as analogue input.
            if (!usedGamepad && InputAccelRight != 0.0f && Mathf.Abs(InputAccelRight) < 1.0f)
            {
                usedGamepad = true;
                Analytics.TrackEvent("Gameplay", "Input", "Used_Analog_Input");
            }
        }

        float PERSEC = Time.deltaTime;

        // disable control during the tutorial & intro:
        if (Distance() < 10.0f || bDoingIntro)
        {
            // Steering is ignored for the first 10 units and during the intro.
            InputAccelRight = 0;
        }

            // Friction fades out as input grows: full with no input and none at full input, so
            // sideways speed is only damped once the player lets go.
            float unitInput = Mathf.Min(Mathf.Abs(InputAccelRight), 1.0f);
            float unitStrafe = 1.0f - unitInput;

        strafeBrakeFriction *= unitStrafe;

        //forward constant acceleration based on settings
        distForward += accel * PERSEC;
        if (distForward > maxSpeed)
        {
            distForward = maxSpeed;
        }

        Vector3 headingForward = distForward * shipForward;

        // Sideways speed is the velocity's component along the ship's right; the vertical velocity
        // is kept separately below.
        float currentLateral = Vector3.Dot(mDesiredVelocity.normalized, shipRight) * mDesiredVelocity.magnitude;

        // A constant braking step against the sideways motion, followed by proportional friction.
        float brakeVel = (-Mathf.Sign(currentLateral) * strafeBrakeAccel) * PERSEC;
        currentLateral += brakeVel;

        // Apply strafe friction
        currentLateral *= (1.0f - PERSEC * strafeBrakeFriction);

        //Store the current turn for gyro affect in Update
        mTurnAccel = InputAccelRight;

        // smoothing towards hit/vector target
        float smoothInputTarget = InputAccelRight;
        // How close sideways speed is to its cap, from 0 to 1.
        float inputSmoothingFactor = Mathf.Min(1.0f, Mathf.Abs(currentLateral / maxStrafeSpeed));

        // Steering against the current sideways motion is boosted up to 1 +
        // switchBackAccelIncrease times. Steering with it is scaled by sqrt(1 - f²): f 0.6 gives
        // 0.8 and f 1 gives 0, so the push fades near the cap.
        if ((Mathf.Abs(mTurnAccel) > 0.05f) &&
            Mathf.Abs(currentLateral) > 0.01f &&
            Mathf.Sign(mTurnAccel) != Mathf.Sign(currentLateral))
        {
            float mulScale = 1.0f + switchBackAccelIncrease * inputSmoothingFactor;
            smoothInputTarget *= mulScale;
        }
        else
        {
            float scaleAtMax = 1.0f;
            if (inputSmoothingFactor > 0.01f)
            {
                scaleAtMax = Mathf.Sqrt(1.0f - inputSmoothingFactor * inputSmoothingFactor);
            }
            smoothInputTarget *= scaleAtMax;
        }

        // apply acceleration
        currentLateral += smoothInputTarget * strafeAccel * PERSEC;

        // Caps sideways speed in either direction at this step's scaled maxStrafeSpeed.
        if (Mathf.Abs(currentLateral) > maxStrafeSpeed)
        {
            currentLateral = Mathf.Sign(currentLateral) * maxStrafeSpeed;
        }

        Vector3 headingLateral = (currentLateral * shipRight);

        // mix the forward and lateral vectors
        mDesiredVelocity = headingForward + headingLateral + Vector3.up * mDesiredVelocity.y;
    }

    /// <summary>
    /// Ends the round without the crash effects of Die, so the ship stays visible.
    /// </summary>
    public void NotifySunWentDown()
    {
        bDead = true;
        EndRoundCommon();
        Analytics.TrackEvent("Gameplay", "SunSet");
    }

    /// <summary>
    /// Guarded by bDead, so repeated hits in the same round do nothing; the effect object is
    /// destroyed after 1 s.
    /// </summary>
    private void Die()
    {
        if (!bDead)
        {
            mDesiredVelocity = Vector3.zero;

            EndRoundCommon();

            if (mDeathFXTemplate)
            {
                GameObject obj = (GameObject)Instantiate(mDeathFXTemplate.gameObject, transform.position, transform.rotation);
                Destroy(obj, 1);
            }

            SetVisible(false);
        }
    }

    /// <summary>
    /// Shared end of a round for crashes and sunset. DeathSpot is captured first so FixedUpdate can
    /// hold the ship there. The booster is ended while bDead is already true, so EndBooster skips
    /// its aspect reset and the aspect lerp at the end of this method wins.
    /// </summary>
    private void EndRoundCommon()
    {
        bDead = true;
        DeathSpot = transform.position;

        // turn off powerup stuff if it is currently on
        if (mPowerupBoostTimeLeft > 0)
        {
            EndBooster();
        }

        int bestScore = BestScore();
        int currentScore = mScore;
        // Saves only a strictly higher score.
        if (currentScore > bestScore)
        {
            SetHighscore(currentScore);
        }

        DisableJumpPowerup();

        GameState.Instance().NotifyPlayerDied();

        mMusicGenerator.PlayerDied();

        LerpCameraAspect(mCameraDefaultAspect + 0.1f, 0.8f);
    }

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // Only building hits count, and not within the first 10 units or after death.
        if (!Dead() && hit.gameObject && hit.gameObject.tag == "buildings" && mDistance > 10.0f)
        {
            // Direction from the controller's centre to the contact point, flattened onto the
            // ground plane.
            Vector3 charCenter = transform.position + transform.rotation * character.center;
            Vector3 upDirectedHit = hit.point - charCenter;
            upDirectedHit.y = 0;
            upDirectedHit.Normalize();

            bool bWasFatalCollision = false;
            // check if the player was hit head-on
            float angle = Vector3.Dot(upDirectedHit, mDesiredVelocity.normalized);
            const float maxAngle = 0.75f;
            if (angle > maxAngle)
            {
                int buildingMask = 1 << 10;
                RaycastHit rayHit;
                // A short forward ray against layer 10 must find a building straight ahead before
                // the hit counts as fatal.
                if (Physics.Raycast(transform.position, transform.forward, out rayHit, 5.0f, buildingMask))
                {
                    if (!bNoDeath)
                    {
                        mDesiredVelocity = Vector3.zero;

                        Die();
                        bWasFatalCollision = true;

                        if (Sound_Crashed)
                        {
                            Camera.main.audio.PlayOneShot(Sound_Crashed);
                        }
                    }
                }
            }

            // reflect off the surface
            Vector3 inputVel = mDesiredVelocity;

            if (!bWasFatalCollision)
            {
                // Glancing hits keep 80% of the velocity and mix in 20% reflected off the contact
                // direction: (100, 0, 20) against a wall in +z reflects to (100, 0, -20) and
                // blends to (100, 0, 12).
                Vector3 reflectVel = Vector3.Reflect(mDesiredVelocity, -upDirectedHit);
                mDesiredVelocity = (reflectVel * 0.2f + mDesiredVelocity * 0.8f);
            }

            // Throttled to once per 0.1 s so a sustained scrape does not repeat sound, stats and
            // particles on every contact.
            if (Time.time - mLastGlanceTime > 0.1f)
            {
                mLastGlanceTime = Time.time;

                mStatsTemplate.UpdateStat(mStats, PlayerStatType.Collisions, 1);

                if (!Dead() && Sound_ScrapeBuilding)
                {
                    Camera.main.audio.PlayOneShot(Sound_ScrapeBuilding);
                }

                // Losing more than 20% of forward speed in the hit tells the sun pivot that a
                // building was glanced.
                if (mDesiredVelocity.x < inputVel.x * 0.8f)
                {
                    GameState.Instance().spawnManager.sunPivot.GlancedBuilding();
                }

                if (mParticlePrefab)
                {
                    GameObject effect = (GameObject)Instantiate(mParticlePrefab.gameObject, hit.point, Quaternion.LookRotation(-upDirectedHit));
                    effect.transform.parent = transform; //move with us.

                    Destroy(effect, 4.0f);
                }
            }
        }
    }

    public bool ReadyToRestart()
    {
        return bReadyToRestart;
    }

    public bool Dead()
    {
        return bDead;
    }

    // When the player hits a powerup, this function is called
    public bool NotifyTouchedPowerup(Powerup.PowerupType type, AudioClip touchSound)
    {
        float pitchMul = 1.0f;
        bool bAccepted = false;
        switch (type)
        {
            case Powerup.PowerupType.PT_Boost:
                // A new boost restarts the full timer rather than adding to it.
                mPowerupBoostTimeLeft = mPowerupBoostTime;

                // Boosts widen the camera's aspect by 0.4 over the default.
                LerpCameraAspect(mCameraDefaultAspect + 0.4f, 0.4f);

                maxSpeedTarget = maxSpeedDefault * mPowerupBoostMaxSpeedScale;
                EnableBoosters(true);

                SetPlayerMessage("Daylight Extended!", 1.0f, 0, true);
                GameState.Instance().spawnManager.sunPivot.GotSpeedBoost();
                mMusicGenerator.PlayerStartedSpeedPowerup();

                mStatsTemplate.UpdateStat(mStats, PlayerStatType.SpeedBoosts_Collected, 1);

                bAccepted = true;

                break;

            case Powerup.PowerupType.PT_Jump:

                int maxJumps = 1;
                if (mStatsTemplate.IsAbilityActive(Stats(), ItemID.Ability_JumpMaster))
                {
                    maxJumps = 5;
                }

                if (mNumJumpPowerups < maxJumps)
                {
                    if (mJumpPowerupMesh)
                    {
                        mJumpPowerupMesh.renderer.enabled = true;
                    }
                    mNumJumpPowerups += 1;
                    HintManager.TryHint(HintType.Jump);
                    bAccepted = true;
                }
                break;

            case Powerup.PowerupType.PT_Coin:
                // Coins picked within 0.75 s of the previous one form a chain: the third in a
                // chain has multiplier 3, is worth 300 before stage scaling, and plays at pitch
                // 1.5.
                float timeSinceLastCoin = Time.time - lastCoinTime;
                lastCoinTime = Time.time;

                if (timeSinceLastCoin < 0.75f)
                {
                    coinMultiplier++;
                }
                else
                {
                    coinMultiplier = 1;
                }

                pitchMul = 1.0f + ((coinMultiplier - 1) * 0.25f);

                int coinValue = 100 * coinMultiplier;
                GiveExtraPoints(coinValue);

                mStatsTemplate.UpdateStat(mStats, PlayerStatType.CoinsCollected, 1);

                bAccepted = true;
                break;

            case Powerup.PowerupType.PT_Pain:

                // A pain pickup keeps a quarter of the current velocity.
                mDesiredVelocity = mDesiredVelocity * 0.25f;

                GameState.Instance().spawnManager.sunPivot.HitPainPowerup();

                StartCoroutine(DoPainEffect());

                mStatsTemplate.UpdateStat(mStats, PlayerStatType.Collisions, 1);

                bAccepted = true;
                break;
        }

        if (touchSound && bAccepted)
        {
            // Unchained sounds play on the main camera's source; raised pitches go through the
            // separate coin source, so the camera source keeps its pitch.
            if (pitchMul == 1.0f)
            {
                Camera.main.audio.PlayOneShot(touchSound);
            }
            else
            {
                mCoinAudioSource.pitch = pitchMul;
                mCoinAudioSource.PlayOneShot(touchSound);
            }
        }

        return bAccepted;
    }


    /// <summary>
    /// Squeezes the aspect by 0.5 over 0.1 s, then returns it to the value it had on entry over 0.5
    /// s; each LerpCameraAspect call cancels the previous aspect lerp.
    /// </summary>
    private IEnumerator DoPainEffect()
    {
        float currentAspect = this.mCamera.camera.aspect;
        LerpCameraAspect(currentAspect - 0.5f, 0.1f);
        yield return new WaitForSeconds(0.5f);
        LerpCameraAspect(currentAspect, 0.5f);
    }

    private void GiveExtraPoints(int points)
    {
        float stageMultiplier = Stage() + 1;
        // Extra points are multiplied by stage number + 1; the score gets the same points that are
        // shown, through AddPoints.
        int totalPoints = (int)(points * stageMultiplier);

        mExtraPoints += totalPoints;

        AddPoints(totalPoints);

        // The floating text shows the points after the score multiplier, matching what AddPoints
        // adds.
        GetComponent<RaceTheSunHUD>().AddFloatingText(new Vector2(0.5f, 0.4f), "+" + (totalPoints * mStatsTemplate.GetScoreMultiplier(mStats)));
    }

    private void AddPoints(float points)
    {
        float scaledPoints = points * mStatsTemplate.GetScoreMultiplier(mStats);

        // Whole points move into the score once the remainder passes 1, and the fraction is kept:
        // 0.7 + 2.6 = 3.3 adds 3 and leaves 0.3.
        mPointRemainder += scaledPoints;
        if (mPointRemainder > 1.0f)
        {
            int cleanPoints = (int)mPointRemainder;
            mPointRemainder %= cleanPoints;
            mScore += cleanPoints;
            mStatsTemplate.UpdateStat(mStats, PlayerStatType.Score, cleanPoints);
        }
    }

    private void EnableBoosters(bool bEnabled)
    {
        foreach (MeshRenderer mr in mBoosterTrailPlanes)
        {
            mr.enabled = bEnabled;
        }
    }

    /// <summary>
    /// Restores the default speed target and hides the trails; the camera aspect is only eased back
    /// while alive.
    /// </summary>
    private void EndBooster()
    {
        maxSpeedTarget = maxSpeedDefault;
        EnableBoosters(false);

        if (!bDead)
        {
            LerpCameraAspect(mCameraDefaultAspect, 1.75f);
        }

        if (mMusicGenerator)
        {
            mMusicGenerator.PlayerEndingSpeedPowerup();
        }
    }

    /// <summary>
    /// Clears the jump count and hides its mesh together, so the two stay in step.
    /// </summary>
    private void DisableJumpPowerup()
    {
        mNumJumpPowerups = 0;
        mJumpPowerupMesh.renderer.enabled = false;
    }

    /// <summary>
    /// Sets the vertical velocity rather than adding to it, so a jump during a fall still goes up
    /// at full impulse; gravity in FixedUpdate then brings the ship down.
    /// </summary>
    private void DoJump()
    {
        mDesiredVelocity.y = mPowerupJumpImpulse;
        mNumJumpPowerups--;

        // Hide the extra engine
        if (mNumJumpPowerups == 0)
        {
            DisableJumpPowerup();
        }

        if (Sound_Jumped)
        {
            Camera.main.audio.PlayOneShot(Sound_Jumped);
        }

        mMusicGenerator.PlayerJumped();

        Analytics.TrackEvent("Gameplay", "Used_Jump");
        mStatsTemplate.UpdateStat(mStats, PlayerStatType.JumpPowerupsUsed, 1);
    }

    /// <summary>
    /// Bundles both values, because starting a coroutine by name passes a single argument.
    /// </summary>
    public class LerpParms
    {
        public float endVal;
        public float lerpTime;
    }

    /// <summary>
    /// Starting by name lets StopCoroutine by name work here and in ResetRound, so only one aspect
    /// lerp runs at a time.
    /// </summary>
    private void LerpCameraAspect(float endVal, float lerpTime)
    {
        this.StopCoroutine("LerpCameraAspectInternal");
        LerpParms parms = new LerpParms();
        parms.endVal = endVal;
        parms.lerpTime = lerpTime;

        this.StartCoroutine("LerpCameraAspectInternal",parms);
    }

    private IEnumerator LerpCameraAspectInternal(LerpParms parms)
    {
        // Starts from the current aspect, so an interrupted lerp continues from wherever it
        // stopped.
        float startVal = Camera.main.aspect; //current

        float timeLeft = parms.lerpTime;
        while (timeLeft > 0)
        {

            // timeLeft is clamped at 0, so the final pct is exactly 1 and the aspect lands on
            // endVal.
            timeLeft = Mathf.Max(timeLeft - Time.deltaTime, 0);
            float pct = (parms.lerpTime - timeLeft) / parms.lerpTime;

            float val = Mathf.Lerp(startVal, parms.endVal, pct);
            Camera.main.aspect = val;
            yield return new WaitForEndOfFrame();
        }

        yield return null;
    }

    /// <summary>
    /// Lifts the camera off the ship after death and sets bReadyToRestart when done.
    /// </summary>
    private IEnumerator DoGameOverCameraSequence()
    {

        yield return new WaitForSeconds(1.0f);

        //Wait for our speed to drop to approx. zero (just wait for the desired velocity):
        while (character.velocity.magnitude > 1 && mDesiredVelocity.magnitude > 1.0f)
        {
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(0.3f);

        Vector3 targetPos = Camera.main.transform.position + Vector3.up * 100;
        Vector3 startPos = Camera.main.transform.position;

        //cam:
        Quaternion startRot = Camera.main.transform.rotation;
        Quaternion endRot = Quaternion.Euler(10, 90, 10);

        // Unparents the camera, which the intro attached to mCameraRoot, so it stops following.
        Camera.main.transform.parent = null;

        float lerpTime = 1.0f;
        float timeLeft = lerpTime;
        while (timeLeft > 0)
        {

            timeLeft -= Mathf.Max(0, Time.deltaTime);
            float pct = 1.0f - timeLeft / lerpTime;
            // SmoothStep eases in and out as the camera rises 100 units and turns to a fixed
            // heading over 1 s.
            pct = Mathf.SmoothStep(0, 1, pct);

            Camera.main.transform.position = Vector3.Lerp(startPos, targetPos, pct);
            Camera.main.transform.rotation = Quaternion.Slerp(startRot, endRot, pct);

            yield return new WaitForEndOfFrame();
        }

        bReadyToRestart = true;

        yield break;
    }

    /// <summary>
    /// Runs after StartRound. bDoingIntro blocks steering, roll and scoring in FixedUpdate until
    /// the camera reaches mCameraRoot.
    /// </summary>
    private IEnumerator DoIntroSequence()
    {
        bDoingIntro = true;


        Transform cameraT = Camera.main.transform;
        Transform targetT = mCameraRoot;

        // start intro after some distance

        while (this.transform.position.x - Camera.main.transform.position.x < 10.0f)
        {
            yield return new WaitForEndOfFrame();
        }

        // Once the ship is 10 units ahead of the camera in x, the camera blends over 1 s from its
        // Init pose to mCameraRoot.
        float transitionTime = 1.0f;
        float timeLeft = transitionTime;



        while (timeLeft > 0)
        {
            yield return new WaitForFixedUpdate(); // be sure to match update loop

            timeLeft = Mathf.Max(0, timeLeft - Time.deltaTime);
            float pct = (transitionTime - timeLeft) / transitionTime;

            float camPct = Mathf.SmoothStep(0, 1, pct);

            cameraT.rotation = Quaternion.Slerp(mCameraStartRot, targetT.rotation, camPct);
            cameraT.position = Vector3.Lerp(mCameraStartPos, targetT.position, camPct);

            // The ship's -45 degree intro roll eases out as 1 - pct²: at pct 0.5 it is still
            // -33.75 degrees.
            float shipRotPct = 1.0f - (pct * pct);
            mShipPivot.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -45.0f * shipRotPct));
        }

        // Parenting to mCameraRoot makes the camera move with it from now on.
        cameraT.parent = targetT;

        bDoingIntro = false;

        //ADD HINTS:
        HintManager.TryHint(HintType.Steer);
    }

    /// <summary>
    /// On iPhone, jumps are triggered by an on-screen button at the lower right instead of through
    /// bPendingAction.
    /// </summary>
    public void OnGUI()
    {

        float w = Screen.width;
        float h = Screen.height;

        //Impulse Button
        if (mNumJumpPowerups > 0
            && Application.platform == RuntimePlatform.IPhonePlayer
            && GUI.Button(new Rect(0.75f * w, 0.75f * h, 0.1f * w, 0.08f * h), "Boost")
            )
        {
            DoJump();
        }

    }

    /// <summary>
    /// Does nothing once the meter equals the light level. Otherwise it eases
    /// mCurrentPowerLevelScale toward the light level, rising at 10 per second and falling at 0.25,
    /// and from that sets the meter level, jets, meter mesh and blinking message.
    /// </summary>
    private void UpdatePowerMeter(float deltaTime)
    {
        if (mCurrentLightLevel != mCurrentPowerLevelScale)
        {
            if (GameState.Instance().spawnManager.sunPivot.SunIsSet() && !sunWentDownThisRound)
            {
                sunWentDownThisRound = true;
                mStatsTemplate.UpdateStat(mStats, PlayerStatType.SunsetsReached, 1);
            }

            // Don't stop boosting if sun is boosting.
            if (mPowerupBoostTimeLeft > 0)
            {
                // An active boost holds the light at full, so the meter does not drain.
                mCurrentLightLevel = 1.0f;
            }

            const float kPowerDownRate = 0.25f;
            const float kPowerUpRate = 10.0f;

            float lerpSpeed = kPowerDownRate;
            if (mCurrentLightLevel > mCurrentPowerLevelScale)
            {
                lerpSpeed = kPowerUpRate;
            }

            if (deltaTime == 0.0f) // timestep 0: we are initializing and skipping the slow rising action
            {
                mCurrentPowerLevelScale = mCurrentLightLevel;
            }
            else
            {
                mCurrentPowerLevelScale = LinearLerp(mCurrentPowerLevelScale, mCurrentLightLevel, lerpSpeed * deltaTime);
            }

            int oldMeterLevel = mCurrentPowerMeterLevel;
            // Example: with 5 levels, a scale of 0.6 gives (int)(0.6 * 4) = 2; only a scale of 1
            // reaches the top level.
            int newMeterLevel = (int)(mCurrentPowerLevelScale * (mPowerMeterLevels.Length - 1));
            // A sound plays whenever the meter drops a level.
            if (newMeterLevel < oldMeterLevel)
            {
                if (mMeterSound)
                {
                    Camera.main.audio.PlayOneShot(mMeterSound);
                }
            }


            mCurrentPowerMeterLevel = newMeterLevel;

            EnableBoosterJets(newMeterLevel > 0);

            const string kPowerUp = "[Power]";
            // Below the top level, the blinking priority-10 message is shown with no timeout; at
            // the top it is cleared only if it is still the message on screen.
            if (newMeterLevel < mPowerMeterLevels.Length - 1)
            {
                SetPlayerMessage(kPowerUp, -1.0f, 10, true);
            }
            else if (sPlayerMessage == kPowerUp)
            {
                SetPlayerMessage(null);
            }

            float meterScale = mPowerMeterLevels[mCurrentPowerMeterLevel].mMeterScale;

            mMeterMesh.localScale = new Vector3(meterScale, 1, 1);
        }
    }

    private void EnableBoosterJets(bool enabled)
    {
        foreach (MeshRenderer jets in mBoosterJets)
        {
            jets.enabled = enabled;
        }
    }
}
