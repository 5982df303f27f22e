/*
 * Once StartSpawning is called, each Update handles every configuration in turn. It prunes
 * destroyed spawns and skips configurations above the player's power state or at their cap.
 * Otherwise it spawns one object when 1/rate seconds have passed since the last spawn, the rate
 * coming from the curve at elapsed time. StartSpawning must come first because it creates the
 * spawned lists Update reads.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Spawner : MonoBehaviour {
    private bool spawns = false;
    private float startSpawningTime;

    public SpawnerConfig[] spawners;

    public void StartSpawning() {
        spawns = true;
        startSpawningTime = Time.time;

        foreach(var c in spawners) {    
            c.spawned = new List<GameObject>(); 
        }
    }

    public void StopSpawning() {
        spawns = false;
    }

	void Update () {
        if(!spawns) return;

        foreach(var s in spawners) {

            int k = 0;
            while(k < s.spawned.Count) {
                // Destroyed Unity objects compare equal to null, so they free their slots; k only
                // advances when nothing was removed.
                if(s.spawned[k] == null) {
                    s.spawned.RemoveAt(k);
                }
                else {
                    k++;
                }
            }

            // Compares against the enum order SHORT=0, MEDIUM=1, LONG=2.
            if(s.minPowerState > (int)Player.get.powerState) continue;

            if(s.spawned.Count >= s.maxSpawned) continue;

            // The curve gives spawns per second; the 0.01 floor keeps 1/spawnsPerSecond finite, so
            // at most one spawn per 100 s.
            float spawnsPerSecond = Mathf.Max(0.01f, s.spawning.Evaluate(Time.time-startSpawningTime));
            if (Time.time > s.lastSpawnTime + 1 / spawnsPerSecond) {
                GameObject go = GameObject.Instantiate(s.objectPrefab);
                float distance = UnityEngine.Random.Range(s.spawnDistanceFrom, s.spawnDistanceTo);
                // A random point in the unit circle is averaged with spawnRandomOffset, normalized
                // and scaled, which biases the direction toward the offset. A zero sum normalizes
                // to zero and spawns at the player.
                Vector2 offset = ((UnityEngine.Random.insideUnitCircle + s.spawnRandomOffset) / 2f).normalized * distance;
                // TransformVector applies the first balloon's rotation and scale, so the offset
                // follows its local axes.
                go.transform.position = Player.get.bottomPosition + Player.get.bottomTransform.TransformVector(new Vector3(offset.x, 0, offset.y));
                s.lastSpawnTime = Time.time;
                s.spawned.Add(go);
            }
        }
	}

    [Serializable]
    public class SpawnerConfig {
        /// <summary>
        /// By default the rate eases from 0 to 1 spawn per second over the first 60 s.
        /// </summary>
        public AnimationCurve spawning = AnimationCurve.EaseInOut(0,0,60,1);
        public int minPowerState;
        public GameObject objectPrefab;
        public int maxSpawned = 5;
        public float spawnDistanceFrom = 20;
        public float spawnDistanceTo = 80;
        public Vector2 spawnRandomOffset;

        [HideInInspector]
        public float lastSpawnTime;
        [HideInInspector]
        public List<GameObject> spawned;
    }
}
