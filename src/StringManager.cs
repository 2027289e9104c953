/*
 * Loads name-to-text pairs from the Strings XML resource into a static dictionary and serves
 * lookups by name. LoadStrings must run before GetString, and the dictionary stays null if the
 * resource is missing.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// String lookup. Enables string localization.
/// </summary>
public class StringManager : MonoBehaviour 
{
	static Dictionary<string, string> stringDict = null;



	public static void LoadStrings()
	{
		TextAsset ta = (TextAsset)Resources.Load("Strings", typeof(TextAsset));

		if(ta)
		{
			XMLParser xmlp = new XMLParser();
			XMLNode root = xmlp.Parse(ta.text);
			
			XMLNode resNode = (XMLNode)root.GetNodeList("resources")[0];
			XMLNodeList strList = resNode.GetNodeList("string");

			stringDict = new Dictionary<string, string>(strList.Count);

			//cache nodes into dictionary for fast lookup
			foreach(XMLNode n in strList)
			{
                string name = (string)n["@name"];
                string val = (string)n["_text"];

				// A repeated name keeps its first value and logs an error.
				if(stringDict.ContainsKey(name))
				{
					Debug.LogError("Found the same string name twice: " + name);
				}
				else
				{
					stringDict.Add(name, val);
				}
			}
		}
	}


	public static string GetString(string key)
	{
		// A name not in the dictionary makes the indexer throw KeyNotFoundException.
		return stringDict[key];
	}
}
