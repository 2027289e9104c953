using UnityEngine;
using System.Collections;

public class SpawnedChunk
{
	public Vector2 gridPos;
	public GameObject obj;
	
	
	// buildings this chunk has leased out to the world spawn manager
	public Stack mBuildings;
	public int mSourceStage;
	/// <summary>
	/// Stack holds untyped objects, so callers cast what they pop.
	/// </summary>
	public byte[] chunkSpawnedBits;
}
