/*
 * Streams the world around the player: a fixed set of chunk slots is filled ahead of the camera,
 * each with a byte occupancy grid. Buildings from a pre-instantiated per-stage pool are placed
 * into each chunk row by row as the camera nears. Stages advance by counting grid columns the
 * camera crosses; each stage reseeds Random from GameState.GetDateSeed() plus the stage number,
 * picks up to three classes sharing one style, and rebuilds the weighted prefab table and pool.
 * Powerups and clouds spawn by distance travelled, powerups reusing the occupancy grid, and
 * building colliders turn on only as the player nears. Init must run first, ResetGame then starts
 * stage 0, and FixedUpdate drives the rest.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using System.Linq;

public class WorldSpawnManager : MonoBehaviour
{
	/// <summary>
	/// World length of one chunk side on both x and z; chunk (gx, gy) starts at (gx × mGridSize, gy
	/// × mGridSize).
	/// </summary>
	public float mGridSize;
    public int mPostStageBuffer;
    public float mBuildingSpawnDistance;
    public int mStartBuildingsPerChunk;
    public float mDifficultyIncreasePerStage;

    /// <summary>
    /// Splits a chunk into this many subgrid cells per axis. The occupancy grid keeps half as many
    /// rows, so one row covers two cells along x and one column covers one cell along z. Example:
    /// mGridSize 600 and 60 give cells 10 wide and 30 × 60 = 1800 bytes per chunk.
    /// </summary>
    public int mChunkSubgridSubdivisions = 60;
    public int mMaxBuildingsPerChunk = 75;
    // Subdivisions of a grid with height resolution with Assumption that length is exactly twice height.
    private int subGridSubdiv;
	private float subGridWidth;
    private int mChunkRows;
    private int mChunkCols;

    public PowerupPrefabInfo[] mPowerupPrefabs;
    public float mPowerupSpawnDistance = 80f;
    public float mPowerupDistanceFrequency = 280f;
    private float DistanceSincePowerupSpawn = 0f;
    /// <summary>
    /// Powerups in spawn order, so the oldest sits at the head for removal.
    /// </summary>
    private Queue mSpawnedPowerups = null;
    /// <summary>
    /// Player distance at the last placed spawn of each powerup prefab, read by
    /// ValidatePrefabSpawnChoice for spacing.
    /// </summary>
    Dictionary<GameObject, float> mPerPowerupTypeDistanceSpawned = new Dictionary<GameObject, float>();

    public GameObject[] mCloudPrefabs;
    public Material mCloudBlendInMat;
    public Material mCloudMaterial;
    Color mCloudColor;
    bool mSpawnCloudsThisRound = false;

    public GameObject mWhooshSoundPrefabObj = null;

	public Material mDebugMaterial;
    public Material mDebugMaterial2;

    /// <summary>
    /// Powerup footprint: occupancy rows −7 through 7 in a single column, a strip along x around
    /// the powerup.
    /// </summary>
    public GridPoint[] mPowerupSpawnFootprint = { 
                                                  new GridPoint(0, 0), new GridPoint(1, 0), new GridPoint( 2, 0), new GridPoint(3, 0), 
                                                  new GridPoint(4, 0), new GridPoint(5, 0), new GridPoint( 6, 0), new GridPoint(7, 0), 
                                                  new GridPoint(-1, 0), new GridPoint(-2,0), new GridPoint(-3,0), new GridPoint(-4,0), 
                                                  new GridPoint(-5,0), new GridPoint(-6,0), new GridPoint(-7, 0)
                                                };

    public BuildingStyleCollection[] BuildingClasses;

    /// <summary>
    /// Weighted table in which each powerup prefab's index appears mFrequency times, so a uniform
    /// pick follows the frequencies.
    /// </summary>
    int[] PowerupPrefabIndices;
    
    public GameObject mGroundPrefab;

    public Player mPlayerPrefab;
    private Player mPlayer;
    public Player player
    {
        get { return mPlayer; }
        set { mPlayer = value; }
    }

    public SunPivot SunPivotPrefab;
    private SunPivot mSunPivot;
    public SunPivot sunPivot
    {
        get { return mSunPivot; }
        set { mSunPivot = value; }
    }

    public float mDefaultTimeBetweenStages = 20f;
    public float mDefaultStageTime = 10f;

	/// <summary>
	/// Chunk slots reused for the whole session; a slot is free when its obj is null.
	/// </summary>
	private SpawnedChunk[] mChunks = null;
    public static int NUM_CHUNKS = 9; // 1 + 4 row, 4 col
    /// <summary>
    /// Starts away from any real position, so the first UpdatePlayerSquare sees a change.
    /// </summary>
    Vector2 mPlayerGridPos = new Vector2(-100, -100);
    /// <summary>
    /// Set while SpawnChunks' delayed coroutines are pending; PostPlayerUpdate skips chunk checks
    /// until a coroutine marked last clears it.
    /// </summary>
    bool spawningChunks = false;

    /// <summary>
    /// currentStageGridRemaining drops by one per column crossed and keeps going negative into the
    /// post-stage buffer. Progress is blocks minus remaining, so it is negative before the stage's
    /// own blocks begin.
    /// </summary>
    int currentStageNumBlocks = 0;
    int currentStageGridRemaining = 0;
    int currentStage = -1;

    public int CurrentStage()
    {
        return currentStage;
    }

    public int GetStageGridProgress()
    {
        return currentStageNumBlocks - currentStageGridRemaining;
    }

    public int GetStageGridRemaining()
    {
        return currentStageGridRemaining;
    }

    public float GetGridSubdivSize()
    {
        return subGridWidth;
    }

    /// <summary>
    /// Area where building colliders get enabled, with rect x holding world z and rect y holding
    /// world x.
    /// </summary>
    Rect mPotentialCollisionRect;

    /// <summary>
    /// Margin in world units added around the player for collision and range checks.
    /// </summary>
    float MAX_BUILDING_SIZE = 100.0f;
    /// <summary>
    /// Three distinct style indices picked once in Init; each stage uses one of them for all its
    /// classes.
    /// </summary>
    int[] chosenBuildingStyles;
    int numBuildingStyles;

    /// <summary>
    /// A single stage cache, and stageCacheIndex is only ever set to 0, so every stage reuses the
    /// same WorldStage and pool.
    /// </summary>
    WorldStage[] stageCaches;
    int stageCacheIndex = 0;

    float DistanceSinceCloudSpawn = 0f;
    Queue mClouds;

    GameObject mShadowPlaneObj;


    public void Init()
    {
        
        subGridWidth = mGridSize / mChunkSubgridSubdivisions;
        mChunkRows = mChunkSubgridSubdivisions / 2;
        mChunkCols = mChunkSubgridSubdivisions;

        mChunks = new SpawnedChunk[NUM_CHUNKS];
        mClouds = new Queue();
        mSpawnedPowerups = new Queue();
        if (mCloudPrefabs.Length > 0)
        {
            mCloudColor = mCloudPrefabs[0].renderer.sharedMaterial.color;
        }

        int size = mChunkRows * mChunkCols;
        for (int i = 0; i < NUM_CHUNKS; ++i)
        {
            mChunks[i] = new SpawnedChunk();
            // An x of −100 keeps fresh slots from matching grid positions looked up later.
            mChunks[i].gridPos.x = -100.0f;
            mChunks[i].mBuildings = new Stack();
            mChunks[i].chunkSpawnedBits = new byte[size];
        }

        mShadowPlaneObj = new GameObject();

        // Must precede any SetupBuildingPrefabList, which reads chosenBuildingStyles and the
        // numBuildingStyles stride.
        PickBuildingClasses();

		stageCaches = new WorldStage[1];
		for (int i = 0; i < stageCaches.Length; ++i)
		{
			WorldStage worldCache = new WorldStage();
			stageCaches[i] = worldCache;
		}
		stageCacheIndex = 0;

        SetupBuildingFootprints();

        int totalFreq = 0;
        foreach (PowerupPrefabInfo pp in mPowerupPrefabs)
        {
            totalFreq += pp.mFrequency;
        }

        // Example: frequencies 2, 0, 1 give the table [0, 0, 2]; a zero-frequency prefab never
        // appears.
        PowerupPrefabIndices = new int[totalFreq];

        int ind = 0;
        for (int i = 0; i < mPowerupPrefabs.Length; ++i)
        {
            PowerupPrefabInfo pp = mPowerupPrefabs[i];
            for (int j = 0; j < pp.mFrequency; ++j)
            {
                PowerupPrefabIndices[ind] = i;
                ind++;
            }
        }


        // The sun pivot is created and initialised first and then linked to the player, whose
        // position and light level its Update uses.
        mSunPivot = ((GameObject)GameObject.Instantiate(SunPivotPrefab.gameObject, Vector3.zero, SunPivotPrefab.transform.rotation)).GetComponent<SunPivot>();
        mSunPivot.Init();

        mPlayer = ((GameObject)GameObject.Instantiate(mPlayerPrefab.gameObject, GameState.Instance().mPlayerStartPoint.transform.position, Quaternion.identity)).GetComponent<Player>();
        mPlayer.Init();

        mSunPivot.SetPlayer(mPlayer);

        Debug.Log("World Spawn Manager initialized");
    }

    void SetupBuildingFootprints()
    {
        // automate creating the spaces based on scale of the prefab
        foreach (BuildingStyleCollection bsl in BuildingClasses)
        {
            foreach (BuildingPrefabInfo pi in bsl.BuildingStyles)
            {
                // Only styles with an empty footprint get one computed from a temporary instance's
                // collider bounds; configured footprints are kept.
                if (pi.mSpacesToOccupy.Length == 0)
                {
                    GameObject newObj = (GameObject)GameObject.Instantiate(pi.Prefab, Vector3.zero, pi.Prefab.transform.rotation);

                    // do bounds calc
                    Bounds bounds = newObj.collider.bounds;

                    // Rows use half the x extent, since each occupancy row spans two cells.
                    // Example: bounds 40 × 25 with 10-wide cells give 2 rows and 3 columns, at
                    // rows −1..0 and columns −1..1 around the root.
                    int x = (int)Mathf.Ceil(0.5f * (bounds.max.x - bounds.min.x) / subGridWidth);
                    int z = (int)Mathf.Ceil((bounds.max.z - bounds.min.z) / subGridWidth);
                    Debug.Log("grid size for building: " + pi.Prefab + "X: " + z + " Y: " + x);
                    // destroy clone
                    GameObject.Destroy(newObj);

                    int totalSpace = x * z;
                    pi.mSpacesToOccupy = new GridPoint[totalSpace];
                    // point builder
                    int col = 0 - z / 2;
                    int row = 0 - x / 2;

                    int ind = 0;
                    for (int outerI = 0; outerI < x; ++outerI)
                    {
                        col = 0 - z / 2;
                        for (int innerI = 0; innerI < z; ++innerI)
                        {
                            pi.mSpacesToOccupy[ind] = new GridPoint(row, col);
                            col++;
                            ind++;
                        }
                        row++;
                    }

                }
            }
        }
    }

    void PickBuildingClasses()
    {
        numBuildingStyles = 0;
        for (int i = 0; i < BuildingClasses.Length; ++i)
        {
            // The largest style count across classes becomes the stride in the class × stride +
            // style codes stored in prefab tables.
            numBuildingStyles = Mathf.Max(numBuildingStyles, BuildingClasses[i].BuildingStyles.Length);
        }

        ArrayList styleChoices = new ArrayList(numBuildingStyles);
        for (int i = 0; i < numBuildingStyles; ++i)
        {
            styleChoices.Add(i);
        }

        // Draws three different style indices without replacement, so at least three style indices
        // must exist.
        int numChosenStyles = 3;
        chosenBuildingStyles = new int[numChosenStyles];

        for (int i = 0; i < numChosenStyles; ++i)
        {
            int rand = UnityEngine.Random.Range(0, styleChoices.Count);
            chosenBuildingStyles[i] = (int)styleChoices[rand];
            styleChoices.RemoveAt(rand);
        }
    }

    void FixedUpdate()
    {
        // Inactive until ResetGame has advanced to stage 0.
        if (currentStage > -1)
        {
            PostPlayerUpdate();
        }
    }

    public void PostPlayerUpdate()
    {
        // The shadow plane handed to PlaneShadow components tracks the player on the ground.
        mShadowPlaneObj.transform.position = new Vector3(mPlayer.transform.position.x, 0, mPlayer.transform.position.z);
        // Chunk checks wait while a SpawnChunks sequence is still running, so PostPlayerUpdate
        // does not start another over it.
        if (mPlayer && !spawningChunks)
        {
            UpdatePlayerSquare();
        }
        Vector3 currentPos = mPlayer.transform.position;
        Vector3 projectedPos = currentPos + mPlayer.mDesiredVelocity * 0.1f;
        // The rect spans the current and 0.1 s-ahead positions plus MAX_BUILDING_SIZE per side.
        // Example: player at x 1000, z 0 with velocity (500, 0, 0) gives x 900..1150 and z
        // −100..100.
        float projectedLength = (projectedPos.x - currentPos.x) + 2.0f * MAX_BUILDING_SIZE;
        // create collision rect for objects
        mPotentialCollisionRect = new Rect(Mathf.Min(currentPos.z, projectedPos.z) - MAX_BUILDING_SIZE,
            currentPos.x - MAX_BUILDING_SIZE, Mathf.Abs(projectedPos.z - currentPos.z) + 2.0f * MAX_BUILDING_SIZE, projectedLength);// projected. 

        // Travel since the last spawn attempts; UpdateClouds and UpdatePowerupSpawn reset these
        // when they fire.
        DistanceSinceCloudSpawn += mPlayer.LastFrameDist();
        DistanceSincePowerupSpawn += mPlayer.LastFrameDist();

        UpdateClouds();
        UpdatePowerupSpawn();
    }

	public void ResetGame()
	{
        // Destroys placed and pooled buildings and ground before rebuilding.
        CleanupAllStages();
        currentStage = -1;
        // Reseeding makes stage 0's classes, style and building mix repeat for the same seed.
        UnityEngine.Random.seed = GameState.GetDateSeed();
		{
			// Stage 0's table and pool are built at once; without delay the coroutine never
			// yields, so the pool is full on return. AdvanceStage, moving from −1 to 0, then skips
			// cleanup and rebuilding.
			var stage = stageCaches[stageCacheIndex];
			SetupBuildingPrefabList(stage, 0);
			PreSpawnBuildingsForStage(0, false);
		}
        AdvanceStage();
        
        // Replaces AdvanceStage's count so stage 0 skips the lead-in: progress starts at −1, and
        // the chunk one column ahead already gets buildings. Example: 5 blocks give 6 remaining.
        currentStageGridRemaining = currentStageNumBlocks + 1;
        // An x of −30 never matches the clamped camera column, so the call below always rebuilds
        // the chunks.
        mPlayerGridPos = new Vector2(-30, 0);
        UpdatePlayerSquare();

        DistanceSinceCloudSpawn = 0;
        DistanceSincePowerupSpawn = 0;
        while (mClouds.Count > 0)
        {
            GameObject.Destroy((GameObject)mClouds.Dequeue());
        }

        while (mSpawnedPowerups.Count > 0)
        {
            GameObject.Destroy((GameObject)mSpawnedPowerups.Dequeue());
        }
        
    }

    int CalcBlocksForMinTime(float minTime)
    {
        // Chunks per second = Speed (units per second) * GridSquaresPerUnit
        // Total chunks = Chunks per second * MinTime
        float playerSpeed = mPlayer.CurrentStageSpeed();
        // Example: speed 300, mGridSize 600 and 10 seconds give ceil(0.5 × 10) = 5 chunk columns.
        float unitsPerGrid = 1.0f / mGridSize;
        float chunksPerSecond = playerSpeed * unitsPerGrid;
        int totalChunks = (int)Mathf.Ceil(chunksPerSecond * minTime);
        return totalChunks;
    }

    public bool GetPositionGridPointAndChunk(Vector3 pos, out Vector2 outGridPos, out int outChunkIdx)
    {
        // Floors world x and z to chunk indices, with y holding the z index, and returns the first
        // slot whose gridPos matches, or −1 and false.
        outGridPos.x = (int)Mathf.Floor(pos.x / mGridSize);
        outGridPos.y = (int)Mathf.Floor(pos.z / mGridSize);
        for (int i = 0; i < mChunks.Length; ++i)
        {
            if (mChunks[i].gridPos == outGridPos)
            {
                outChunkIdx = i;
                return true;
            }
        }
        outChunkIdx = -1;
        return false;
    }

    public bool GetNearestSubgridIndexWithinChunk(int chunkIndex, Vector3 position, out GridPoint outPoint)
    {
        Vector2 chunkPos2D = new Vector2(mChunks[chunkIndex].gridPos.x * mGridSize, mChunks[chunkIndex].gridPos.y * mGridSize);
        // Offsets from the chunk origin in whole subgrid cells: row along x, not halved, and col
        // along z. Example: chunk (2, 0), size 600, cells 10 and position x 1234, z 55 give row 3,
        // col 5. Always returns true.
        outPoint = new GridPoint((int)((position.x - chunkPos2D.x) / subGridWidth), (int)((position.z - chunkPos2D.y) / subGridWidth));
        return true;
    }

    void UpdatePlayerSquare()
    {
        Vector3 cameraPos = Camera.main.transform.position;

        // cameraPos translated to world-space coords and grid-subdiv'd
        Vector2 currentPlayerGrid = mPlayerGridPos;
        // The camera, not the player, decides the current chunk.
        int newX = (int)Mathf.Floor(cameraPos.x / mGridSize);
        int newY = (int)Mathf.Floor(cameraPos.z / mGridSize);
        // Negative x columns count as column 0.
        newX = Mathf.Max(newX, 0);
        mPlayerGridPos.x = newX;
        mPlayerGridPos.y = newY;
        if (mPlayerGridPos != currentPlayerGrid)
        {
            // Freeing slots behind first lets SpawnChunks reuse them.
            CleanupChunks();

			// Only column changes along x count toward the stage, and only in the playing state.
			if( mPlayerGridPos.x != currentPlayerGrid.x && GameState.Instance().mCurrentState == CurrentGameState.GS_Playing )
			{
				currentStageGridRemaining--;
				// Example: 15 remaining and mPostStageBuffer 2 advance the stage on the 17th
				// column crossed.
				if (currentStageGridRemaining == (-mPostStageBuffer))
				{
                    AdvanceStage();
				}
			}

            SpawnChunks();
        }
    }

    void SetupBuildingPrefabList(WorldStage stage, int stageIdx)
    {
		int buildingClassMask = 0;
		// Classes whose MinStage is above stageIdx are excluded, and at most three of the rest are
		// used.
		int numEnabledBuildingClasses = BuildingClasses.Length;
		for (int i = 0; i < BuildingClasses.Length; ++i)
		{
			if (stageIdx < BuildingClasses[i].MinStage)
			{
				numEnabledBuildingClasses--;
			}
		}
		int numBuildingClassesToSetup = Mathf.Min(3, numEnabledBuildingClasses);
		int[] classStyleCombos = new int[numBuildingClassesToSetup];

		int totalFrequency = 0;
		
        // One style index, drawn from the three chosen in Init, is used for every class this
        // stage.
        int mainBuildingStyle = chosenBuildingStyles[UnityEngine.Random.Range(0, chosenBuildingStyles.Length)];

        for (int i = 0; i < numBuildingClassesToSetup; ++i)
        {
            // From a random start, probes linearly past classes already taken (one bit per index
            // in buildingClassMask) or still locked. It ends because no more classes are requested
            // than are enabled, and the int mask covers indices 0..31.
            int classIdx = UnityEngine.Random.Range(0, BuildingClasses.Length);
		
			while (( buildingClassMask & (1 << classIdx) ) != 0 ||
					stageIdx < BuildingClasses[classIdx].MinStage )
			{
				classIdx = ( classIdx + 1 ) % BuildingClasses.Length;
			}
			
			buildingClassMask |= ( 1 << classIdx );

            int styleIdx = mainBuildingStyle;
            // Classes with fewer styles fall back to their last one. Example: style 4 in a class
            // with 3 styles becomes 2.
            if (styleIdx >= BuildingClasses[classIdx].BuildingStyles.Length)
            {
                styleIdx = Mathf.Min(styleIdx, BuildingClasses[classIdx].BuildingStyles.Length - 1);
            }
            totalFrequency += BuildingClasses[classIdx].BuildingStyles[styleIdx].Frequency;
            // Packs class and style into one int. Example: stride 5, class 2 and style 3 give 13,
            // which the loop below reads back as 13 / 5 = 2 and 13 % 5 = 3.
            classStyleCombos[i] = classIdx * numBuildingStyles + styleIdx;
		}
        // Each combo appears Frequency times, so uniform picks in PreSpawnForStageOverTime follow
        // the frequencies; zero-frequency styles never appear.
        stage.mBuildingPrefabIndices = new int[totalFrequency];
        int cursor = 0;
        for (int i = 0; i < numBuildingClassesToSetup; ++i)
        {
            int classStyleCombo = classStyleCombos[i];

            int classIdx = classStyleCombo / numBuildingStyles;
            int styleIdx = classStyleCombo % numBuildingStyles;

            int frequency = BuildingClasses[classIdx].BuildingStyles[styleIdx].Frequency;
            for (int j = 0; j < frequency; ++j)
            {
                stage.mBuildingPrefabIndices[cursor++] = classStyleCombo;
            }
        }
    }

    void AdvanceStage()
    {
        mSunPivot.FinishedStage(currentStage);
        int oldStage = currentStage;
        currentStage++;

        if (oldStage >= 0)
        {
            // Destroys the previous stage's pooled and placed buildings; the move from −1 in
            // ResetGame has nothing to clean.
            CleanupStage(stageCaches[stageCacheIndex]);
        }
       
        // Per-stage reseeding makes each stage's choices repeat for the same date seed, however
        // many random calls came before.
        UnityEngine.Random.seed = GameState.GetDateSeed() + currentStage;
        if (currentStage > 1)
        {
            // Clouds start no earlier than stage 2, with a 50% chance per stage.
            mSpawnCloudsThisRound = UnityEngine.Random.Range(0.0f, 1.0f) > 0.5;
        }
        else
        {
            mSpawnCloudsThisRound = false;
        }

        // Swap out Building classes (change SpawnChunk, SpawnRow logic)
        WorldStage stage = stageCaches[stageCacheIndex];
        // The table is null after CleanupStage, so each new stage rebuilds it; stage 0 arrives
        // from ResetGame already built.
        if (stage.mBuildingPrefabIndices == null)
        {
            SetupBuildingPrefabList(stage, currentStage);
        }
        // PreSpawn all buildings in stage up to cache size
        if (!stage.IsPreSpawned())
        {
            // Delayed prespawn adds up to three buildings per frame while play continues.
            PreSpawnBuildingsForStage(currentStage, true);
        }

        // Update player speed and world spawn manager
        if (mPlayer)
        {
            // Must precede the block counts below, which read the player's speed for the new
            // stage.
            mPlayer.AdvanceToStage(currentStage);
        }

        currentStageNumBlocks = CalcBlocksForMinTime(mDefaultStageTime);
        // Covers the lead-in gap plus the stage blocks. Example: 5 stage blocks and 10 gap blocks
        // give 15 remaining and progress −10.
        currentStageGridRemaining = currentStageNumBlocks + CalcBlocksForMinTime(mDefaultTimeBetweenStages);
    }

    void CleanupChunks()
    {
        if (mChunks == null)
        {
            Debug.LogError("Chunks was NULL in cleanupChunks");
            return;
        }
        
            for (int i = 0; i < NUM_CHUNKS; ++i)
            {
                Vector2 diff = (mPlayerGridPos - mChunks[i].gridPos);
                GameObject chunk = mChunks[i].obj;
                SpawnedChunk chunkInfo = mChunks[i];
                if (chunk != null)
                {
                    // A chunk is freed when its column is behind the player's or it lies more than
                    // one row to either side. Example: a player at (5, 0) frees (4, 0) and (6, 2)
                    // but keeps (6, 1).
                    if (diff.x > 0 || diff.x > 2 || Mathf.Abs(diff.y) > 1)
                    {
                        // Buildings return to the current stage pool with colliders off instead of
                        // being destroyed.
                        while (chunkInfo.mBuildings.Count > 0)
                        {
                            SpawnedBuildingPrefab recycledBuilding = (SpawnedBuildingPrefab)chunkInfo.mBuildings.Pop();
                            RecycleBuildingIntoPool(stageCaches[stageCacheIndex].BuildingPool(), ref recycledBuilding);
                        }
                        GameObject.Destroy(chunk);
                        mChunks[i].obj = null;
                    }
                }
            }
        
    }

	void CleanupAllStages()
	{
		// Empties every slot and moves it to (−1000, −1000) so no later lookup matches it, then
		// clears the stage pool.
		foreach (var chunk in mChunks)
		{
			foreach (SpawnedBuildingPrefab building in chunk.mBuildings)
			{
				GameObject.Destroy(building.mBuildingInstance);
			}
			chunk.mBuildings.Clear();
			chunk.mSourceStage = -1;
			chunk.gridPos.Set(-1000, -1000);
			if (chunk.obj)
            {
				GameObject.Destroy(chunk.obj);
			}
		}
		CleanupStage(stageCaches[stageCacheIndex]);
	}

	/// <summary>
	/// Destroys pooled buildings, zeroes the spawn count and drops the prefab table so the next
	/// AdvanceStage rebuilds both. Buildings still placed in chunks are destroyed too, while ground
	/// objects stay.
	/// </summary>
	void CleanupStage(WorldStage stage)
	{
		var stagePool = stage.BuildingPool();
		while (stagePool.Count > 0)
		{
			var building = (SpawnedBuildingPrefab)stagePool.Pop();
			GameObject.Destroy(building.mBuildingInstance);
		}
		stage.mNumSpawnedBuildings = 0;
        stage.mBuildingPrefabIndices = null;
		
		foreach (var chunk in mChunks)
		{
			foreach (SpawnedBuildingPrefab building in chunk.mBuildings)
			{
				GameObject.Destroy(building.mBuildingInstance);
			}
			chunk.mBuildings.Clear();
			chunk.mSourceStage = -1;
		}
	}

	void SpawnChunks()
	{
		if (mChunks == null)
		{
			Debug.LogError("SpawnChunks encounter null mChunks");
			return;
		}

		// Cleared by whichever SpawnChunkDelayed runs with lastChunk set.
		spawningChunks = true;

        int progress = GetStageGridProgress();
        bool spawnStageChunks = progress > -1; // Stage specific chunks will pop right away once progress over -1
        // The chunk straight ahead spawns now, and the other five follow after 2 to 14 frames,
        // spreading the cost across the next two columns and three rows.
        SpawnChunk(mPlayerGridPos.x + 1f, mPlayerGridPos.y, currentStage);
        StartCoroutine(SpawnChunkDelayed(2, mPlayerGridPos.x + 1f, mPlayerGridPos.y - 1f, currentStage));
        // When progress is −1 or below, this chunk ends the sequence, so chunk checks resume after
        // 4 frames instead of 14.
        StartCoroutine(SpawnChunkDelayed(4, mPlayerGridPos.x + 1f, mPlayerGridPos.y + 1f, currentStage, !spawnStageChunks));
        StartCoroutine(SpawnChunkDelayed(10, mPlayerGridPos.x + 2f, mPlayerGridPos.y, currentStage));
        StartCoroutine(SpawnChunkDelayed(12, mPlayerGridPos.x + 2f, mPlayerGridPos.y - 1f, currentStage));
        StartCoroutine(SpawnChunkDelayed(14, mPlayerGridPos.x + 2f, mPlayerGridPos.y + 1f, currentStage, true));
	}

    IEnumerator SpawnChunkDelayed(int nFrameDelay, float nGridPosX, float nGridPosY, int stage, bool lastChunk = false)
    {
        int framesWaited = 0;
        while (framesWaited < nFrameDelay)
        {
            yield return new WaitForEndOfFrame();
            framesWaited++;
        }
        SpawnChunk(nGridPosX, nGridPosY, stage);
        if (lastChunk)
        {
            spawningChunks = false;
        }
    }

    void PreSpawnBuildingsForStage(int stageIdx, bool delayed)
    {
        WorldStage stage = stageCaches[stageCacheIndex];
		// Buildings per chunk grow linearly with stage, capped at mMaxBuildingsPerChunk. Example:
		// a start of 20, an increase of 0.1 and stage 5 give 30.
		int staticSpawnAmt = Mathf.Min(mMaxBuildingsPerChunk, (int)(mStartBuildingsPerChunk * (1.0f + stageIdx * mDifficultyIncreasePerStage)));
        if (mSpawnCloudsThisRound)
        {
            // Cloud stages use three quarters, so 30 becomes 22.
            staticSpawnAmt = (int)(staticSpawnAmt * 0.75f);
        }
        stage.mBuildingsPerChunk = staticSpawnAmt;
        if (!stage.IsPreSpawned())
        {
            // With delayed false the coroutine never yields and fills the pool before
            // StartCoroutine returns.
            StartCoroutine(PreSpawnForStageOverTime(stageIdx, delayed));
        }
    }

    private IEnumerator PreSpawnForStageOverTime(int stageIdx, bool delayed)
    {
        WorldStage stage = stageCaches[stageCacheIndex];
        // The target is the per-chunk count for every slot, matching TotalNeededBuildingCount.
        int numBuildings = stage.mBuildingsPerChunk * NUM_CHUNKS;
        // Pooled buildings wait at this fixed position until SpawnRow moves them.
        Vector3 recycledSpot = new Vector3(-5000f, -1000f, 0f);

        Stack buildingPool = stage.BuildingPool();
        int numPrefabs = stage.mBuildingPrefabIndices.Length;
        while (stage.mNumSpawnedBuildings < numBuildings)
        {
            int numSpawnedThisFrame = 0;
            // At most three attempts per pass; only delayed mode yields between passes.
            while (numSpawnedThisFrame < 3 && buildingPool.Count < numBuildings)
            {
                int buildingIndex = stage.mBuildingPrefabIndices[UnityEngine.Random.Range(0, numPrefabs)];
                int classIdx = buildingIndex / numBuildingStyles;
                int styleIdx = buildingIndex % numBuildingStyles;
                GameObject prefab = BuildingClasses[classIdx].BuildingStyles[styleIdx].Prefab;
                if (prefab == null)
                {
                    Debug.LogError("Error: Building prefab is null at class index : " + classIdx + " style index: " + styleIdx);
                }
                else
                {
                    // An empty rotation list allows any whole degree 0..359; the rotation applies
                    // about local z after the prefab's own rotation.
                    int numRots = BuildingClasses[classIdx].BuildingStyles[styleIdx].mAllowedRotations.Length;
                    float rotation;
                    if (numRots > 0)
                    {
                        rotation = BuildingClasses[classIdx].BuildingStyles[styleIdx].mAllowedRotations[UnityEngine.Random.Range(0, numRots)];
                    }
                    else
                    {
                        rotation = UnityEngine.Random.Range(0, 360);
                    }
                    GameObject building = (GameObject)GameObject.Instantiate(prefab, recycledSpot, prefab.transform.rotation * Quaternion.Euler(0f, 0f, rotation));
                    SpawnedBuildingPrefab recycledBuilding = new SpawnedBuildingPrefab();
                    recycledBuilding.sourceClassIdx = classIdx;
                    recycledBuilding.sourceStyleIdx = styleIdx;
                    recycledBuilding.mBuildingInstance = building;
                    stage.mNumSpawnedBuildings++;
                    RecycleBuildingIntoPool(buildingPool, ref recycledBuilding);
                }
              // Counts an attempt even when the prefab was missing and nothing spawned.
              ++numSpawnedThisFrame;
            }
            if (delayed)
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    void RecycleBuildingIntoPool(Stack pool, ref SpawnedBuildingPrefab spawnedBuilding)
    {
        pool.Push(spawnedBuilding);
        // Pooled buildings keep colliders off; ManageObjectCollision turns them on near the
        // player.
        spawnedBuilding.mBuildingInstance.collider.enabled = false;
    }

    bool GetBuildingFromPool(Stack pool, out SpawnedBuildingPrefab outPrefab)
    {
        // SpawnRow never draws more than the pool holds, since its count is capped at the pool
        // size.
        if (pool.Count == 0)
        {
            Debug.LogError("Tried to get a building from an empty pool!");
			outPrefab.mBuildingInstance = null;
			outPrefab.sourceClassIdx = 0;
			outPrefab.sourceStyleIdx = 0;
            return false;
        }

        outPrefab = (SpawnedBuildingPrefab)pool.Pop();
        return true;
    }

    bool ValidatePrefabSpawnChoice(PowerupPrefabInfo info, int stageNum)
    {
        if (info.Prefab == null)
        {
            Debug.LogError("Prefab info for powerup is null");
            return false;
        }
        float distanceFromSpawn = 0;
        if (mPerPowerupTypeDistanceSpawned.ContainsKey(info.Prefab))
        {
            // Spacing uses player travel since this prefab last spawned; an unrecorded prefab has
            // no limit. Example: last at 1000, now 1150 and a minimum of 300 give 150 and a
            // rejection.
            distanceFromSpawn = mPlayer.Distance() - mPerPowerupTypeDistanceSpawned[info.Prefab];
        }
        if (distanceFromSpawn > 0 && distanceFromSpawn < info.mMinDistanceBetween)
        {
            return false;
        }

        Powerup pup = info.Prefab.GetComponent<Powerup>();
        if (pup != null && pup.mType == Powerup.PowerupType.PT_Boost)
        {
            // Boost powerups stay out of the first 15% of the round.
            if (GameState.Instance().GetRotationPct() < 0.15f)
            {
                return false;
            }
        }

        if (info.mRequiredItemUnlock != ItemID.Invalid &&
            !mPlayer.mStatsTemplate.IsItemUnlocked(mPlayer.Stats(), info.mRequiredItemUnlock))
        {
            return false;
        }
        // The last gate is the powerup's minimum stage.
        return (info.mMinStage <= stageNum);
    }

    GameObject GetRandomPowerup(int stageNum, out int prefabIndex)
    {
        int index = UnityEngine.Random.Range(0, PowerupPrefabIndices.Length);
        // Probes linearly through the weighted table from a random start until an entry passes
        // validation; the loop ends only once one does.
        while (!ValidatePrefabSpawnChoice(mPowerupPrefabs[PowerupPrefabIndices[index]], stageNum))
        {
            index = (index + 1) % PowerupPrefabIndices.Length;
        }
        // prefabIndex indexes PowerupPrefabIndices, not mPowerupPrefabs, so callers map it through
        // the table.
        prefabIndex = index;

        GameObject newPowerup = (GameObject)GameObject.Instantiate(mPowerupPrefabs[PowerupPrefabIndices[index]].Prefab);
        // With the magnet ability, every capsule collider in the new powerup gets double radius.
        if (mPlayer.mStatsTemplate.IsAbilityActive(mPlayer.Stats(), ItemID.Ability_Magnet))
        {
            CapsuleCollider[] cols = newPowerup.GetComponentsInChildren<CapsuleCollider>();
            foreach (CapsuleCollider collider in cols)
            {
                collider.radius *= 2f;
            }
        }
        return newPowerup;
    }

    void PlacePowerupInChunk(GameObject powerup, 
                                int chunkIndex, 
                                GridPoint point)
    {
        // point.row is in subgrid cells, so it is halved to an occupancy row, and world x snaps to
        // the even cell. Example: row 7 becomes occupancy row 3 and world row 6.
        int rootRow = point.row / 2;
        int rootCol = point.col;

        // Marks cells without bounds checks; callers confirm space with
        // CheckBuildingFootprintForSpace first.
        PlaceBuildingFootprint(chunkIndex, rootRow, point.col, mPowerupSpawnFootprint);
        int row = 2 * rootRow;
        float chunkStartX = mChunks[chunkIndex].gridPos.x;
        float chunkStartY = mChunks[chunkIndex].gridPos.y;
        powerup.transform.position = new Vector3(chunkStartX * mGridSize + row * subGridWidth, 0, 
                                                    chunkStartY * mGridSize + rootCol * subGridWidth);
    }

    bool CheckBuildingFootprintForSpace(int chunkIndex, int rootRow, int rootCol, GridPoint[] spacesToCheck)
    {
        int n_spaces = spacesToCheck.Length;
        for (int i = 0; i < n_spaces; ++i)
        {
            int checkRow = spacesToCheck[i].row + rootRow;
            int checkCol = spacesToCheck[i].col + rootCol;
            // Footprints must fit wholly inside the chunk; cells are stored row-major as row ×
            // mChunkCols + col.
            if (checkRow < 0 || checkRow >= mChunkRows || checkCol < 0 || checkCol >= mChunkCols)
            {
                return false;
            }
            int checkIndex = checkRow * mChunkCols + checkCol;
            if (mChunks[chunkIndex].chunkSpawnedBits[checkIndex] > 0)
            {
                return false;
            }
        }
        return true;
    }

    void PlaceBuildingFootprint(int chunkIndex, int rootRow, int rootCol, GridPoint[] spacesToPlace)
    {
        int n_spaces = spacesToPlace.Length;
        for (int i = 0; i < n_spaces; ++i)
        {
            int setRow = spacesToPlace[i].row + rootRow;
            int setCol = spacesToPlace[i].col + rootCol;
            int setIndex = setRow * mChunkCols + setCol;
            mChunks[chunkIndex].chunkSpawnedBits[setIndex] = 1;
        }
    }

    public void SpawnRow(float gridX, float gridY, int row, WorldStage stage, int chunkIndex)
    { 
        int staticSpawnAmt = stage.mBuildingsPerChunk;
        int subGridWidthAmt = mChunkSubgridSubdivisions;

        // fill percent should be modified based on where we are in the row, density wise.
        // i.e. use some heuristic involving chunkCornerProximity
        int subGridDepthAmt = mChunkSubgridSubdivisions;
        Stack rowPool = stage.BuildingPool();
        // Expected buildings per row pair spread the per-chunk count over subdivisions / 2 rows,
        // capped by the pool size. Example: 30 per chunk and 60 subdivisions give 1 per row; 22
        // gives 0.733, so none for sure and a 73% chance of one.
        float fillPercent = Mathf.Min(rowPool.Count, staticSpawnAmt * 2.0f / subGridDepthAmt);

        int numToSpawn = (int)fillPercent;
        float randChance = fillPercent - numToSpawn;
        SpawnedBuildingPrefab recycledBuilding;
        // The fractional part becomes one extra building, taken with that probability.
        for (int i = 0; i < numToSpawn || (i == numToSpawn && UnityEngine.Random.Range(0.0f, 1.0f) < randChance); ++i)
        {
            GetBuildingFromPool(rowPool, out recycledBuilding);
            int rootCol = UnityEngine.Random.Range(0, subGridWidthAmt);

            GridPoint[] spacesToOccupy = BuildingClasses[recycledBuilding.sourceClassIdx].BuildingStyles[recycledBuilding.sourceStyleIdx].mSpacesToOccupy;

            int numSearches = 0, numChunkCols = 0;
            bool placementPossible = true;
            int numCells = mChunkRows * mChunkCols;
            // Moves one column at a time with wrap, and after a full sweep advances two cells
            // along x, wrapping inside the chunk. It gives up after as many tries as the grid has
            // cells, and the moved row carries over to later buildings in this call.
            while (!CheckBuildingFootprintForSpace(chunkIndex, row / 2, rootCol, spacesToOccupy))
            {
                rootCol = (rootCol + 1) % mChunkCols;
                numSearches++;
                numChunkCols++;
                if (numChunkCols == mChunkCols)
                {
                    row = (row + 2) % (mChunkRows * 2);
                    numChunkCols = 0;
                }
                if (numSearches == numCells)
                {
                    Debug.LogError("Building placement failed for lack of space!");
                    placementPossible = false;
                    break;
                }
            }

            if (placementPossible)
            {
                PlaceBuildingFootprint(chunkIndex, row / 2, rootCol, spacesToOccupy);
                // The building root lands on its footprint origin cell, with x from the row and z
                // from the column.
                float rowStartX = gridX * mGridSize + row * subGridWidth;
                float rowStartY = gridY * mGridSize + rootCol * subGridWidth;
                recycledBuilding.mBuildingInstance.transform.position = new Vector3(rowStartX, 0f, rowStartY);
                StartCoroutine(ManageObjectCollision(recycledBuilding.mBuildingInstance));

                mChunks[chunkIndex].mBuildings.Push(recycledBuilding);
            }
            else
            {
                // Failed placements return to the pool.
                RecycleBuildingIntoPool(rowPool, ref recycledBuilding);
            }
        }
    }

    private IEnumerator ManageObjectCollision(GameObject building)
    {
        float maxPlayerSpeed = mPlayer.AbsoluteMaxSpeed();
        Vector3 buildingPos = building.transform.position;
        // Swapped to (z, x) to match the collision rect's axes.
        Vector2 buildingPos2D = new Vector2(buildingPos.z, buildingPos.x);

        while (building)
        {
            float playerX = mPlayer.transform.position.x;
            // Sleeps until a player at maximum speed could come within MAX_BUILDING_SIZE, less 0.1
            // s, and polls each fixed step once that close. Example: 1300 ahead at 400 sleeps
            // (1300 − 100) / 400 − 0.1 = 2.9 s.
            float timeToPlayer = Mathf.Max(0f, (buildingPos.x - playerX - MAX_BUILDING_SIZE) / maxPlayerSpeed - 0.1f);
            if (timeToPlayer > 0.0f)
            {
                yield return new WaitForSeconds(timeToPlayer);
            }
            else
            {
                yield return new WaitForFixedUpdate();
            }
            if (!building)
            {
                break;
            }

            // Once the player is more than the margin past, the collider goes off and the watch
            // ends.
            if (mPlayer.transform.position.x - buildingPos.x > MAX_BUILDING_SIZE)
            {
                building.collider.enabled = false;
                break; // Don't bother, since it's out of range forever
            }
            // Inside the rect the collider turns on and stays on until the player passes, and a
            // whoosh is scheduled when moving forward faster than 1 unit per second.
            if (!building.collider.enabled && mPotentialCollisionRect.Contains(buildingPos2D))
            {
                building.collider.enabled = true;
                // play whizby if we didn't already
                if (mWhooshSoundPrefabObj && mPlayer.mDesiredVelocity.x > 1f)
                {
                    timeToPlayer = Mathf.Max(0f, (buildingPos.x - mPlayer.transform.position.x) / mPlayer.mDesiredVelocity.x);
                    GameObject whizby = (GameObject)GameObject.Instantiate(mWhooshSoundPrefabObj, building.transform.position, Quaternion.identity);
                    StartCoroutine(DoWhizby(whizby, timeToPlayer));
                }
                yield return new WaitForSeconds(0.5f);
            }
        }
    }

    private IEnumerator DoWhizby(GameObject whizbyObj, float timeToPass)
    {
        float whizByLeadIn = 0.1f;
        // Plays 0.1 s before the estimated pass, then destroys the sound object 0.75 s later.
        yield return new WaitForSeconds(Mathf.Max(0f, timeToPass - whizByLeadIn));
        whizbyObj.audio.Play();
        yield return new WaitForSeconds(0.75f);
        GameObject.Destroy(whizbyObj);
    }

    private IEnumerator DeleteWhenPlayerPasses(GameObject obj, float passDistance)
    {
        // Polls every 0.1 s until the player is passDistance ahead of the object along x.
        while (mPlayer.transform.position.x - obj.transform.position.x < passDistance)
        {
            yield return new WaitForSeconds(0.1f);
        }

        GameObject.Destroy(obj);
    }

    private IEnumerator SpawnChunkRowsOverTime(float gridX, float gridY, WorldStage stage, int chunkIndex)
    {
        int numRows = mChunkSubgridSubdivisions;
        // Steps two cells at a time, one occupancy row per step, holding each row until its start
        // is within mBuildingSpawnDistance ahead of the camera.
        for (int i = 0; i < numRows; i += 2)
        {
            float rowStartX = gridX * mGridSize + i * subGridWidth;
            while (rowStartX - Camera.main.transform.position.x > mBuildingSpawnDistance)
            {
                yield return new WaitForEndOfFrame();
            }
            SpawnRow(gridX, gridY, i, stage, chunkIndex);
        }
    }

    public GameObject SpawnChunk(float gridX, float gridY, int stageNum)
	{
        int lastPlayerGridX = (int)mPlayerGridPos.x;

        // findEmpty ends on the last free slot, and a live chunk already at this position aborts
        // with null.
        int findEmpty = -1;
        // check if chunk already exists in pool
        for (int i = 0; i < NUM_CHUNKS; ++i)
        {            
            if (mChunks[i].obj == null)
            {
                findEmpty = i;
            }
            if (mChunks[i].obj && mChunks[i].gridPos.x == gridX && mChunks[i].gridPos.y == gridY)
            {
                return null;
            }
        }

		if (mGroundPrefab && findEmpty != -1)
        {
            // Clears the reused slot's occupancy.
            for (int outerLoop = 0, k = mChunks[findEmpty].chunkSpawnedBits.Length; outerLoop < k; outerLoop++)
            {
                mChunks[findEmpty].chunkSpawnedBits[outerLoop] = 0;
            }

			GameObject chunk = (GameObject)GameObject.Instantiate(mGroundPrefab, new Vector3(gridX * mGridSize, 0, gridY * mGridSize), Quaternion.identity);
			
            SpawnedChunk chunkInfo = mChunks[findEmpty];
			chunkInfo.obj = chunk;
            chunkInfo.gridPos.Set(gridX, gridY);

            chunkInfo.mSourceStage = stageNum;

            WorldStage stage = stageCaches[stageCacheIndex];

            int progress = GetStageGridProgress();
            int chunkDiff = (int)(gridX - lastPlayerGridX);
            bool spawnStageChunks = false;
            
            // Buildings go in only while more than two columns remain and the chunk's column has
            // reached the stage's own blocks. Example: progress −2 and a chunk 2 columns ahead
            // give 0, so it is built; progress −3 leaves bare ground.
            if (currentStageGridRemaining > 2 && progress + chunkDiff >= 0)
	        {
		        spawnStageChunks = true;
	        }

            if (spawnStageChunks)
            {
                stage = stageCaches[stageCacheIndex];
                // If the delayed prespawn has not finished, the rest spawns at once.
                if (!stage.IsPreSpawned())
                {
                    Debug.LogError("AdvanceStage called before spawning finished");
                    int needed = stage.TotalNeededBuildingCount();
                    Debug.Log("Building prespawn still needed " + (needed - stage.mNumSpawnedBuildings) + " Buildings out of " + needed);

                    PreSpawnBuildingsForStage(currentStage, false);
                }

                StartCoroutine(SpawnChunkRowsOverTime(gridX, gridY, stage, findEmpty));
            }
			
			// Returns the ground object; null when the chunk exists, no slot is free or there is
			// no ground prefab.
			return chunk;
		}

		return null;
	}

    public void SetupShadowComponent(PlaneShadow sh, Renderer mesh = null)
    {
        // Binds a PlaneShadow to the main camera, the sun light and the shadow plane that follows
        // the player.
        sh.cam = Camera.main;
        sh.theLight = mSunPivot.mSunLight;
        sh.plane = mShadowPlaneObj.transform;
        if (mesh)
        {
            sh.objToProjectRenderer = mesh;
        }
    }

    IEnumerator BlendInCloud(GameObject cloud)
    {
        cloud.renderer.material = mCloudBlendInMat;
       
        // Fades an instanced copy of the blend material from just under the fog colour to the
        // cloud colour over 2 seconds, then switches to the shared cloud material.
        float blendTime = 2f;
        float blendLeft = blendTime;
         Color startColor = RenderSettings.fogColor * 0.95f;
        cloud.renderer.material = (Material)UnityEngine.Object.Instantiate(cloud.renderer.material);
        Material mat = cloud.renderer.material;
        while (blendLeft > 0f)
        {
            blendLeft = Mathf.Max(0f, blendLeft - Time.deltaTime);
            mat.color = Color.Lerp(startColor, mCloudColor, (blendTime - blendLeft) / blendTime);
            yield return new WaitForEndOfFrame();
        }
        // The cloud may have been destroyed during the fade.
        if (cloud)
        {
            cloud.renderer.material = mCloudMaterial;
        }
    }

    private void UpdatePowerupSpawn()
    {
        if (mChunks == null)
        {
            return;
        }
        // Fires each mPowerupDistanceFrequency units of travel, and the counter resets even when
        // nothing is placed.
        if (DistanceSincePowerupSpawn > mPowerupDistanceFrequency)
        {
            DistanceSincePowerupSpawn = 0;
            int prefabIndex;
            GameObject powerup = GetRandomPowerup(mPlayer.Stage(), out prefabIndex);
            if (powerup)
            {
                Vector3 playerPos = mPlayer.transform.position;
                // The target is mPowerupSpawnDistance ahead with z jitter of a quarter of it to
                // either side. Example: 80 ahead gives z within ±20.
                Vector3 affectedPos = new Vector3(playerPos.x + mPowerupSpawnDistance, 0, playerPos.z + UnityEngine.Random.Range(-mPowerupSpawnDistance * 0.25f, mPowerupSpawnDistance * 0.25f));
                bool positionFound = false;

                Vector2 rootGridPoint;
                int chunkIndex;
                // Nothing is placed when the target lies outside every chunk slot.
                if (GetPositionGridPointAndChunk(affectedPos, out rootGridPoint, out chunkIndex))
                {
                    GridPoint gridPoint = new GridPoint(0, 0);
                    if (GetNearestSubgridIndexWithinChunk(chunkIndex, affectedPos, out gridPoint))
                    {
                        Vector3 powerupSpawnPosition = new Vector3(mChunks[chunkIndex].gridPos.x * mGridSize + gridPoint.row * subGridWidth,
                                                                    0, 
                                                                    mChunks[chunkIndex].gridPos.y * mGridSize + gridPoint.col * subGridWidth);
                        Powerup powerupComponent = powerup.GetComponent<Powerup>();
                        // A powerup that places itself is kept as is, with no occupancy marks or
                        // spacing record.
                        if (powerupComponent && powerupComponent.DoSpecialSpawn(powerupSpawnPosition))
                        {
                            positionFound = true;
                        }
                        else
                        {
                            int tries = 0;

                            // Tries up to mChunkSubgridSubdivisions columns, wrapping, then checks
                            // the final column once more.
                            while (tries < mChunkSubgridSubdivisions &&
                                        !CheckBuildingFootprintForSpace(chunkIndex, gridPoint.row / 2, gridPoint.col, mPowerupSpawnFootprint))
                            {
                                tries++;
                                gridPoint.col = (gridPoint.col + 1) % mChunkCols;
                            }
                            positionFound = CheckBuildingFootprintForSpace(chunkIndex, gridPoint.row / 2, gridPoint.col, mPowerupSpawnFootprint);

                            if (positionFound)
                            {
                                PlacePowerupInChunk(powerup, chunkIndex, gridPoint);
                                // Records travel distance for this prefab's spacing rule.
                                mPerPowerupTypeDistanceSpawned[mPowerupPrefabs[PowerupPrefabIndices[prefabIndex]].Prefab] = mPlayer.Distance();
                            }
                        }
                        
                    }
                }

                if (powerup && positionFound)
                {
                    mSpawnedPowerups.Enqueue(powerup);
                }
                else if (!positionFound)
                {
                    // Unplaced powerups are destroyed.
                    GameObject.Destroy(powerup);
                }
            }
                
            // At most one powerup is removed per tick, and only the oldest once it is 200 units
            // behind.
            if (mSpawnedPowerups.Count > 0)
            {
                GameObject removePowerup = (GameObject)mSpawnedPowerups.Peek();
                if (removePowerup != null)
                {
                    if (removePowerup.transform.position.x < mPlayer.transform.position.x - 200)
                    {
                        mSpawnedPowerups.Dequeue();
                        GameObject.Destroy(removePowerup);
                    }
                }
            }
            
        }
    }

    private void UpdateClouds()
    {
        float distFrequency = 400f;
        float roundProgress = GameState.Instance().GetRotationPct();
        // Clouds come every 400 units, only on cloud stages and before 60% of the round's
        // rotation.
        if (DistanceSinceCloudSpawn > distFrequency && mSpawnCloudsThisRound && roundProgress < 0.6)
        {
            DistanceSinceCloudSpawn = 0;
            
            // Spawn some cloud!
            float minCloudHeight = UnityEngine.Random.Range(250, 1000);
            // Height is 250..999 and uniform scale 3..5, placed 16000 ahead within about 16000
            // either side in z.
            float minCloudScale = UnityEngine.Random.Range(3f, 5f);
            GameObject prefab = mCloudPrefabs[UnityEngine.Random.Range(0, mCloudPrefabs.Length)];

            float posX = mPlayer.transform.position.x + 16000;
            float posZ = mPlayer.transform.position.z + UnityEngine.Random.Range(-16000, 16000);

            Vector3 cloudSpawnPos = new Vector3(posX, minCloudHeight, posZ);
            GameObject cloudGO = (GameObject)GameObject.Instantiate(prefab, cloudSpawnPos, prefab.transform.rotation);
            cloudGO.transform.localScale = new Vector3(minCloudScale, minCloudScale, minCloudScale);
            mClouds.Enqueue(cloudGO);

            // Setup shadow for the cloud. Potential issue: If calling Awake from the shadow, light not setup yet.
            PlaneShadow cloudShadow = cloudGO.GetComponent<PlaneShadow>();
            // Only an enabled PlaneShadow is wired to the camera, sun and plane.
            if (cloudShadow && cloudShadow.enabled)
            {
                SetupShadowComponent(cloudShadow);
            }

            StartCoroutine(this.BlendInCloud(cloudGO));

            // The oldest cloud is removed once the player has passed it, at most one per spawn.
            GameObject remClouds = (GameObject)mClouds.Peek();
            if (remClouds.transform.position.x < mPlayer.transform.position.x)
            { 
                mClouds.Dequeue();
                GameObject.Destroy(remClouds);
            }
        }
    }

}
