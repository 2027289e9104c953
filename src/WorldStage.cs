/*
 * Holds one stage's building setup: a per-chunk building count, the weighted class-style code
 * table and a stack pool of pre-instantiated buildings. Prespawn is complete when the spawned
 * count equals the per-chunk count times NUM_CHUNKS.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class WorldStage
{
	public GameObject[] mBuildingPrefabs;
	public int mBuildingsPerChunk;
	
	int mNumSpawnedBuildingsInternal = 0;
	
	public int[] mBuildingPrefabIndices;
	
	public int mNumSpawnedBuildings {
		get { return mNumSpawnedBuildingsInternal; }
		set { mNumSpawnedBuildingsInternal = value; }
	}
	
	public bool IsPreSpawned()
	{
		// Equality, not at-least, marks completion, so a count reset to zero by CleanupStage reads
		// as unfinished.
		return (mNumSpawnedBuildings == TotalNeededBuildingCount());
	}
	
	public int TotalNeededBuildingCount()
	{
		return mBuildingsPerChunk * WorldSpawnManager.NUM_CHUNKS;
	}

	Stack mBuildingPool = new Stack();

	public Stack BuildingPool() { return mBuildingPool; }
}
