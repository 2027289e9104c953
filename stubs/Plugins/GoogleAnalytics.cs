// Stand-in for the Google analytics plug-in: an object of the scene that prints each hit instead of sending it.
using System;
using UnityEngine;

public class Google : MonoBehaviour
{
	public static Google analytics;

	void Awake()
	{
		analytics = this;
	}

	public void logEvent(string application, string category, string action, string label)
	{
		Console.WriteLine("Analytics event: " + application + " | " + category + " | " + action + " | " + label);
	}

	public void logEvent(string application, string category, string action, string label, int value)
	{
		Console.WriteLine("Analytics event: " + application + " | " + category + " | " + action + " | " + label + " | " + value);
	}

	public void logPageView(string page)
	{
		Console.WriteLine("Analytics page view: " + page);
	}
}

/// <summary>Receives the analytics plug-in's request log.</summary>
public interface IGALogger
{
	void log(string data);
	void logStartRequest(string url);
	void logSuccessfulRequest(string url);
	void logFailedRequest(string url, string error);
}
