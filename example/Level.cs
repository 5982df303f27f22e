// The host's part of level 0: in Unity the scene holds these objects and their settings. Here they
// are built in code with the real scripts; prefabs wait under an inactive holder, and the assets
// that the scripts load (blank clips, the shot, the explosion) are registered once.
using System.Collections.Generic;
using UnityEngine;

public static class Level
{
    /// <summary>
    /// Register runs once before the first load. SetLevel stores Build for index 0, and Build runs
    /// again on every Application.LoadLevel(0). The assets registered here are made only once and
    /// survive each load, because AddAsset takes them out of the scene.
    /// </summary>
    public static void Register()
    {
        Engine.SetLevel(0, Build);
        // The shot and the explosion are made under this inactive holder so their scripts stay
        // asleep until AddAsset detaches them; the empty holder itself is left behind.
        var holder = Hidden("Assets");
        var shot = Make("tankProjectile", holder.transform, Vector3.zero);
        shot.AddComponent<Projectile>();
        shot.AddComponent<Rigidbody>();
        shot.AddComponent<SphereCollider>().radius = 0.6f;
        Engine.AddAsset("tankProjectile", shot);
        var explosion = Make("smallExplosion", holder.transform, Vector3.zero);
        explosion.AddComponent<ParticleSystem>();
        explosion.AddComponent<DestroyAfter>();
        Engine.AddAsset("smallExplosion", explosion);
        // Each clip is keyed "Audio/" plus its name, the path that Resources.Load looks up, so a
        // name left out of this list loads as null.
        foreach (var sound in new[] { "roar", "laser", "wybuch_zawalenie", "tank shot", "kaczka", "car crash", "smierc" })
            Engine.AddAsset("Audio/" + sound, new AudioClip(sound, 1.5f));
    }

