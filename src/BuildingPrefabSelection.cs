/*
 * Pairs a building class index with a style index inside that class.
 */
using UnityEngine;

public class BuildingPrefabSelection {
	public int BuildingClassIndex;
	public int BuildingStyleIndex;
}
