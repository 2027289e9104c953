/*
 * Drives the day cycle for a round: the pivot follows the player and turns about its z axis,
 * carrying mSun. Each frame a camera-to-sun raycast sets shadow state, light intensity and the
 * player's light level, and the z angle picks the sky and fog tint. Turning is a constant rate
 * plus a shadow bonus, and AddRotation layers an eased jump toward targetAngles on top. Init must
 * run before Update, which reads mSun, mSunLight and the saved defaults. BeginRound and EndRound
 * switch turning on and off, and ResetTime returns the angle to mBeginRotation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class SkyColorMoment
{
	public float mTime;
	public Color mColor;
}

public class SunPivot : MonoBehaviour 
{
	public float rotRate = 5.0f;
	public float mBeginRotation = 60.0f;
	public GameObject mSun;
	Player mPlayer;
	public Light mSunLight;
	public MeshRenderer mHorizonObj;

	public float mLineRendererStretchScale = 1.0f;

	float rotRateSmoothed = 0;

	public float mLightLevel = 1.0f;

	public SkyColorMoment[] mSkyColors;

	float extraRotRate = 0.0f;

	bool bInRound = false;

	public float SunsetScaleFactor = 2.0f;

	Color ambientLightColorDefault;
    float sunLightDefaultIntensity;
    bool inShadow;
	
	/// <summary>
	/// Eased jump state: AddRotation fills these, and Update moves from lerpStartAngles to
	/// targetAngles over lerpTimeTotal seconds while lerpTimeLeft counts down to zero.
	/// </summary>
	float lerpTimeLeft = 0.0f;
	float lerpTimeTotal = 0.0f;
	float lerpStartAngles = 0.0f;
	float targetAngles = 0.0f;

    float startScale;

    public AudioClip sunDropAudio;
    public AudioClip sunRiseAudio;

    private LineRenderer mBlurTrailRenderer;
	
	// Use this for initialization
	public void Init()
	{
		//can't use renderSettings.skyColor b/c it doesn't affect ambient lighting. lame.
		//but we'll instantiate here so settings are only affected for this particular scene
		RenderSettings.skybox = (Material)Instantiate(RenderSettings.skybox);

        // Defaults saved so the shadow branch in Update can halve ambient light and sun intensity,
        // and the open-sky branch can restore them exactly.
        ambientLightColorDefault = RenderSettings.ambientLight;

		mSunLight = GameObject.FindGameObjectWithTag("sunlight").GetComponent<Light>();

        sunLightDefaultIntensity = mSunLight.intensity;

		GameObject horizon = GameObject.Find("Horizon");

		if(horizon)
        {
			mHorizonObj = horizon.GetComponent<MeshRenderer>();
        }

        mBlurTrailRenderer = mSun.GetComponent<LineRenderer>();

        startScale = mSun.transform.localScale.x;
	}

	public void SetPlayer(Player p)
	{
		mPlayer = p;
	}

	public bool SunIsSet()
	{
		// Counts as set once the pivot's z angle reaches the GameState limit; Update then forces
		// the light level to zero whether or not the sun is shadowed.
		return (transform.eulerAngles.z >= GameState.Instance().mMaxSunAngle);
	}

	// Update is called once per frame
	void Update () 
	{
		if(Time.timeScale <= 0)
		{
			return;
		}
		
		float raycastRotationAdj = 0.0f;

		if(mPlayer)
		{
			// We want to stay at 0 height always, so we don't have to worry about adjusting x/z when the player jumps
			// SUPER important that we don't adjust y, since we use raycast distances for warping
			transform.position = mPlayer.transform.position;
			
			// Only colliders on layer 14 count as blocking the sun.
			int shadowmask = 1 << 14;
			
			RaycastHit hit;
			
			Vector3 toSun = mSun.transform.position - Camera.main.transform.position;
			
			float dist = toSun.magnitude;
			
			if(Physics.Raycast(Camera.main.transform.position, toSun.normalized, out hit, dist, shadowmask))
			{
				RenderSettings.ambientLight = (ambientLightColorDefault * 0.5f);
				mSunLight.intensity = sunLightDefaultIntensity * 0.5f;
                inShadow = true;
				mLightLevel = SunIsSet() ? 0.0f : 0.5f;

				mPlayer.CurrentLightLevel = mLightLevel;

                // Shadow adds 1 degree per second to the turn rate, but not while a DoExtraRot
                // rate is active. Example: rotRate 5 in shadow turns at 6 degrees per second.
                if (extraRotRate == 0.0f)
                {
                    raycastRotationAdj = 1.0f;
                }

                //only show this hint while in the play scene
                HintManager.TryHint(HintType.AvoidClouds);
			}
			else
			{
				RenderSettings.ambientLight = ambientLightColorDefault;
                mSunLight.intensity = sunLightDefaultIntensity;
				inShadow = false;
				mLightLevel = SunIsSet() ? 0.0f : 1.0f;

				mPlayer.CurrentLightLevel = mLightLevel;

				raycastRotationAdj = 0.0f;
			}
		}

        UpdateSunColor();
		
		if(bInRound)
		{
			float oldRot = transform.rotation.eulerAngles.z;

			// While a jump runs, the angle is set absolutely from the eased lerp, and the constant
			// rate below is then added on top of it.
			if(lerpTimeLeft > 0.0f)
			{
				lerpTimeLeft = Mathf.Max(lerpTimeLeft - Time.deltaTime, 0.0f);

				//lerp 100->0 instead of 0->100
				float pct = ((lerpTimeTotal - lerpTimeLeft) / lerpTimeTotal);
				
				//easybursty
				pct = Mathf.Sqrt(pct);
			
				// The square root eases out, so a quarter of the time covers half the distance.
				// Example: start 100, target 115 and pct 0.25 give 107.5 degrees.
				float newRot = Mathf.Lerp(lerpStartAngles, targetAngles, pct);
				
				transform.rotation = Quaternion.Euler(0, 180, newRot);
			}
			else
			{
				// With no jump running, the target tracks the current angle, so the next
				// AddRotation offsets from where the sun actually is.
				targetAngles = transform.eulerAngles.z;
			}

			float actualRate = (this.rotRate + raycastRotationAdj + extraRotRate);
			transform.Rotate(0, 0, actualRate * Time.deltaTime);

            //scale the sun based on the round time remaining percentage!
            //ease in/out the scaling.
            float scalePct = Mathf.Clamp(GameState.Instance().GetRotationPct(), 0, 1);

            // Squaring the progress keeps growth slow early; factor is 1 + pct² ×
            // (SunsetScaleFactor − 1). Example: progress 0.5 with a factor of 2 gives 1.25 ×
            // startScale.
            scalePct *= scalePct;

            float factor = Mathf.Lerp(startScale, startScale * SunsetScaleFactor, scalePct) / startScale;

            mSun.transform.localScale = (Vector3.one * startScale) * factor;
			
			//update current rotation rate (only while sun is moving
			if(Time.deltaTime > 0.0f)
			{
				// Old minus new, so forward turning gives a negative rate here; the trail code
				// negates it again.
				float deltaRot = oldRot - transform.rotation.eulerAngles.z;
				//rotation rate in degrees per second
				float thisRate = deltaRot / Time.deltaTime;
				
				//have some damping - hopefully the last line renderer actually applied to the sprite
				float smoothingDamping = 5.0f * Time.deltaTime;
				// Exponential smoothing with weight 5 × deltaTime, so at 60 frames per second
				// about 8% of the new rate is mixed in each frame.
				rotRateSmoothed = (thisRate * smoothingDamping) + (rotRateSmoothed * (1.0f - smoothingDamping));
				
				if(mBlurTrailRenderer)
				{
					//update blur trail
					float blurTrailPoint = -1 * rotRateSmoothed * mLineRendererStretchScale;
					
					// The near end sits one unit on the side opposite the trail, so the line keeps
					// at least one unit of length.
					float lastPointAdj = -1 * Mathf.Sign(blurTrailPoint);
					
					mBlurTrailRenderer.SetPosition(0, new Vector3(lastPointAdj, 0, 0));
					mBlurTrailRenderer.SetPosition(1, new Vector3(blurTrailPoint, 0, 0));

                    // Width follows the square root of half the smoothed rate, capped at 1, then
                    // scales by sun size and is clamped to 800..1300. Example: rate 0.5 gives
                    // 0.25, root 0.5, and 650 × 1.25 ≈ 812.
                    float blurSizePercent = Mathf.Min(1, Mathf.Abs(rotRateSmoothed / 2.0f));

                    blurSizePercent = Mathf.Sqrt(blurSizePercent);

                    float newWidth = Mathf.Clamp(1300 * blurSizePercent * factor, 800, 1300);
                    mBlurTrailRenderer.SetWidth(newWidth, newWidth);
				}
			}
		}
		
		//debug
		if(Debug.isDebugBuild)
		{			
			if(Input.GetKeyDown(KeyCode.KeypadPlus) || Input.GetKeyDown(KeyCode.Equals))
			{
				AddRotation(2.0f, 5.0f);
			}
			
			if(Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus))
			{
				AddRotation(-2.0f, 5.0f);
			}
		}
    }

	public bool InShadow()
	{
		return this.inShadow;
	}

    void UpdateSunColor()
    {
        if (mSkyColors.Length <= 0)
        {
            return;
        }

        int colorIdx = 0;
        int otherIdx = 0;

        float zRot = transform.rotation.eulerAngles.z;

        // Assuming ascending mTime, colorIdx ends on the last entry whose time is not above zRot
        // and otherIdx on the one after. Example: times 0, 90, 180 and zRot 120 give indices 1 and
        // 2 and a blend of 0.33. Past the last entry, both indices land on it.
        for (int i = 0; i < mSkyColors.Length - 1; i++)
        {
            otherIdx++;

            float nextColorTime = mSkyColors[i + 1].mTime;

            if (nextColorTime > zRot)
            {
                //done
                break;
            }
            else
            {
                colorIdx++;
            }
        }

        float thisTime = mSkyColors[colorIdx].mTime;
        float otherTime = mSkyColors[otherIdx].mTime;

        float lerp = (zRot - thisTime) / (otherTime - thisTime);

        Color skyColor = Color.Lerp(mSkyColors[colorIdx].mColor, mSkyColors[otherIdx].mColor, lerp);

		RenderSettings.skybox.SetColor("_Tint", skyColor);
		RenderSettings.fogColor = skyColor;

        //remove some contrast from the horizon
		if(mHorizonObj)
		{
			// Multiplying by just under white darkens the horizon slightly against the fog.
			Color hideCheckerboardColor = new Color(0.96f, 0.96f, 0.96f, 1.0f);

			mHorizonObj.material.SetColor("_Color", skyColor * hideCheckerboardColor);
		}
	}

	public void ResetRound()
    {
		ResetTime();
	}

	public void BeginRound()
	{
		bInRound = true;

		// Each round opens with a 15 degree eased push over 4 seconds.
		AddRotation(15.0f, 4.0f);
	}

	public void EndRound()
	{
		bInRound = false;
	}

	public void ResetTime()
	{
		// Zeroing lerpTimeLeft drops any running jump, and aligning targetAngles makes later jumps
		// start from mBeginRotation.
		transform.eulerAngles = new Vector3(0, 180, mBeginRotation);
		targetAngles = mBeginRotation;
		lerpTimeLeft = 0;
	}

	public void FinishedStage(int stageNum)
	{
		// Nothing
	}

	/// <summary>
	/// Positive degrees move the sun toward SunIsSet's limit and play the drop sound; negative
	/// ones, as in GotSpeedBoost, move it back and play the rise sound.
	/// </summary>
	public void HitPainPowerup()
	{
        AddRotation(2f, 3f);
	}

	public void GotSpeedBoost()
	{
        AddRotation(-2.75f, 3.0f);
	}

    public void GlancedBuilding()
    {
        AddRotation(1.5f, 3.0f);
    }

	public void AddRotation(float deltaDegrees, float time)
	{
		// The start is the actual angle but the target accumulates, so calls made during a running
		// jump stack. Example: target 100 and two +2 calls give a jump to 104, timed by the latest
		// call.
		lerpStartAngles = transform.rotation.eulerAngles.z;
		
		this.targetAngles += deltaDegrees;
		
		this.lerpTimeLeft = time;
		this.lerpTimeTotal = time;

		if(deltaDegrees > 0.0f && sunDropAudio)
		{
			Camera.main.audio.PlayOneShot(sunDropAudio);
		}
		if(deltaDegrees < 0.0f && sunRiseAudio)
        {
			Camera.main.audio.PlayOneShot(sunRiseAudio);            
        }
	}
	
	/// <summary>
	/// Sets the extra rate for duration seconds and then clears it, which also restores the shadow
	/// bonus in Update.
	/// </summary>
	IEnumerator DoExtraRot(float rate, float duration)
	{
		extraRotRate = rate;
		
		yield return new WaitForSeconds(duration);
		
		extraRotRate = 0;
	}
}