    /// <summary>
    /// SetParent with false keeps the new object's local values instead of a world pose, and
    /// localPosition is set only after parenting, so it is measured from the parent.
    /// </summary>
    static GameObject Make(string name, Transform parent, Vector3 localPosition)
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent, false);
        g.transform.localPosition = localPosition;
        return g;
    }

    /// <summary>
    /// Starting inactive keeps every script added later from getting Awake or OnEnable until
    /// SetActive(true), so their fields can be wired first.
    /// </summary>
    static GameObject Hidden(string name)
    {
        var g = new GameObject(name);
        g.SetActive(false);
        return g;
    }

    /// <summary>
    /// The renderer sits on its own child named "Mesh" and gets one named Material per argument, in
    /// the order given; Mesh(g, "AAAAAA", "Skin") gives two slots.
    /// </summary>
    static void Mesh(GameObject g, params string[] materials)
    {
        var rend = Make("Mesh", g.transform, Vector3.zero).AddComponent<MeshRenderer>();
        rend.materials = System.Array.ConvertAll(materials, m => new Material { name = m });
    }

    /// <summary>
    /// Runs on each load of level 0. Prefabs stay under an inactive "Prefabs" holder as templates,
    /// while scene objects are made as hidden roots and collected. Only the last loop turns the
    /// roots on, so every cross-reference (camera to player, player to enemy, spawners to prefabs)
    /// is set before any script wakes.
    /// </summary>
    static void Build()
    {
        var prefabs = Hidden("Prefabs").transform;
        var roots = new List<GameObject>();
        GameObject Root(string name, Vector3 at)
        {
            var g = Hidden(name);
            g.transform.position = at;
            roots.Add(g);
            return g;
        }

        // The camera sits about 20 units from the origin, sqrt(10² + 17.3²) ≈ 19.98, which matches
        // distance 20 below, and looks down at about 30 degrees, atan(10 / 17.3).
        var cameraObject = Root("Main Camera", new Vector3(0, 10, -17.3f));
        cameraObject.transform.LookAt(Vector3.zero);
        cameraObject.AddComponent<Camera>();
        var cameraController = cameraObject.AddComponent<CameraController>();
        cameraController.distance = 20;
        cameraController.zoomOutDistance = 35;

        var audioPrefab = Make("Audio", prefabs, Vector3.zero);
        audioPrefab.AddComponent<AudioSource>();
        audioPrefab.AddComponent<DestroyAfter>().enabled = false;
        Root("AudioManager", Vector3.zero).AddComponent<AudioManager>().audioPrefab = audioPrefab;
        Root("Theme", Vector3.zero).AddComponent<AudioSource>().clip = new AudioClip("theme", 120);
        Root("LOGO", new Vector3(0, 12, 5));

        // Rubble pieces sit at x = -1, 0 and 1, one unit up; Building keeps this prefab as the
        // thing to put in its place.
        var rubble = Make("Rubble", prefabs, Vector3.zero);
        for (int i = 0; i < 3; i++)
            Make("Piece", rubble.transform, new Vector3(i - 1, 1, 0)).AddComponent<DestroyAfter>().enabled = false;
        var building = Make("Building", prefabs, Vector3.zero);
        building.AddComponent<Building>().destroyedReplacementPrefab = rubble;
        var buildingCollider = building.AddComponent<SphereCollider>();
        // A centre 1.5 up with radius 2 makes the sphere span from 0.5 below the building's origin
        // to 3.5 above it.
        buildingCollider.center = new Vector3(0, 1.5f, 0);
        buildingCollider.radius = 2;
        Mesh(building, "Walls");
        var tree = Make("Tree", prefabs, Vector3.zero);
        tree.AddComponent<Tree>();
        tree.AddComponent<SphereCollider>();

        var intro = Make("CityIntro", prefabs, Vector3.zero);
        // Crates go at x = -2, 0 and 2 (i * 2 - 2), 3 up and 4 ahead; being kinematic, they are
        // not moved by forces.
        for (int i = 0; i < 3; i++)
            Make("Crate", intro.transform, new Vector3(i * 2 - 2, 3, 4)).AddComponent<Rigidbody>().isKinematic = true;
        var city = Root("City", Vector3.zero);
        var spawnerOfCity = city.AddComponent<CitySpawner>();
        // The city is generated around the camera's transform, not the player's.
        spawnerOfCity.generateAround = cameraObject.transform;
        spawnerOfCity.segmentSize = 10;
        spawnerOfCity.visibleSegments = 5;
        var generator = city.AddComponent<ProceduralCityGenerator>();
        generator.roadIntro = intro;
        generator.roadCrossPrefab = Make("RoadCross", prefabs, Vector3.zero);
        generator.roadStraightPrefab = Make("RoadStraight", prefabs, Vector3.zero);
        // The same buildingElement and treeElement instances are shared by both city objects,
        // listed in opposite order, so a change to either one's fields shows up in Block and Park
        // alike.
        var buildingElement = new ProceduralCityGenerator.CityElement { prefab = building, spawnOnStart = true, minDistance = 2 };
        var treeElement = new ProceduralCityGenerator.CityElement { prefab = tree, minDistance = 1 };
        generator.cityPrefabs = new[]
        {
            new ProceduralCityGenerator.CityObject { prefab = Make("Block", prefabs, Vector3.zero), spawnOnStart = true,
                elements = new[] { buildingElement, treeElement } },
            new ProceduralCityGenerator.CityObject { prefab = Make("Park", prefabs, Vector3.zero),
                elements = new[] { treeElement, buildingElement } },
        };

        var human = Make("Human", prefabs, Vector3.zero);
        human.AddComponent<Human>();
        human.AddComponent<Rigidbody>();
        human.AddComponent<SphereCollider>();
        Mesh(human, "Skin");
        human.AddComponent<DestroyIfNotVisibleFor>();
        var tank = Make("Tank", prefabs, Vector3.zero);
        // The barrel sits 1 up and 1.5 ahead of the tank's centre, on the edge of its 1.5-radius
        // collider along local z.
        tank.AddComponent<Tank>().shootFrom = Make("Barrel", tank.transform, new Vector3(0, 1, 1.5f)).transform;
        tank.AddComponent<Rigidbody>().mass = 10;
        tank.AddComponent<SphereCollider>().radius = 1.5f;
        Mesh(tank, "Armour");
        tank.AddComponent<DestroyIfNotVisibleFor>();
        var spawner = Root("Spawner", Vector3.zero).AddComponent<Spawner>();
        // Both curves ease from 0.5 at time 0 to their end value at 60 and stay flat after that.
        // At time 30 smoothstep gives 0.5, so the human curve reads 0.5 + 1.5 * 0.5 = 1.25 and the
        // tank curve 0.5 + 0.5 * 0.5 = 0.75.
        spawner.spawners = new[]
        {
            new Spawner.SpawnerConfig { objectPrefab = human, spawning = AnimationCurve.EaseInOut(0, 0.5f, 60, 2),
                spawnDistanceFrom = 20, spawnDistanceTo = 40, spawnRandomOffset = new Vector2(0, 1) },
            new Spawner.SpawnerConfig { objectPrefab = tank, minPowerState = 1, maxSpawned = 3,
                spawning = AnimationCurve.EaseInOut(0, 0.5f, 60, 1), spawnDistanceFrom = 30, spawnDistanceTo = 45,
                spawnRandomOffset = new Vector2(0, 1) },
        };

        // The enemy root is turned 180 degrees about y after its balloons are built, so it faces
        // -z. The final loop leaves it inactive, and player.enemy holds its Enemy component while
        // it sleeps.
        var enemy = Creature(Root("Enemy", Vector3.zero), 3);
        enemy.transform.rotation = Quaternion.AngleAxis(180, Vector3.up);
        var rival = enemy.AddComponent<Enemy>();
        var playerObject = Creature(Root("Player", Vector3.zero), 3);
        var player = playerObject.AddComponent<Player>();
        player.enemy = rival;
        player.maxPointsPerPowerState = new List<int> { 5, 8, 12 };
        playerObject.AddComponent<AudioSource>();
        player.inflate = new AudioClip("inflate", 0.5f);
        player.deflate = new AudioClip("deflate", 0.5f);
        // Creature puts the Compressor on the root, so GetComponent on playerObject finds it; the
        // camera follows the first, upright balloon.
        cameraController.follow = new List<Transform> { playerObject.GetComponent<Compressor>().firstBalloon.transform };

        // Roots wake in the order they were made, camera first; the enemy is the only root
        // skipped.
        foreach (var root in roots)
            if (root != enemy) root.SetActive(true);
    }

    /// <summary>
    /// A chain of balloons under root: the first upright on the floor, the others turned so that
    /// their local x, which the air stretches, points up; each joint holds the bottom of a balloon
    /// to the top of the one before it.
    /// </summary>
    static GameObject Creature(GameObject root, int count)
    {
        var compressor = root.AddComponent<Compressor>();
        compressor.pumpPower = 0.3f;
        compressor.unPumpPower = 0.1f;
        compressor.pumpingForce = 8;
        compressor.firstMovementSpeed = 60;
        compressor.lastMovementForce = 300;
        compressor.healthyColor = new Color(0.2f, 0.8f, 0.2f);
        compressor.injuredColor = new Color(0.9f, 0.1f, 0.1f);
        var laserFire = Make("LaserFire", root.transform, Vector3.zero);
        laserFire.AddComponent<ParticleSystem>();
        laserFire.SetActive(false);
        compressor.laserFire = laserFire.GetComponent<ParticleSystem>();
        // previous carries the balloon from the last pass so each new balloon can be linked from
        // the one below it. count must be at least 1, or previous is still null when lastBalloon
        // is set.
        Balloon previous = null;
        for (int i = 0; i < count; i++)
        {
            // Local heights: the first balloon sits at 0, then 0.45 + 0.1 * i, giving 0.55 and
            // 0.65 in a chain of three.
            var g = Make("Balloon", root.transform, new Vector3(0, i == 0 ? 0 : 0.45f + 0.1f * i, 0));
            var body = g.AddComponent<Rigidbody>();
            g.AddComponent<SphereCollider>();
            var balloon = g.AddComponent<Balloon>();
            // Every balloon starts with an empty nextBalloons array; a balloon followed by another
            // gets a one-element array, so the last one keeps the empty array.
            balloon.nextBalloons = new Balloon[0];
            Mesh(g, "AAAAAA", "Skin");
            if (i == 0)
            {
                body.mass = 10;
                g.AddComponent<Animator>();
                compressor.firstBalloonLegs = Make("Legs", g.transform, new Vector3(0, -0.5f, 0)).transform;
                compressor.firstBalloon = balloon;
            }
            else
            {
                // Turning 90 degrees about z maps local x onto up, so the stretch axis points up
                // and local -x is the balloon's bottom, where anchor (-0.5, 0, 0) sits.
                g.transform.localRotation = Quaternion.AngleAxis(90, Vector3.forward);
                var joint = g.AddComponent<ConfigurableJoint>();
                joint.anchor = new Vector3(-0.5f, 0, 0);
                // The first balloon is upright, so its top is local (0, 0.5, 0); later balloons
                // are turned, so their top is local +x, (0.5, 0, 0).
                joint.connectedAnchor = i == 1 ? new Vector3(0, 0.5f, 0) : new Vector3(0.5f, 0, 0);
                previous.nextBalloons = new[] { balloon };
            }
            previous = balloon;
        }
        previous.lastBalloon = true;
        var laser = Make("LaserParticles", previous.transform, Vector3.zero);
        // With count above 1 the last balloon is turned 90 degrees; setting the world rotation to
        // the root's cancels that, so the laser lines up with the root's axes. As a child, it then
        // follows the root when the root is turned later, as the enemy is.
        laser.transform.rotation = root.transform.rotation;
        laser.AddComponent<ParticleSystem>();
        var indicator = Make("GroundIndicator", previous.transform, Vector3.zero);
        indicator.AddComponent<TriggerIndicator>();
        var trigger = indicator.AddComponent<SphereCollider>();
        // As a trigger, the 0.3 sphere on the last balloon reports overlaps without pushing
        // anything.
        trigger.isTrigger = true;
        trigger.radius = 0.3f;
        return root;
    }
}
