/*
 * On Start, applies one impulse along its forward axis, then turns to face its velocity every
 * physics step. On any collision it passes its hitType to the nearest HittableBehaviour in the
 * struck object's parents, then destroys itself.
 */
using UnityEngine;

public class Projectile : MonoBehaviour {
	public Rigidbody body;

	public float         shootForce = 100f;
	public HittableBehaviour.HitType hitType = HittableBehaviour.HitType.TANK_PROJECTILE;

	void Awake() {
        if (body == null) {
			body = GetComponent<Rigidbody>();
		}
	}

	void Start() {
        body.AddForce(transform.forward * shootForce, ForceMode.Impulse);
	}

    void FixedUpdate() {
        transform.rotation = Quaternion.LookRotation(body.velocity);
    }

    void OnCollisionEnter(Collision col) {
        HittableBehaviour h = col.gameObject.GetComponentInParent<HittableBehaviour>();
        if (h != null) {
            h.Hit(hitType);
        }
        Destroy(gameObject);
    }
}
