using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Powerup : MonoBehaviour
{
    //the enumeration of powerup types
    public enum PowerupType
    {
        PT_Boost,
        PT_Jump,
        PT_Coin,
        PT_Pain,
        PT_Carrier_Horizontal,
    };

    //interface
    public PowerupType mType;
    //object sounds
    public AudioClip mPickupSound;
	
    //-------------------------------------
    //--Start
    //-------------------------------------
    // Called after the constructor finishes
    void Start()
    {
    }

    //-------------------------------------
    //--Update
    //-------------------------------------
    // Run once per frame
    void Update()
    {
    }

    /// <summary>
    /// Only the horizontal carrier has a special spawn, and returns true. Every other type returns
    /// false and keeps its position.
    /// </summary>
    public bool DoSpecialSpawn(Vector3 suggestedSpawnSpot)
    {
		if (mType == PowerupType.PT_Carrier_Horizontal)
		{
			//Set our z placement randomly behind or forwards of the player
			Player player = GameState.Instance().mPlayer;
			// The speed floor of 50 keeps the time estimate finite when the player is slow or
			// stopped.
			float playerVelocity = Mathf.Max(player.mDesiredVelocity.x, 50.0f);
			float desiredShipVelocity = 150.0f;
			Vector3 placement = suggestedSpawnSpot;
			placement.x += GameState.Instance().spawnManager.GetGridSubdivSize();	//Spawn in the next column of cubes
			float xDiff = suggestedSpawnSpot.x - player.transform.position.x;
			//distance = rate * time
			//time = distance/rate
			float timeToIntersection = xDiff / playerVelocity;
			float desiredShipDepthCovering = desiredShipVelocity * timeToIntersection;
			if (Random.Range(0.0f, 1.0f) > 0.5f)
			{
				//Front
				placement.z = player.transform.position.z - desiredShipDepthCovering + Random.Range(-25, 100);
			}
			else
			{
				//Back
				placement.z = player.transform.position.z + desiredShipDepthCovering + Random.Range(-500, 50);
				// Starting on the far side, the ship moves the other way and is turned around to
				// face its motion.
				desiredShipVelocity *= -1;
				this.transform.Rotate(0.0f, 180.0f, 0.0f);
			}
			transform.position = placement;

			StartCoroutine(ManageMovement(new Vector3(0.0f, 0.0f, desiredShipVelocity)));

			return true;
		}

		return false;
    }

	IEnumerator ManageMovement(Vector3 velocity)
	{
		// Runs until the object is destroyed, moving it at a constant speed on each physics step.
		while (true)
		{
			yield return new WaitForFixedUpdate();

			transform.position = transform.position + velocity * Time.fixedDeltaTime;
		}
	}

    void OnTriggerEnter(Collider other) 
    {
		//PT_Carrier doesn't trigger the pickup effect, just the sound!
		if (mType == PowerupType.PT_Carrier_Horizontal) return;


        // The pickup is removed only when the player's handler accepts it.
        if (other == GameState.Instance().mPlayer.collider && GameState.Instance().mPlayer.NotifyTouchedPowerup(mType, mPickupSound)) 
		{
			//Then destroy ourselves because removing it from the game board will collect it
			Destroy(gameObject);
		}
    }
}
