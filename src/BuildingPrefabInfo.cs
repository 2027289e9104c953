using UnityEngine;

[System.Serializable]
public class GridPoint
{
	public GridPoint(int Row, int Col)
	{
		row = Row;
		col = Col;
	}

	public int row;
	public int col;
}

[System.Serializable]
public class BuildingPrefabInfo
{
	public GameObject Prefab;
	
	/// <summary>
	/// Relative weight among styles; zero never picks the prefab.
	/// </summary>
	public int Frequency = 1;

	public int[] mAllowedRotations;

	/// <summary>
	/// Offsets from the anchor cell; the default occupies just that one cell.
	/// </summary>
	public GridPoint[] mSpacesToOccupy = { new GridPoint(0, 0) };
}
