/*
 * Builds the content of one grid tile per Generate call. Road columns and rows are decided lazily
 * as requested indices extend the explored bounds. The origin gets the intro road, and tiles on a
 * road column or row get a cross or a straight road, rotated for rows. Every other tile picks a
 * city object from Perlin noise mapped onto the summed weights. It then scatters that object's
 * elements inside the tile, rejecting positions too close to earlier ones. Tiles near the origin
 * prefer entries marked spawnOnStart.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ProceduralCityGenerator : MonoBehaviour {
    private const int MAX_TRIES = 5;

    public float               perlinDensity         = 0.1f;
    public int                 maxElementsPerObject  = 4;
    public GameObject          roadIntro;
    public GameObject          roadCrossPrefab;
    public GameObject          roadStraightPrefab;
    public float               xRoadProbability      = 0.5f;
    public float               yRoadProbability      = 0.5f;
    /// <summary>
    /// X indices whose column carries a road; Awake seeds -1 and 1 here and in the y set.
    /// </summary>
    HashSet<int> xSWithRoads = new HashSet<int>();
    HashSet<int> ySWithRoads = new HashSet<int>();
    public float               firstGenerationLength = 45f;

    float sumOfWeights;
    public CityObject[] cityPrefabs;

    /// <summary>
    /// Index range already decided for roads, starting at -1..1 on both axes.
    /// </summary>
    int minXGenerated;
    int maxXGenerated;
    int minYGenerated;
    int maxYGenerated;

	void Awake() {
		minXGenerated = -1; 
        maxXGenerated = 1; 
        minYGenerated = -1; 
        maxYGenerated = 1;
        xSWithRoads.Add(-1);
        xSWithRoads.Add(1);
        ySWithRoads.Add(-1);
        ySWithRoads.Add(1);
        // The weight total is summed once, so weights changed after Awake are not reflected in
        // picks.
        sumOfWeights = 0;
        foreach(var c in cityPrefabs) {
            sumOfWeights += c.weight;
        }
	}

    public GameObject Generate(Index index, float segmentSize) {
        // generating roads
        GenerateRoadsTo(index);
        
        if(index.x == 0 && index.y == 0) {
            return Instantiate(roadIntro);
        }

        bool hasRoadX = xSWithRoads.Contains(index.x);
        bool hasRoadY = ySWithRoads.Contains(index.y);

        if(hasRoadX && hasRoadY) {
            return Instantiate(roadCrossPrefab);
        }
        else if(hasRoadX) {
            return Instantiate(roadStraightPrefab);
        }
        else if(hasRoadY) {
            GameObject go = Instantiate(roadStraightPrefab);
            go.transform.eulerAngles = new Vector3(-90, 90, 0);
            return go;
        }

        // The noise depends only on the index, so a tile re-generated at the same index draws the
        // same pick.
        float perlinNoise = Mathf.PerlinNoise(
            index.x * perlinDensity+3, 
            index.y * perlinDensity+2
        );

        CityObject o;
        // Example: segmentSize 10 at index (3,2) gives a length of about 36.1, under 45, so the
        // tile counts as first generation.
        bool firstGeneration = (new Vector2(index.x, index.y)*segmentSize).magnitude < firstGenerationLength;
        o = PickCityObject(firstGeneration, perlinNoise*sumOfWeights);

        GameObject result = Instantiate(o.prefab);
        FillCityWithObjects(firstGeneration, result, o, segmentSize);
        return result;
    }

    /// <summary>
    /// Walks cumulative weights: with weights 1, 2, 1 and pick 2.5, the running sums 1 then 3
    /// select the second entry. In first generation, a spawnOnStart entry is returned on reaching
    /// it unless an earlier sum already exceeded pick. With nothing matched, entry 0 is returned,
    /// and an empty array throws.
    /// </summary>
    CityObject PickCityObject(bool firstGeneration, float pick) {
        float runningSum = 0;
        foreach(var c in cityPrefabs) {
            runningSum += c.weight;

            if(firstGeneration && c.spawnOnStart) {
                return c;
            }
            else if(runningSum > pick) {
                return c;
            }
        }
        return cityPrefabs[0];
    }

    void FillCityWithObjects(bool firstGeneration, GameObject spawned, CityObject co, float segmentSize) {
        int elementsLeft = UnityEngine.Random.Range(1, maxElementsPerObject+1);

        List<CityElement> alreadySpawned = new List<CityElement>();

        // Makes maxElementsPerObject placement attempts, each placing at most one element.
        for(int i=0;i<maxElementsPerObject;i++) {
            int tries = 0;
            CityElement element = null;
            bool found = false;

            if(firstGeneration) {
                // In first generation every attempt takes the first spawnOnStart element, or falls
                // back to a random one if none is marked.
                element = Array.Find<CityElement>(co.elements, c => c.spawnOnStart);
            }

            if(element == null) {
                element = co.elements[UnityEngine.Random.Range(0, co.elements.Length)];
            }

            while(tries < MAX_TRIES) {
                // Placement is inset by minDistance: segmentSize 10 with minDistance 1 gives -4..4
                // around the tile. If minDistance is at least half the tile, each try counts as
                // too close, so the element is never placed.
                float min = -segmentSize/2f + element.minDistance;
                float max = segmentSize/2f - element.minDistance;
                if(min < max) {
                    // pos is written on the shared serialized element, so it is recorded as a new
                    // CityElement below; reusing the same element later cannot move earlier
                    // records.
                    element.pos = spawned.transform.position + new Vector3(
                        UnityEngine.Random.Range(min, max),
                        0,
                        UnityEngine.Random.Range(min, max)
                    );                    
                }

                bool tooClose = false;

                if(min < max) {
                    foreach(var check in alreadySpawned) {
                        // A position is rejected when it lies closer than the two minimum
                        // distances summed; MAX_TRIES gives 5 tries before the element is dropped.
                        if(Vector3.Distance(element.pos, check.pos) < (element.minDistance + check.minDistance)) {
                            tooClose = true;
                            break;
                        }
                    }
                }
                else {
                    tooClose = true;
                }

                if(tooClose) {
                    tries++;
                }
                else {
                    found = true;
                    break;
                }
            }
            if(!found) {
                element = null;
            }

            if(element != null) {
                GameObject el = Instantiate(element.prefab);
                el.transform.position = element.pos;
                // Passing true keeps the world position set just above.
                el.transform.SetParent(spawned.transform, true);
                alreadySpawned.Add(
                    new CityElement{
                        pos = element.pos,
                        minDistance = element.minDistance
                    }
                );
            }
        }
    }

    /// <summary>
    /// Extends the bounds one index at a time. A new index gets a road with the given probability
    /// only if its neighbour nearer the origin has none, so two road lines are never adjacent.
    /// Example: with a road at x=1, reaching x=4 skips 2, may give 3 a road, and gives 4 one only
    /// if 3 got none.
    /// </summary>
    void GenerateRoadsTo(Index index) {
        // x
        while(index.x < minXGenerated) {
            minXGenerated--;
            if(!xSWithRoads.Contains(minXGenerated + 1) && UnityEngine.Random.value < xRoadProbability) {
                xSWithRoads.Add(minXGenerated);
            }
        }
        while(index.x > maxXGenerated) {
            maxXGenerated++;
            if(!xSWithRoads.Contains(maxXGenerated - 1) && UnityEngine.Random.value < xRoadProbability) {
                xSWithRoads.Add(maxXGenerated);
            }
        }
        // y
        while(index.y < minYGenerated) {
            minYGenerated--;
            if(!ySWithRoads.Contains(minYGenerated + 1) && UnityEngine.Random.value < yRoadProbability) {
                ySWithRoads.Add(minYGenerated);
            }
        }
        while(index.y > maxYGenerated) {
            maxYGenerated++;
            if(!ySWithRoads.Contains(maxYGenerated-1) && UnityEngine.Random.value < yRoadProbability) {
                ySWithRoads.Add(maxYGenerated);
            }
        }
    }

    /// <summary>
    /// Serializable so the arrays can be filled in the Inspector.
    /// </summary>
    [Serializable]
    public class CityObject {
        public GameObject prefab;
        public CityElement[] elements;   
        public float weight = 1f;
        public bool spawnOnStart;     
    }

    [Serializable]
    public class CityElement {
        public GameObject prefab;
        /// <summary>
        /// Runtime scratch for the chosen position, hidden from the Inspector.
        /// </summary>
        [HideInInspector]
        public Vector3 pos;   
        public bool spawnOnStart;   
        public float minDistance = 1f;
    }
}
