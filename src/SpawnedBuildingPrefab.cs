using UnityEngine;

/// <summary>
/// A pooled building and the class and style it was made from.
/// </summary>
public struct SpawnedBuildingPrefab
{
	public GameObject mBuildingInstance;
	public int sourceClassIdx;
	public int sourceStyleIdx;
}
