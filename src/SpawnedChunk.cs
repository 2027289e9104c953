using UnityEngine;
using System.Collections;

public class SpawnedChunk
{
	public Vector2 gridPos;
	public GameObject obj;
	
	
	// buildings this chunk has leased out to the world spawn manager
	// Stack holds untyped objects, so callers cast what they pop.
	public Stack mBuildings;
	public int mSourceStage;
	public byte[] chunkSpawnedBits;
}
