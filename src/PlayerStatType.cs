using UnityEngine;

public enum PlayerStatType
{
	RoundsPlayed,
	SecondsPlayed,
	Score,
	CoinsCollected,
	RegionsCleared,
	Regions_NoCollisions,
	Collisions,
	SunsetsReached,
	SpeedBoosts_Collected,
	JumpPowerupsUsed,
}
