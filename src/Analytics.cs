/*
 * Prefixes category and page names with a string set once by Init and forwards events and page
 * views to Google.analytics. Events are sent only in debug builds.
 */
using UnityEngine;

public class Analytics : MonoBehaviour
{
	private static string mCategoryPrefix = string.Empty;
	
	void Start ()
	{
	}
	
	void Update ()
	{
	}

	public static void Init(string categoryPrefix)
	{
		mCategoryPrefix = categoryPrefix;
	}
	
	public static void TrackEvent(string category, string action, string opt_label = null, int val = -1)
	{
		if(Debug.isDebugBuild)
		{
			if( !Google.analytics)
			{
				Debug.LogError("There was a problem with Google analytics");
				return;
			}

			if (mCategoryPrefix != null)
			{
				category = mCategoryPrefix + category;
			}
			
			// The overload with a value is used only when a label is given and val is not -1,
			// which stands for no value.
			if (opt_label != null && val != -1)
			{
				Google.analytics.logEvent("RaceTheSun", category, action, opt_label, val);
			}
			else
			{
				Google.analytics.logEvent("RaceTheSun", category, action, opt_label);
			}
		}
	}

	//call for each new screen
	public static void TrackPageView(string page)
	{
		if (mCategoryPrefix != null)
		{
			// With prefix "0.15_", page "GameLaunch" becomes "0.15_/GameLaunch".
			page = mCategoryPrefix + "/" + page;
		}

		Google.analytics.logPageView(page);
	}
}
