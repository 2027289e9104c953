/*
 * Adds on-screen buttons that toggle scene fog and spawn 100 random building prefabs, for checking
 * rendering cost.
 */
using UnityEngine;

public class PerformanceTester : MonoBehaviour {

	void Start () {
		// Starts from the scene's current fog setting so the first toggle flips it.
		bUseFog = RenderSettings.fog;
	}
	
	void Update () {
	
	}
	
	//PERFORMANCE TESTS
	bool bUseFog = false;
	public GameObject[] buildingPrefabs;
	
	
	void AddBuildings(int num)
	{
		
		int min = 0;
		int max = 3000;
		
		
		for(int i=0; i<num; i++)
		{
			GameObject building = buildingPrefabs[Random.Range(0, buildingPrefabs.Length)];
			
			// Integer Random.Range excludes max, so x and z fall in 0 to 2999, at ground height.
			GameObject.Instantiate(building, new Vector3(Random.Range(min, max), 0f , Random.Range(min, max)), building.transform.rotation);
		}
	}
	
	public void OnGUI()
    {
		int yOffset = 500;	
		
		if(GUI.Button(new Rect(10,yOffset+10,200,50), "Toggle Fog"))
		{
			bUseFog = !bUseFog;
			RenderSettings.fog = bUseFog;
		}
				
		if(GUI.Button(new Rect(10,yOffset+70,200,50), "Add 100 Buildings"))
		{
			AddBuildings(100);
		}
	}
	
}
