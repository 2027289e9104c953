using UnityEngine;

public enum HintType
{
	Steer,
	Jump,
	AvoidClouds,
}
