/*
 * Streams city segments on a square grid around a point placed generateForwardOfCamera units ahead
 * of generateAround. Each frame, CollectIndexes scans a square of indexes around that point. It
 * queues missing indexes within visibleSegments for ProceduralCityGenerator and queues spawned
 * ones outside that radius for removal. ProcessLists then applies both lists. The spawned
 * dictionary maps each index to its one segment.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// As a struct, Index gets field-wise equality and hashing from ValueType, which lets it work as a
/// dictionary key.
/// </summary>
public struct Index
{
	public Index(int x, int y)
	{
		this.x = x;
		this.y = y;
	}
	public int x;
	public int y;
}

public class CitySpawner : MonoBehaviour {
	
	const int CHECK_MORE_INDEXES_BORDER = 3;

	public Transform generateAround;

	ProceduralCityGenerator proceduralCityGenerator;
	
	public float generateForwardOfCamera = 15f;
	public float segmentSize = 5;
	public int visibleSegments = 10;

	Dictionary<Index, GameObject> spawned = new Dictionary<Index, GameObject>();
	private List<Index> indexesToCreate = new List<Index>();
	private List<Index> indexesToRemove = new List<Index>();

	void Awake()
	{
		proceduralCityGenerator = GetComponent<ProceduralCityGenerator>();
	}

	void Update () {
		if(generateAround == null)
			return;
		
		CollectIndexes();
		ProcessLists();
		
	}

	private void ProcessLists()
	{
		foreach (var index in indexesToRemove)
		{
			Destroy(spawned[index].gameObject);
			spawned.Remove(index);
		}
		
		foreach (var index in indexesToCreate)
		{
			var go = proceduralCityGenerator.Generate(index, segmentSize);
			go.transform.position = IndexToPos(index);
			spawned.Add(index, go);
		}
	}

	private void CollectIndexes()
	{
		var desiredGenerationPos = generateAround.position + generateAround.forward * generateForwardOfCamera;
		var centerIndex = PosToIndex(desiredGenerationPos);
		var centerIndexVector = new Vector2(centerIndex.x, centerIndex.y);
		indexesToCreate.Clear();
		indexesToRemove.Clear();
		// The scan reaches CHECK_MORE_INDEXES_BORDER cells past the radius so that segments just
		// outside the circle are still found for removal. With visibleSegments 10, each side spans
		// 27 cells, from −13 to +13 around the centre.
		int minx = centerIndex.x - visibleSegments - CHECK_MORE_INDEXES_BORDER;
		int maxx = centerIndex.x + visibleSegments + CHECK_MORE_INDEXES_BORDER;
		int miny = centerIndex.y - visibleSegments - CHECK_MORE_INDEXES_BORDER;
		int maxy = centerIndex.y + visibleSegments + CHECK_MORE_INDEXES_BORDER;
		for(int x = minx; x <= maxx; x++){
			for(int y = miny; y <= maxy; y++){
				var currentIndex = new Index(x, y);
				var currentVector = new Vector2(x, y);
				// The radius test is strict. With visibleSegments 10, the cell (10, 0) from the
				// centre is excluded, while (7, 7), at about 9.9, is included.
				var shouldBeDrawn = Vector2.Distance(currentVector, centerIndexVector) < visibleSegments;
				if(spawned.ContainsKey(currentIndex))
				{
					if(!shouldBeDrawn)
						indexesToRemove.Add(currentIndex);
				}
				else
				{
					if(shouldBeDrawn)
						indexesToCreate.Add(currentIndex);
				}
			}
		}
	}

	Index PosToIndex(Vector3 pos)
	{
		// World x and z are rounded to the nearest cell. With segmentSize 5, x = 12.4 gives 2.48,
		// which rounds to 2, and x = 12.6 gives 2.52, which rounds to 3.
		return new Index
		(
			Mathf.RoundToInt(pos.x / segmentSize),
			Mathf.RoundToInt(pos.z / segmentSize)
		);
	}

	Vector3 IndexToPos(Index index)
	{
		return new Vector3
			(
				index.x * segmentSize,
				0,
				index.y * segmentSize
				);
	}
}
