/*
 * Ignores collisions slower than 20 units/s relative, then looks for a Player among the collider's
 * parents.
 */
using UnityEngine;

public class Tree : MonoBehaviour
{
    private const float MIN_VEL_TO_TOUCH = 20f;

    void Start() {
	}

    void OnCollisionEnter(Collision col) {
        if (col.relativeVelocity.magnitude < MIN_VEL_TO_TOUCH) return;

        Player p = col.gameObject.GetComponentInParent<Player>();
        if(p != null) {
        }
    }
}
