using UnityEngine;

/// <summary>
/// Wrapper to let us easily edit the save/load system
/// I could easily convert this to an .ini file saver/loader instead of this PlayerPrefs system
/// At this point, it's just a wrapper
/// </summary>

public class SaveGame : MonoBehaviour
{
	private static bool initialized = false;

	/// <summary>
	/// Bumping this wipes every saved key on the next first access, because any stored version that
	/// differs triggers DeleteAll.
	/// </summary>
	private static int globalSaveVersion = 6;
	//increment that version when you add new item IDs, and have Context IDs start at RESET_POINT+1
	private static void init()
	{
		if(!initialized)
		{
			initialized = true;
			// A missing key reads as 0, so a fresh install also takes the delete path and then
			// records the current version.
			int saveVersion = PlayerPrefs.GetInt("gameversion");
			if(saveVersion != globalSaveVersion)
			{
				//delete all saved data
				PlayerPrefs.DeleteAll();
				//set the current version
				PlayerPrefs.SetInt("gameversion", globalSaveVersion);
			}
		}
	}

	public static void SetInt(string key, int val, bool save = true)
	{
		init();
		// With the save flag off, the value reaches disk at the next Save call.
		PlayerPrefs.SetInt(key, val);
		if(save)
			Save();
	}

	public static int GetInt(string key, int defaultVal)
	{
		init();
		return PlayerPrefs.GetInt(key, defaultVal);
	}

	public static void Save()
	{
		PlayerPrefs.Save();
	}

	public static void ResetAll()
	{
		// The stored version is written again, so the next run keeps what is saved after this.
		PlayerPrefs.DeleteAll();
		PlayerPrefs.SetInt("gameversion", globalSaveVersion);
	}
}
