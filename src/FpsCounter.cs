/*
 * Measures frame rate over half-second windows and the longest frame time among the last 20
 * frames, then draws both in a box on screen.
 */
using UnityEngine;
 
 public class FpsCounter : MonoBehaviour
 {
     float mFrameCount = 0f;
	 float mFrameCountStartTime = 0f;
	 float mFps = 0f;
	
	 int mFrameTimeIndex = 0;
	 float[] mFrameTimes = new float[20];
	float mFrameTimeMax = 0f;
	
	float mLastFrameTotalTime = 0f;

	
	 void Start ()
	 {

	 }

     void Update()
     {
			float t = Time.realtimeSinceStartup;
		    float dt = t - mFrameCountStartTime;
		    float logInterval = 0.5f; //log fps every half-second
		    mFrameCount++;
			if(dt > logInterval)
			{
				mFrameCountStartTime = t;
				// Example: 31 frames over 0.52 s gives about 59.6 fps, and the count restarts for
				// the next window.
				mFps = mFrameCount / dt;
				mFrameCount = 0;
			}
		
			float frameTime = t - mLastFrameTotalTime;
			mLastFrameTotalTime = t;
		
			// Ring buffer of the last 20 frame times. The max is rescanned over every slot each
			// frame, so a spike stays shown for 20 frames.
			mFrameTimeIndex = (mFrameTimeIndex + 1) % mFrameTimes.Length;
			mFrameTimes[mFrameTimeIndex] = frameTime;
			mFrameTimeMax = 0f;
			foreach(float time in mFrameTimes)
			{
				if(time > mFrameTimeMax)
				{
					mFrameTimeMax = time;
				}
			}
     }
	

     public void OnGUI()
     {
			float posX = 10f;
			float posY = 100f;
			GUI.Box (new Rect(posX, posY, 160f, 50f), string.Empty);
			GUI.Label (new Rect(posX+2,posY+2,160f,30f), "fps: " + mFps.ToString("F2"));
		    GUI.Label (new Rect(posX+2,posY+30,160f,60f), "Max frame time: " + mFrameTimeMax.ToString("F3"));
     }
 }
