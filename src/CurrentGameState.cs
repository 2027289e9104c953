using UnityEngine;

public enum CurrentGameState
{
	GS_IntroScreen,
	GS_Playing,
	GS_GameOver,
}
