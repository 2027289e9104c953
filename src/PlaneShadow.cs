using UnityEngine;

/// <summary>
/// Casts its object's flat shadow on a plane: each frame the shadow object is placed where the
/// light's ray through the object meets the plane.
/// </summary>
public class PlaneShadow : MonoBehaviour
{
	public Camera cam;
	public Light theLight;
	public Transform plane;
	public Renderer objToProjectRenderer;

	GameObject mShadowObj;

	public bool IsSetup
	{
		get { return theLight && plane; }
	}

	GameObject ShadowObject()
	{
		if (!mShadowObj)
		{
			mShadowObj = new GameObject(name + " Shadow");
			mShadowObj.AddComponent<MeshRenderer>();
			mShadowObj.transform.parent = transform;
		}
		return mShadowObj;
	}

	void Update()
	{
		if (!IsSetup)
		{
			return;
		}

		Vector3 source = objToProjectRenderer ? objToProjectRenderer.transform.position : transform.position;
		Vector3 dir = theLight.transform.forward;
		Vector3 normal = plane.up;
		float along = Vector3.Dot(dir, normal);
		if (Mathf.Abs(along) > 0.0001f)
		{
			float t = Vector3.Dot(plane.position - source, normal) / along;
			ShadowObject().transform.position = source + dir * t;
		}
	}

	public void SetEnabled(bool enabled)
	{
		ShadowObject().renderer.enabled = enabled;
	}
}
