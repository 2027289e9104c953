using UnityEngine;

[System.Serializable]
public class PowerupPrefabInfo
{
	public GameObject Prefab;
	
	public int mFrequency;
	/// <summary>
	/// The prefab is eligible only from this stage onward and once the required item is unlocked.
	/// </summary>
	public int mMinStage;
    public ItemID mRequiredItemUnlock;  
	public float mMinDistanceBetween;	// I suppose this should be in terms of max "total distance", so hitting combos causes rules to become more lenient
}

public class PowerupSpawnStateInfo
{
}
