/*
 * Shared helpers for the game tests. Load resets the engine, captures console output and opens
 * level 0. Play, and Press built on it, drive the game through the example's own input line. The
 * remaining helpers read results: clips heard, balloon colours, prefabs taken from the level's
 * spawners and city generator, and object counts. All tests share the engine's static state and
 * the redirected console, so the assembly turns off parallel test runs.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads level 0 from example/Level.cs and plays input as the example does.</summary>
static class Game
{
    /// <summary>
    /// Level.Register runs once per test process; the flag stays set across tests.
    /// </summary>
    static bool registered;
    static StringWriter console;

    public static Player Load()
    {
        // A fixed seed makes the random choices the same in every test.
        UnityEngine.Random.InitState(7);
        if (!registered) Level.Register();
        registered = true;
        Engine.ReleaseAll();
        // A fresh writer per load means Heard and Printed only see output from the current test.
        console = new StringWriter();
        Console.SetOut(console);
        Application.LoadLevel(0);
        return Player.get;
    }

    /// <summary>Level 0 with its intro ended by the first Space.</summary>
    public static Player Started()
    {
        // Started plays 1.5 s of intro and then a 0.02 s Space to end it.
        var player = Load();
        Play(1.5f);
        Play(0.02f, "Space");
        return player;
    }

    /// <summary>Holds the keys and axes named, through the example's own input line, for that long.</summary>
    public static void Play(float seconds, string held = "") =>
        Assert.True(Program.Play(FormattableString.Invariant($"{seconds} {held}")));

    public static void Press(KeyCode key, int times = 1)
    {
        // Each press is a 0.02 s hold followed by a 0.02 s release, so the key is up between
        // presses.
        for (int i = 0; i < times; i++) { Play(0.02f, key.ToString()); Play(0.02f); }
    }

    /// <summary>
    /// The trailing newline stops one clip name from matching a longer one that starts with it; for
    /// example, "tank" does not match "tank shot".
    /// </summary>
    public static bool Heard(string clip) => console.ToString().Contains("♪ " + clip + "\n");
    public static string Printed => console.ToString();

    /// <summary>
    /// Balloons come back in depth order, which the tests index into.
    /// </summary>
    public static Balloon[] Balloons(Component creature) =>
        creature.GetComponentsInChildren<Balloon>().OrderBy(b => b.depth).ToArray();
    public static Color Gauge(Balloon b) => b.GetComponentInChildren<MeshRenderer>().materials[0].color;
    public static Color Skin(Balloon b) => b.GetComponentInChildren<MeshRenderer>().materials[1].color;
    /// <summary>
    /// Alpha is ignored, and the summed RGB difference must stay under 0.001. For example, channels
    /// 0.5, 0.5, 0.5 against 0.5004, 0.5, 0.4995 differ by 0.0009 in total and pass.
    /// </summary>
    public static void Same(Color expected, Color actual) =>
        Assert.True(Math.Abs(expected.r - actual.r) + Math.Abs(expected.g - actual.g) + Math.Abs(expected.b - actual.b) < 1e-3,
            $"expected {expected}, got {actual}");

    /// <summary>
    /// The spawner list order fixes which prefab is which: index 0 is the human and index 1 the
    /// tank.
    /// </summary>
    public static GameObject HumanPrefab => UnityEngine.Object.FindObjectOfType<Spawner>().spawners[0].objectPrefab;
    public static GameObject TankPrefab => UnityEngine.Object.FindObjectOfType<Spawner>().spawners[1].objectPrefab;
    static ProceduralCityGenerator City => UnityEngine.Object.FindObjectOfType<ProceduralCityGenerator>();
    public static GameObject BuildingPrefab => City.cityPrefabs[0].elements[0].prefab;
    public static GameObject TreePrefab => City.cityPrefabs[0].elements[1].prefab;

    public static GameObject Place(GameObject prefab, Vector3 at)
    {
        // The clone is placed after Instantiate, by setting its world position.
        var g = UnityEngine.Object.Instantiate(prefab);
        g.transform.position = at;
        return g;
    }

    /// <summary>Clears the built city of what stands on it and of its people, for a free line of fire.</summary>
    public static void ClearCity()
    {
        // Destroy takes effect at the end of the step, so these objects are still found until the
        // next step runs.
        foreach (var h in UnityEngine.Object.FindObjectsOfType<Human>()) UnityEngine.Object.Destroy(h.gameObject);
        foreach (var b in UnityEngine.Object.FindObjectsOfType<Building>()) UnityEngine.Object.Destroy(b.gameObject);
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Tree>()) UnityEngine.Object.Destroy(t.gameObject);
    }

    /// <summary>
    /// Only objects active in the hierarchy are counted.
    /// </summary>
    public static int Count<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>().Length;
}
