/*
 * Groups one building class's style variants, gated by a minimum stage number.
 */
using UnityEngine;



[System.Serializable]
public class BuildingStyleCollection
{
	public BuildingPrefabInfo[] BuildingStyles;
	
	public int MinStage;
}
