/*
 * Destroys its object duration seconds after it is enabled, so duration must be set before
 * enabling it.
 */
using UnityEngine;

public class DestroyAfter : MonoBehaviour {

	public float duration = 1;

	void OnEnable()
	{
		Invoke("Vanish", duration);
	}

	void Vanish()
	{
		Destroy(gameObject);
	}
}
