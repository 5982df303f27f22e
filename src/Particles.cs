/*
 * Loads the smallExplosion prefab on first use, caches it statically, and returns a fresh instance
 * per call.
 */
using UnityEngine;

public static class Particles {
    static GameObject explosionPrefab;

    public static GameObject SpawnExplosion() {
        if(explosionPrefab == null) {
            explosionPrefab = Resources.Load<GameObject>("smallExplosion");
        }
        return GameObject.Instantiate(explosionPrefab);
    }
}
