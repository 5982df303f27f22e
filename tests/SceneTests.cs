/*
 * Checks scene-level behaviour: the camera follows its target and shakes, AudioManager plays clips
 * through prefab copies, explosions and off-camera humans are removed on a timer, and the
 * indicator under the last balloon reports overlap.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

public class SceneTests
{
    [Fact]
    public void TheCameraFollowsItsTargetAndShakesWhenABuildingIsHit()
    {
        var player = Started();
        var camera = CameraController.get.transform;
        Play(2);
        // The expected camera offset is distance units straight back, rotated by angleX about the
        // x axis.
        var offset = Quaternion.AngleAxis(CameraController.get.angleX, Vector3.right) * (-Vector3.forward * CameraController.get.distance);
        Assert.True(Vector3.Distance(camera.position, player.compressor.lastBalloon.transform.position + offset) < 0.1f);
        var gone = Place(TreePrefab, new Vector3(0, 0, 30));
        // Destroying a transform the camera follows must not pull the camera off the last balloon.
        CameraController.get.follow.Add(gone.transform);
        Object.Destroy(gone);
        Play(2);
        Assert.True(Vector3.Distance(camera.position, player.compressor.lastBalloon.transform.position + offset) < 0.1f);

        ClearCity();
        var building = Place(BuildingPrefab, player.bottomPosition + new Vector3(0, 0, 12));
        Engine.SetKey(KeyCode.Space, true);
        Engine.SetAxis("Vertical", 1);
        var path = new List<Vector3>();
        for (int i = 0; i < 60; i++) { Engine.Step(); path.Add(camera.position); }
        // Each jolt is the second difference of consecutive camera positions (i from 1 to 58), so
        // it measures the step-to-step change in velocity.
        var jolts = Enumerable.Range(1, path.Count - 2).Select(i => (path[i + 1] - 2 * path[i] + path[i - 1]).magnitude).ToList();
        // Steps 11–20 must be smooth (below 0.1), but the building hit must cause at least one
        // jolt above 0.3.
        Assert.True(jolts.Skip(10).Take(10).Max() < 0.1f && jolts.Max() > 0.3f);
    }

    [Fact]
    public void AudioManagerPlaysAClipThroughACopyOfItsPrefabUntilTheClipEnds()
    {
        Load();
        Engine.Step();
        AudioManager.get.PlaySound("roar");
        // "(Clone)" is the suffix Unity gives an instantiated copy of a prefab.
        var copy = GameObject.Find("Audio(Clone)").GetComponent<AudioSource>();
        Assert.True(Heard("roar") && copy.isPlaying && copy.clip.name == "roar");
        Play(1.4f);
        Assert.True(copy != null);
        Play(0.2f);
        // The copy lives past 1.4 s and is gone by 1.6 s.
        Assert.True(copy == null);
        AudioManager.get.PlaySound("silence");
        // For a clip name that cannot be played, a message is printed and no copy is created.
        Assert.Contains("Couldn't play silence", Printed);
        Assert.Null(GameObject.Find("Audio(Clone)"));
    }

    [Fact]
    public void TimedAndUnseenObjectsAreRemoved()
    {
        Started();
        var explosion = Particles.SpawnExplosion();
        Play(0.9f);
        Assert.True(explosion != null);
        Play(0.2f);
        // The explosion is removed between 0.9 and 1.1 s after it spawns.
        Assert.True(explosion == null);

        var seen = Place(HumanPrefab, new Vector3(0, 0, 20));
        var unseen = Place(HumanPrefab, new Vector3(0, 0, -40));
        Play(5.1f);
        // After 5.1 s the human at z = −40 is gone, while the one at z = 20 remains.
        Assert.True(unseen == null && seen != null);
        seen.transform.position = new Vector3(0, 0, -40);
        // Zeroing the velocity keeps the moved human at z = −40.
        seen.GetComponent<Rigidbody>().velocity = Vector3.zero;
        var late = Place(HumanPrefab, new Vector3(0, 0, -40));
        Play(4.5f);
        Assert.True(seen != null && late != null);
        Play(0.6f);
        // Once the human is moved, it lasts as long as one placed there fresh: both survive 4.5 s
        // and are gone by 5.1 s.
        Assert.True(seen == null && late == null);
    }

    [Fact]
    public void TheLastBalloonsIndicatorReportsAColliderInsideIt()
    {
        var player = Started();
        Play(1, "Space");
        var indicator = player.compressor.lastBalloonGroundedIndicator;
        Assert.False(indicator.colliding);
        var tree = Place(TreePrefab, indicator.transform.position);
        Play(0.04f, "Space");
        // A tree placed at the indicator's position is reported within 0.04 s, and the report
        // clears once the tree moves 10 units away.
        Assert.True(indicator.colliding);
        tree.transform.position += new Vector3(10, 0, 0);
        Play(0.04f, "Space");
        Assert.False(indicator.colliding);
    }
}
