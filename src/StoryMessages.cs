using UnityEngine;

/// <summary>
/// This is our workhorse for delivering story messages. It's just a collection of messages.
/// </summary>
public class StoryMessages : MonoBehaviour 
{
	public string[] BuiltInMessages;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public string GetRandomMessage()
	{
		// Range with int bounds excludes the maximum, so any index is valid; an empty array makes
		// this throw.
		return StringManager.GetString(BuiltInMessages[Random.Range(0, BuiltInMessages.Length)]);
	}
}
