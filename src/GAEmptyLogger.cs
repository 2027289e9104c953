/*
 * Implements IGALogger with empty methods, so every logging call made through it is discarded.
 */
using UnityEngine;

public class GAEmptyLogger : IGALogger
{
	public GAEmptyLogger()
	{
	}

	#region implemented members of IGALogger

	public void log (string data)
	{

	}

	public void logStartRequest (string url)
	{

	}

	public void logSuccessfulRequest (string url)
	{

	}

	public void logFailedRequest (string url, string error)
	{

	}
	#endregion
}
