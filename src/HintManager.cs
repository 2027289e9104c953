/*
 * Maps a hint type to its text and shows it on the player for 3 seconds. Types without a case show
 * nothing.
 */
using UnityEngine;

public class HintManager : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}
	
	public static void TryHint(HintType type)
	{
		string hint = null;
		
		switch(type)
		{
		case HintType.Steer:
			hint = "Left/Right Keys To Steer";
			break;
		case HintType.Jump:
			hint = "[up arrow] Activate Jump";
			break;
		case HintType.AvoidClouds:
			hint = "Avoid The Shadows!";
			break;
		default:
			break;
		}
		
		if(hint != null)
		{
			float duration = 3f;
			GameState.Instance().mPlayer.SetPlayerMessage(hint, duration);
		}
		
	}
}
