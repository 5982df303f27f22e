/*
 * Keeps a camera trailing the average position of a list of targets from a fixed tilt and
 * distance, easing toward it on each physics step, with optional random shake and a temporary
 * zoom-out. FixedUpdate takes the average, and ApplyNewPosAndRot then moves and turns the camera.
 * Shake and ZoomOutFor only set state that this step reads. Restart reloads the first scene after
 * eight seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CameraController : MonoBehaviour
{
   	
	static CameraController instance;
	/// <summary>
	/// Finds the scene's controller on first use and caches it for later calls.
	/// </summary>
	public static CameraController get
	{
		get
		{
			if (instance == null)
			{
				instance = GameObject.FindObjectOfType<CameraController>();
			}
			return instance;
		}
	}
	
	
	public List<Transform> follow;
	[HideInInspector]
	public Enemy enemy;
	Quaternion baseRotation;
	
	public float smoothing = 0.25f;
	public float rotateToTargetPercentage = 0.5f;
	public float distance = 5f;
	public float angleX = 30f;
	
	float shakeStartTime = 0f;
	float shakeDuration = 0f;
	float shakePower = 0f;
	
	float currentDistance = 5f;
	public float zoomOutDistance = 10f;
	
	bool zoomingOut = false;
	
	
	Vector3 followPosition{
		get{
			Vector3 res = Vector3.zero;
			int count = 0;
			foreach(Transform t in follow){
				if(t!=null){res += t.position; count++;}
			}
			// Destroyed targets are left out of the average. With none left it is the origin.
			return res / Mathf.Max(1, count);
		}
	}
	
	// Use this for initialization
	void Start()
	{
		currentDistance = distance;
		
		baseRotation = transform.rotation;
		
	}
	
	public void Restart()
	{
		Invoke("DoRestart", 8);
	}
	
	void DoRestart()
	{
		Application.LoadLevel(0);
	}
	
	public void Shake(float power, float duration)
	{
		shakeStartTime = Time.time;
		shakeDuration = duration;
		shakePower = power;
	}
	
	float ShakeValue()
	{
		if(Time.time > shakeStartTime + shakeDuration) return 0.000001f;
		// The shake fades linearly: power 2 and duration 1, read 0.25 s in, give percentage 0.25
		// and amplitude 1.5.
		float percentage = (Time.time - shakeStartTime)/shakeDuration;
		return (1f-percentage) * shakePower;
	}
	
	void FixedUpdate()
	{
		
		Vector3 followPos = followPosition;
		// An average at the origin is taken as no live target, so the camera holds still.
		if(followPos==Vector3.zero)return;
		
		ApplyNewPosAndRot(followPos);
	}
	
	void ApplyNewPosAndRot(Vector3 followPos)
	{
		Vector3 targetPos = -Vector3.forward*currentDistance;
		// Tilts the offset up: distance 5 and angleX 30 turn (0,0,-5) into about (0,2.5,-4.33),
		// above and behind the targets.
		targetPos = Quaternion.AngleAxis(angleX, Vector3.right) * targetPos;
		targetPos += followPos;
		
		Vector3 dif = transform.position - targetPos;
		// Each step closes the fraction smoothing of the remaining gap; 0.25 closes a quarter.
		transform.position -= dif*smoothing;
		transform.position += Random.insideUnitSphere * ShakeValue();
		
		
		
		// The aim point uses half the offset, so the camera looks down at a spot between itself
		// and the targets.
		Vector3 rotTarget = -Vector3.forward*currentDistance*0.5f;
		rotTarget = Quaternion.AngleAxis(angleX, Vector3.right) * rotTarget;
		rotTarget += followPosition;
		
		Quaternion lookRotation = Quaternion.LookRotation(rotTarget-transform.position);
		
		// Rolls by one degree for each unit the camera sits sideways from the aim point.
		Quaternion roll = Quaternion.AngleAxis(transform.position.x - rotTarget.x, transform.forward);
		
		// With 0.5 the result sits halfway between the starting rotation and the full look-at.
		transform.rotation = Quaternion.Lerp(baseRotation, lookRotation*roll, rotateToTargetPercentage);
	}
	
	
	public void ZoomOutFor(float duration)
	{
		StartCoroutine(ZoomOut(duration));
	}
	
	/// <summary>
	/// currentDistance drives both the position and the aim point until the wait ends.
	/// </summary>
	IEnumerator ZoomOut(float duration)
	{
		zoomingOut = true;
		currentDistance = zoomOutDistance;
		yield return new WaitForSeconds(duration);
		currentDistance = distance;
		zoomingOut = false;
	}
	
}
