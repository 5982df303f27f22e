/*
 * Reports trigger overlap; any exit clears it, even while other colliders remain.
 */
using UnityEngine;

public class TriggerIndicator : MonoBehaviour
{
    public bool colliding { get; private set; }

    void OnTriggerEnter(Collider col) {
        colliding = true;
    }

    void OnTriggerExit(Collider col) {
        colliding = false;
    }
}
