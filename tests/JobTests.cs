/*
 * Tests of the intro, of walking and pushing with the two sticks, of filling and emptying the
 * chain, of building the city around the camera and of spawning people and tanks. Some tests step
 * the engine frame by frame with Engine.Step to time events, and others play held input through
 * Game.Play. Results are read from balloon scales, rigidbody flags and velocities, console clips,
 * and the objects that FindObjectsOfType returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

public class JobTests
{
    [Fact]
    public void IntroGrowsTheChainAndTheFirstSpaceReleasesIt()
    {
        var player = Load();
        var compressor = player.compressor;
        var grewAt = new List<float>();
        for (int count = 3, i = 0; i < 70; i++)
        {
            Engine.Step();
            if (Balloons(player).Length != count) { count = Balloons(player).Length; grewAt.Add(Time.time); }
        }
        Assert.Equal(player.startingPumps, grewAt.Count);
        Assert.InRange(grewAt[1] - grewAt[0], 0.5f, 0.54f);
        Assert.True(compressor.lastBalloon.GetComponent<Rigidbody>().isKinematic);

        // The logo is kept before it is destroyed, because GameObject.Find returns nothing for it
        // afterwards.
        var logo = GameObject.Find("LOGO");
        Play(0.02f, "Space");
        Assert.True(Heard("roar") && Heard("theme"));
        Assert.All(GameObject.Find("CityIntro(Clone)").GetComponentsInChildren<Rigidbody>(), r => Assert.False(r.isKinematic));
        Assert.False(compressor.lastBalloon.GetComponent<Rigidbody>().isKinematic);
        // Single also checks that the camera follows nothing but the last balloon.
        Assert.Same(compressor.lastBalloon.transform, CameraController.get.follow.Single());
        Play(0.5f);
        Assert.True(logo.transform.position.y > 20);
        Play(0.5f);
        Assert.Null(GameObject.Find("LOGO"));
    }

    [Fact]
    public void AxesWalkTheCreatureAndTheSecondStickPushesItsTop()
    {
        var compressor = Started().compressor;
        var first = compressor.firstBalloon.transform;
        Play(0.5f, "Horizontal=1");
        Assert.True(first.position.x > 20);
        Assert.True(Vector3.Angle(compressor.firstBalloonLegs.forward, Vector3.right) < 1);
        Assert.True(compressor.walking);
        Play(0.5f);
        Assert.False(compressor.walking);
        Play(0.02f, "Horizontal2=0.4");
        Assert.True(Math.Abs(compressor.lastBalloon.GetComponent<Rigidbody>().velocity.x) < 0.01f);
        Play(0.02f, "Horizontal2=1");
        Assert.True(compressor.lastBalloon.GetComponent<Rigidbody>().velocity.x > 0.5f);
    }

    /// <summary>
    /// Air is the share of a balloon's base scale it has now: for example, a localScale.x of 0.5
    /// against a baseScale.x of 1 gives 0.5. The tests treat 1 as full and 0.1 as empty.
    /// </summary>
    static float Air(Balloon b) => b.transform.localScale.x / b.baseScale.x;

    [Fact]
    public void SpaceFillsTheChainFromTheRootAndLettingGoEmptiesItFromTheTip()
    {
        var balloons = Balloons(Started());
        var tip = balloons.Last();
        float height = tip.transform.position.y;
        Play(0.2f, "Space");
        Assert.True(Air(balloons[1]) > 0.5f && Air(tip) < 0.11f);
        Play(1, "Space");
        Assert.All(balloons.Skip(1), b => Assert.InRange(Air(b), 0.9f, 1));
        Assert.True(tip.transform.position.y > height + 3);
        Assert.All(balloons, b => Assert.True(b.CanAffectForce()));
        // Lifting the third balloon 5 units out of place must make CanAffectForce false for it.
        balloons[2].transform.position += Vector3.up * 5;
        Assert.False(balloons[2].CanAffectForce());
        Play(0.1f);
        Assert.True(Air(tip) < Air(balloons[1]));
        Play(1);
        Assert.All(balloons.Skip(1), b => Assert.Equal(0.1f, Air(b), 2));
    }

    static readonly string[] TileNames = { "CityIntro(Clone)", "RoadCross(Clone)", "RoadStraight(Clone)", "Block(Clone)", "Park(Clone)" };

    /// <summary>
    /// The centre is the grid cell nearest the point generateForwardOfCamera ahead of
    /// generateAround. The expected count is every cell offset (x, y) whose length is under
    /// visibleSegments. For visibleSegments = 2 that gives the centre, 4 side cells and 4 diagonal
    /// cells, 9 in all, because (±2, 0) has length exactly 2 and is left out. Each tile's own cell
    /// must also lie within that distance of the centre.
    /// </summary>
    static void AssertCityAroundCamera(CitySpawner city)
    {
        var around = city.generateAround;
        var ahead = around.position + around.forward * city.generateForwardOfCamera;
        var centre = new Vector2(Mathf.RoundToInt(ahead.x / city.segmentSize), Mathf.RoundToInt(ahead.z / city.segmentSize));
        // Tiles are the root transforms with one of the five tile names.
        var tiles = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null && TileNames.Contains(t.name)).ToList();
        int expected = 0;
        for (int x = -city.visibleSegments; x <= city.visibleSegments; x++)
            for (int y = -city.visibleSegments; y <= city.visibleSegments; y++)
                if (new Vector2(x, y).magnitude < city.visibleSegments) expected++;
        Assert.Equal(expected, tiles.Count);
        Assert.All(tiles, t => Assert.True(Vector2.Distance(new Vector2(t.position.x, t.position.z) / city.segmentSize, centre) < city.visibleSegments));
    }

    [Fact]
    public void TheCityIsBuiltAroundTheCameraAndRemovedBehindIt()
    {
        Load();
        Engine.Step();
        var city = UnityEngine.Object.FindObjectOfType<CitySpawner>();
        AssertCityAroundCamera(city);
        // Single makes the test fail when no tile, or more than one, stands at that spot.
        string TileAt(float x, float z) => UnityEngine.Object.FindObjectsOfType<Transform>()
            .Single(t => t.parent == null && TileNames.Contains(t.name) && t.position == new Vector3(x, 0, z)).name;
        Assert.Equal("CityIntro(Clone)", TileAt(0, 0));
        foreach (var side in new[] { -10f, 10f })
        {
            Assert.Equal("RoadStraight(Clone)", TileAt(side, 0));
            Assert.Equal("RoadStraight(Clone)", TileAt(0, side));
            Assert.Equal("RoadCross(Clone)", TileAt(side, side));
        }
        Play(1.5f);
        // Three seconds of Space with walking forward must remove the intro tile and rebuild the
        // city around the camera's new place.
        Play(3, "Space Vertical=1");
        Assert.Null(GameObject.Find("CityIntro(Clone)"));
        AssertCityAroundCamera(city);
    }

    [Fact]
    public void PeopleAndThenTanksAreSpawnedAroundThePlayerUntilItDies()
    {
        var player = Started();
        var seen = new HashSet<Human>(UnityEngine.Object.FindObjectsOfType<Human>());
        int most = 0;
        // HashSet.Add returns true only for a human not seen before, so each human's distance is
        // checked once, in the step it first appears. Over the 1000 steps no tank may appear, and
        // the highest number of humans alive at once must be exactly 5.
        for (int i = 0; i < 1000; i++)
        {
            Engine.Step();
            foreach (var human in UnityEngine.Object.FindObjectsOfType<Human>().Where(seen.Add))
                Assert.InRange(Vector3.Distance(human.transform.position, player.bottomPosition), 19, 41);
            most = System.Math.Max(most, Count<Human>());
            Assert.Equal(0, Count<Tank>());
        }
        Assert.Equal(5, most);

        // Two presses of I, then 5.5 s of play, must bring powerState to MEDIUM, and 6 s more must
        // bring tanks.
        Press(KeyCode.I, 2);
        Play(5.5f);
        Assert.Equal(Player.PowerState.MEDIUM, player.powerState);
        Play(6);
        Assert.NotEqual(0, Count<Tank>());

        for (int i = 0; i < 5; i++) Balloons(player)[1].Hit(HittableBehaviour.HitType.TANK_PROJECTILE);
        Play(0.1f);
        // The humans and tanks are snapshotted just after the player dies. Any found 6 s later
        // must be in that snapshot, so nothing new spawns after the death.
        var before = UnityEngine.Object.FindObjectsOfType<HittableBehaviour>().Where(h => h is Human || h is Tank).ToList();
        Play(6);
        Assert.All(UnityEngine.Object.FindObjectsOfType<HittableBehaviour>().Where(h => h is Human || h is Tank), h => Assert.Contains(h, before));
    }
}
