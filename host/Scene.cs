// The start program's scene: what the game's scene and prefabs hold, built in code with the values a
// playable round needs. All art is a blank placeholder: named textures, materials and clips.
using UnityEngine;

public static class Scene
{
	static AudioClip Clip(string name, float length) => new AudioClip(name, length);

	static Texture Tex(string name) => new Texture { name = name };

	static Material Mat(string name, Color color)
	{
		Material m = new Material { name = name };
		m.color = color;
		return m;
	}

	static GameObject Obj(string name, Vector3 position, GameObject parent = null)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent ? parent.transform : null;
		go.transform.position = position;
		return go;
	}

	static MeshRenderer Mesh(GameObject go, bool enabled = true)
	{
		MeshRenderer r = go.AddComponent<MeshRenderer>();
		r.sharedMaterial = Mat(go.name, Color.white);
		r.enabled = enabled;
		return r;
	}

	static T Collider<T>(GameObject go, Vector3 center, bool trigger = false) where T : Collider, new()
	{
		T c = go.AddComponent<T>();
		c.center = center;
		c.isTrigger = trigger;
		return c;
	}

	static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger = false)
	{
		BoxCollider b = Collider<BoxCollider>(go, center, trigger);
		b.size = size;
		return b;
	}

	static PlayerObjective Objective(PlayerStatType type, int value, bool lifetime) =>
		new PlayerObjective { mType = type, mValue = value, mIsLifetimeTotal = lifetime };

	static RandomObjectiveParms Daily(PlayerStatType type, int min, int max) =>
		new RandomObjectiveParms { type = type, minVal = min, maxVal = max };

	/// <summary>Builds the scene and returns its GameState; the first frame starts it.</summary>
	public static GameState Build()
	{
		Physics.gravity = new Vector3(0, -250f, 0);
		RenderSettings.fog = true;
		RenderSettings.fogColor = new Color(0.55f, 0.75f, 0.95f);
		RenderSettings.ambientLight = new Color(0.4f, 0.4f, 0.45f);
		RenderSettings.skybox = Mat("Skybox", Color.white);

		GameObject analytics = Obj("Analytics", Vector3.zero);
		analytics.AddComponent<Google>();
		analytics.AddComponent<Analytics>();

		Vector3 start = new Vector3(100, 2.5f, 1000);
		GameObject startPoint = Obj("PlayerStart", start);
		startPoint.transform.rotation = Quaternion.Euler(0, 90, 0);

		GameObject cameraObj = Obj("Main Camera", start + new Vector3(40, 8, 0));
		cameraObj.tag = "MainCamera";
		cameraObj.transform.rotation = Quaternion.Euler(10, -90, 0);
		cameraObj.AddComponent<Camera>();
		cameraObj.AddComponent<AudioSource>();

		GameObject sunlight = Obj("Sunlight", Vector3.zero);
		sunlight.tag = "sunlight";
		sunlight.transform.rotation = Quaternion.Euler(50, 60, 0);
		sunlight.AddComponent<Light>();

		GameObject horizonRoot = Obj("HorizonObjRoot", start + new Vector3(20000, 0, 0));
		Mesh(Obj("Horizon", horizonRoot.transform.position, horizonRoot));

		GameObject ground = Obj("Ground", new Vector3(500000, 0, 0));
		Box(ground, new Vector3(0, -5, 0), new Vector3(1000000, 10, 400000));

		GameObject[] buildings = Buildings(out BuildingStyleCollection[] classes);

		GameObject gameStateObj = Obj("GameState", Vector3.zero);
		GameState gameState = gameStateObj.AddComponent<GameState>();
		gameState.mPlayerStartPoint = startPoint.transform;
		gameState.mMinSunAngle = 60f;
		gameState.mMaxSunAngle = 170f;
		gameState.mAudio_Playing = Clip("Playing", 60f);
		gameState.mAudio_GameOver = Clip("GameOver", 20f);
		gameState.mSpawnManagerPrefab = SpawnManager(classes);

		Obj("FpsCounter", Vector3.zero).AddComponent<FpsCounter>();
		Obj("PerformanceTester", Vector3.zero).AddComponent<PerformanceTester>().buildingPrefabs = buildings;
		return gameState;
	}

	static GameObject[] Buildings(out BuildingStyleCollection[] classes)
	{
		// Width, depth, height of each style of the three classes.
		float[][][] sizes =
		{
			new[] { new[] { 40f, 40f, 160f }, new[] { 50f, 50f, 200f }, new[] { 36f, 36f, 120f } },
			new[] { new[] { 70f, 60f, 50f }, new[] { 80f, 80f, 35f }, new[] { 60f, 90f, 60f } },
			new[] { new[] { 24f, 24f, 220f }, new[] { 30f, 30f, 90f }, new[] { 20f, 20f, 30f } },
		};
		string[] names = { "Tower", "Block", "Spire" };
		var all = new System.Collections.Generic.List<GameObject>();
		classes = new BuildingStyleCollection[sizes.Length];
		for (int c = 0; c < sizes.Length; c++)
		{
			classes[c] = new BuildingStyleCollection { BuildingStyles = new BuildingPrefabInfo[3], MinStage = 0 };
			for (int s = 0; s < 3; s++)
			{
				float[] size = sizes[c][s];
				GameObject b = Obj("Building_" + names[c] + s, Vector3.zero);
				b.tag = "buildings";
				b.layer = 10;
				Mesh(b);
				// Modelled with z up, so the prefab is turned -90 about x and its allowed turns are about z.
				Box(b, new Vector3(0, 0, size[2] / 2), new Vector3(size[0], size[1], size[2]));
				b.transform.rotation = Quaternion.Euler(-90, 0, 0);
				classes[c].BuildingStyles[s] = new BuildingPrefabInfo
				{
					Prefab = Engine.MakePrefab(b), Frequency = 1,
					mAllowedRotations = new[] { 0, 90, 180, 270 }, mSpacesToOccupy = new GridPoint[0],
				};
				all.Add(b);
			}
		}
		return all.ToArray();
	}

	static PowerupPrefabInfo PowerupInfo(GameObject prefab, int frequency, int minStage, float minDistance) =>
		new PowerupPrefabInfo { Prefab = Engine.MakePrefab(prefab), mFrequency = frequency, mMinStage = minStage, mRequiredItemUnlock = ItemID.Invalid, mMinDistanceBetween = minDistance };

	static GameObject Pickup(string name, Powerup.PowerupType type, Vector3 position, GameObject parent = null)
	{
		GameObject go = Obj(name, position, parent);
		Powerup p = go.AddComponent<Powerup>();
		p.mType = type;
		p.mPickupSound = Clip(name + "Pickup", 0.5f);
		Mesh(go);
		if (type == Powerup.PowerupType.PT_Carrier_Horizontal)
		{
			Box(go, new Vector3(0, 15, 0), new Vector3(40, 30, 120), true);
		}
		else
		{
			CapsuleCollider capsule = Collider<CapsuleCollider>(go, new Vector3(0, 4, 0), true);
			capsule.radius = 10f;
			capsule.height = 8f;
		}
		return go;
	}

	static WorldSpawnManager SpawnManager(BuildingStyleCollection[] classes)
	{
		GameObject coins = Obj("CoinChain", Vector3.zero);
		for (int i = 0; i < 5; i++)
		{
			Pickup("Coin" + i, Powerup.PowerupType.PT_Coin, new Vector3(i * 60, 0, 0), coins);
		}

		GameObject clouds0 = Cloud("Cloud0"), clouds1 = Cloud("Cloud1");
		GameObject whoosh = Obj("Whoosh", Vector3.zero);
		whoosh.AddComponent<AudioSource>().clip = Clip("Whoosh", 0.75f);
		GameObject groundChunk = Obj("GroundChunk", Vector3.zero);
		Mesh(groundChunk);

		WorldSpawnManager wsm = Obj("WorldSpawnManager", Vector3.zero).AddComponent<WorldSpawnManager>();
		wsm.mGridSize = 2000f;
		wsm.mPostStageBuffer = 1;
		wsm.mBuildingSpawnDistance = 4000f;
		wsm.mStartBuildingsPerChunk = 14;
		wsm.mDifficultyIncreasePerStage = 0.25f;
		wsm.mPowerupSpawnDistance = 1000f;
		wsm.mPowerupPrefabs = new[]
		{
			PowerupInfo(coins, 4, 0, 0f),
			PowerupInfo(Pickup("Boost", Powerup.PowerupType.PT_Boost, Vector3.zero), 2, 0, 2000f),
			PowerupInfo(Pickup("Jump", Powerup.PowerupType.PT_Jump, Vector3.zero), 2, 0, 1500f),
			PowerupInfo(Pickup("Pain", Powerup.PowerupType.PT_Pain, Vector3.zero), 2, 0, 1000f),
			PowerupInfo(Pickup("Carrier", Powerup.PowerupType.PT_Carrier_Horizontal, Vector3.zero), 1, 1, 3000f),
		};
		wsm.mCloudPrefabs = new[] { Engine.MakePrefab(clouds0), Engine.MakePrefab(clouds1) };
		wsm.mCloudBlendInMat = Mat("CloudBlendIn", Color.white);
		wsm.mCloudMaterial = Mat("Cloud", Color.white);
		wsm.mWhooshSoundPrefabObj = Engine.MakePrefab(whoosh);
		wsm.BuildingClasses = classes;
		wsm.mGroundPrefab = Engine.MakePrefab(groundChunk);
		wsm.mDefaultStageTime = 10f;
		wsm.mDefaultTimeBetweenStages = 5f;
		wsm.mPlayerPrefab = Player();
		wsm.SunPivotPrefab = Sun();
		Engine.MakePrefab(wsm.gameObject);
		return wsm;
	}

	static GameObject Cloud(string name)
	{
		GameObject cloud = Obj(name, Vector3.zero);
		cloud.layer = 14;
		Mesh(cloud).sharedMaterial.color = new Color(0.9f, 0.9f, 0.95f);
		Box(cloud, Vector3.zero, new Vector3(1500, 40, 1500));
		cloud.AddComponent<PlaneShadow>();
		return cloud;
	}

	static SunPivot Sun()
	{
		SunPivot pivot = Obj("SunPivot", Vector3.zero).AddComponent<SunPivot>();
		pivot.rotRate = 0.8f;
		pivot.mBeginRotation = 60f;
		pivot.mSun = Obj("Sun", new Vector3(30000, 0, 0), pivot.gameObject);
		Mesh(pivot.mSun);
		pivot.mSun.AddComponent<LineRenderer>();
		pivot.sunDropAudio = Clip("SunDrop", 1f);
		pivot.sunRiseAudio = Clip("SunRise", 1f);
		pivot.mSkyColors = new[]
		{
			new SkyColorMoment { mTime = 0, mColor = new Color(0.35f, 0.6f, 0.95f) },
			new SkyColorMoment { mTime = 100, mColor = new Color(0.55f, 0.75f, 0.95f) },
			new SkyColorMoment { mTime = 145, mColor = new Color(0.95f, 0.6f, 0.35f) },
			new SkyColorMoment { mTime = 170, mColor = new Color(0.6f, 0.2f, 0.2f) },
			new SkyColorMoment { mTime = 360, mColor = new Color(0.1f, 0.05f, 0.1f) },
		};
		Engine.MakePrefab(pivot.gameObject);
		return pivot;
	}

	static Player Player()
	{
		GameObject go = Obj("Player", Vector3.zero);
		CharacterController controller = Collider<CharacterController>(go, Vector3.zero);
		controller.radius = 2.5f;
		controller.height = 5f;
		Player player = go.AddComponent<Player>();
		go.AddComponent<PlaneShadow>();
		RaceTheSunHUD hud = go.AddComponent<RaceTheSunHUD>();
		PlayerStats stats = go.AddComponent<PlayerStats>();
		StoryMessages story = go.AddComponent<StoryMessages>();
		story.BuiltInMessages = new[] { "story1", "story2", "story3", "story4" };

		GameObject shipPivot = Obj("ShipPivot", Vector3.zero, go);
		player.mShipPivot = shipPivot.transform;
		player.mShipMesh = Mesh(Obj("Ship", Vector3.zero, shipPivot));
		player.mJumpPowerupMesh = Mesh(Obj("JumpEngine", new Vector3(0, 1, -2), shipPivot), false);
		player.mBoosterTrailPlanes = new[] { Mesh(Obj("BoosterTrailL", new Vector3(-2, 0, -4), shipPivot), false), Mesh(Obj("BoosterTrailR", new Vector3(2, 0, -4), shipPivot), false) };
		player.mBoosterJets = new[] { Mesh(Obj("BoosterJetL", new Vector3(-2, 0, -3), shipPivot)), Mesh(Obj("BoosterJetR", new Vector3(2, 0, -3), shipPivot)) };
		player.mMeterMesh = Obj("PowerMeter", new Vector3(0, 2, -2), shipPivot).transform;
		player.mCameraPivot = Obj("CameraPivot", Vector3.zero, go).transform;
		player.mCameraRoot = Obj("CameraRoot", new Vector3(0, 12, -40), player.mCameraPivot.gameObject).transform;
		player.mCameraRoot.rotation = Quaternion.Euler(8, 0, 0);

		player.accel = 150f;
		player.maxSpeedDefault = 500f;
		player.absoluteMaxSpeed = 900f;
		player.strafeAccel = 800f;
		player.maxStrafeSpeed = 250f;
		player.strafeBrakeAccel = 300f;
		player.strafeBrakeFriction = 4f;
		player.mPowerupJumpImpulse = 150f;
		player.mPowerupBoostTime = 3f;
		player.mPowerupBoostMaxSpeedScale = 1.5f;
		player.mPowerupBoostAccelScale = 3f;
		player.mPowerMeterLevels = new[]
		{
			new Player.PowerMeterLevel { mMeterScale = 0.05f, mSpeedScale = 0f },
			new Player.PowerMeterLevel { mMeterScale = 0.25f, mSpeedScale = 0.4f },
			new Player.PowerMeterLevel { mMeterScale = 0.5f, mSpeedScale = 0.6f },
			new Player.PowerMeterLevel { mMeterScale = 0.75f, mSpeedScale = 0.8f },
			new Player.PowerMeterLevel { mMeterScale = 1f, mSpeedScale = 1f },
		};
		player.mMeterSound = Clip("MeterDown", 0.3f);
		player.Sound_ScrapeBuilding = Clip("Scrape", 0.4f);
		player.Sound_Crashed = Clip("Crash", 1.5f);
		player.Sound_Jumped = Clip("Jumped", 0.5f);
		player.mParticlePrefab = Engine.MakePrefab(Obj("Sparks", Vector3.zero)).AddComponent<ParticleSystem>();
		player.mDeathFXTemplate = Engine.MakePrefab(Obj("Explosion", Vector3.zero)).AddComponent<ParticleSystem>();
		player.SkyMessageTemplate = SkyMessage("SkyMessage");
		player.SkyMessageTemplate_Intro = SkyMessage("SkyMessage_Intro");
		player.StoryMsgs = story;
		player.mStatsTemplate = stats;
		player.mMusicGeneratorPrefab = Music();

		hud.mPowerupContainerTex = Tex("PowerupContainer");
		hud.mJumpPowerupTex = Tex("JumpPowerup");
		hud.mObjectivesBG = Tex("ObjectivesBG");
		hud.mAbilitiesBG = Tex("AbilitiesBG");
		hud.mAbilityIconPlaceholder = Tex("AbilityPlaceholder");
		hud.mLeftArrow = Tex("LeftArrow");
		hud.mPauseTex = Tex("Pause");
		hud.mHelpScreenTex = Tex("HelpScreen");
		hud.mHUDGuiSKin = new GUISkin { name = "HUDSkin" };

		Stats(stats);
		Engine.MakePrefab(go);
		return player;
	}

	static GameObject SkyMessage(string name)
	{
		GameObject message = Obj(name, Vector3.zero);
		message.AddComponent<TextMesh>();
		Mesh(message);
		return Engine.MakePrefab(message);
	}

	static MusicGenerator Music()
	{
		MusicGenerator music = Obj("MusicGenerator", Vector3.zero).AddComponent<MusicGenerator>();
		music.IntroTrack = Clip("IntroTrack", 40f);
		music.PostStageTrack = Clip("PostStageTrack", 4f);
		music.PreRoundTrack = Clip("PreRoundTrack", 3f);
		music.NoteSequenceLength = 16;
		music.ChunkSubdivisions = 4;
		music.RandomNoteFrequency = 4;
		music.allStageMelodyInfo = new[]
		{
			new StageMelodyInfo { mMusicTrack = Clip("Melody1", 60f) },
			new StageMelodyInfo { mMusicTrack = Clip("Melody2", 60f) },
			new StageMelodyInfo { mMusicTrack = Clip("Melody3", 60f) },
		};
		Engine.MakePrefab(music.gameObject);
		return music;
	}

	static void Stats(PlayerStats stats)
	{
		stats.mLevelDefs = new[]
		{
			new PlayerLevelDefinition { mItemUnlock = ItemID.None, Objectives = new[] {
				Objective(PlayerStatType.Score, 5000, false), Objective(PlayerStatType.CoinsCollected, 3, false), Objective(PlayerStatType.RoundsPlayed, 2, true) } },
			new PlayerLevelDefinition { mItemUnlock = ItemID.Ability_JumpMaster, Objectives = new[] {
				Objective(PlayerStatType.RegionsCleared, 1, false), Objective(PlayerStatType.CoinsCollected, 10, true), Objective(PlayerStatType.RoundsPlayed, 3, true) } },
			new PlayerLevelDefinition { mItemUnlock = ItemID.Ability_Magnet, Objectives = new[] {
				Objective(PlayerStatType.CoinsCollected, 20, true), Objective(PlayerStatType.JumpPowerupsUsed, 2, true), Objective(PlayerStatType.SpeedBoosts_Collected, 2, false) } },
			new PlayerLevelDefinition { mItemUnlock = ItemID.None, Objectives = new[] {
				Objective(PlayerStatType.SunsetsReached, 1, true), Objective(PlayerStatType.Regions_NoCollisions, 2, true), Objective(PlayerStatType.Score, 20000, false) } },
		};
		stats.mItemDefs = new[]
		{
			new ItemUnlock { mItemID = ItemID.Ability_JumpMaster, mItemName = "JumpMaster", mItemDesc = "Stock up to five jumps at once.", mItemTexture = Tex("JumpMasterUnlock") },
			new ItemUnlock { mItemID = ItemID.Ability_Magnet, mItemName = "Magnet", mItemDesc = "Powerups reach for you from twice as far.", mItemTexture = Tex("MagnetUnlock") },
		};
		stats.mAbilityDefs = new[]
		{
			new PlayerAbility { Icon = Tex("JumpMasterIcon"), Description = "Up to 5 jumps", Item = ItemID.Ability_JumpMaster },
			new PlayerAbility { Icon = Tex("MagnetIcon"), Description = "Bigger pickup range", Item = ItemID.Ability_Magnet },
			new PlayerAbility { Icon = Tex("FullVersionIcon"), Description = "Full version ability", Item = ItemID.Undefined },
		};
		stats.mDailyObjectiveDefs = new[]
		{
			new RandomObjectiveCollection { mParms = new[] { Daily(PlayerStatType.Score, 20000, 40000), Daily(PlayerStatType.CoinsCollected, 10, 20) } },
			new RandomObjectiveCollection { mParms = new[] { Daily(PlayerStatType.RegionsCleared, 2, 5), Daily(PlayerStatType.SpeedBoosts_Collected, 2, 5) } },
			new RandomObjectiveCollection { mParms = new[] { Daily(PlayerStatType.JumpPowerupsUsed, 2, 4), Daily(PlayerStatType.Collisions, 3, 6) } },
		};
	}
}
