using UnityEngine;

/// <summary>
/// Valued 0 upward with no gap: PlayerStats sizes its item lookup by the count of values.
/// </summary>
public enum ItemID
{
	None,
	Undefined,
	Invalid,
	Ability_JumpMaster,
	Ability_Magnet,
}
