/*
 * Drives a started game through the statically imported Game helpers and checks the power mechanic
 * at set moments: how the gauge fills, when the laser fires, how the chain grows, how far the
 * camera sits and which power state follows. NextPowerState advances the player one power state,
 * and the second test calls it twice to reach LONG, where the rival joins the game. CameraDistance
 * backs the zoom checks.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

public class PowerTests
{
    /// <summary>
    /// Single() throws unless the camera follows exactly one transform, so each distance check also
    /// asserts there is a single target.
    /// </summary>
    static float CameraDistance() =>
        Vector3.Distance(CameraController.get.transform.position, CameraController.get.follow.Single().position);

    /// <summary>Presses I until the laser fires, then waits for it to end.</summary>
    static void NextPowerState(Player player)
    {
        // The five-press cap ends the loop if the laser never starts, and the extra 0.1 s after
        // laserDuration lets the laser finish before the caller checks the state.
        for (int i = 0; i < 5 && !player.compressor.laserGoingOn; i++) Press(KeyCode.I);
        Play(player.laserDuration + 0.1f);
    }

    [Fact]
    public void PointsFillTheGaugeAndAFullGaugeFiresTheLaserAndGrowsTheCreature()
    {
        var player = Started();
        var compressor = player.compressor;
        var balloons = Balloons(player);
        Press(KeyCode.I);
        // After one press, balloons at depth 0, 1 and 2 show the powerup colour and deeper ones
        // stay white.
        Assert.All(balloons, b => Same(b.depth < 3 ? compressor.powerupColor : Color.white, Gauge(b)));

        Play(1);
        ClearCity();
        // The building sits 30 units ahead of the last balloon along z, and it must be gone within
        // 0.5 s of the laser starting.
        var building = Place(BuildingPrefab, compressor.lastBalloon.transform.position + new Vector3(0, 0, 30));
        Press(KeyCode.I);
        Assert.True(compressor.laserGoingOn && Heard("laser") && Heard("roar"));
        Assert.All(balloons, b => Same(compressor.powerupColor, Gauge(b)));
        Play(0.5f);
        Assert.True(building == null);
        Play(2.1f);
        // After 2.6 s of laser the chain holds pumpsPerStage more balloons than before.
        Assert.Equal(balloons.Length + player.pumpsPerStage, Balloons(player).Length);
        Assert.InRange(CameraDistance(), 30, 40);
        Play(2.5f);
        Assert.False(compressor.laserGoingOn);
        Assert.Equal(Player.PowerState.MEDIUM, player.powerState);
        Assert.All(Balloons(player), b => Same(Color.white, Gauge(b)));
        Play(1);
        // The camera pulls back to 30–40 units during the laser and returns to 15–25 once it has
        // ended.
        Assert.InRange(CameraDistance(), 15, 25);
    }

    [Fact]
    public void AtLongTheRivalArrivesChasesCompressesAndFiresAndItsDeathRestarts()
    {
        var player = Started();
        NextPowerState(player);
        NextPowerState(player);
        Assert.Equal(Player.PowerState.LONG, player.powerState);
        var rival = player.enemy;
        var rivalFirst = rival.compressor.firstBalloon.transform;
        var distance = Vector3.Distance(rivalFirst.position, player.bottomPosition);
        // The rival starts 90–105 units from the player's bottom and must close more than 20 units
        // within one second.
        Assert.InRange(distance, 90, 105);
        Play(1);
        Assert.True(Vector3.Distance(rivalFirst.position, player.bottomPosition) < distance - 20);
        Play(2.5f);
        // The rival's chain length must equal three, plus startingPumps, plus two stages of
        // pumpsPerStage, plus three.
        Assert.Equal(3 + player.startingPumps + 2 * player.pumpsPerStage + 3, Balloons(rival).Length);

        var mine = Balloons(player)[1];
        mine.Hit(HittableBehaviour.HitType.TANK_PROJECTILE);
        // At LONG, a tank projectile leaves the player's balloon white.
        Same(Color.white, Skin(mine));
        var building = Place(BuildingPrefab, player.bottomPosition + new Vector3(6, 0, 0)).GetComponent<Building>();
        Play(0.6f, "Space Horizontal=1");
        Assert.True(building == null);

        bool compressed = false, relaxed = false;
        // Across 200 steps the rival's compressing flag must be seen both set and clear.
        for (int i = 0; i < 200; i++)
        {
            Engine.Step();
            compressed |= rival.compressor.compressing;
            relaxed |= !rival.compressor.compressing;
        }
        Assert.True(compressed && relaxed);

        // Eight GotPoints calls are enough to fire the rival's laser.
        for (int i = 0; i < 8; i++) rival.GotPoints();
        Assert.True(rival.compressor.laserGoingOn);
        Play(0.1f);
        foreach (var hit in new[] { 0, 1 }) Balloons(rival)[1].Hit(HittableBehaviour.HitType.PLAYER_LASER);
        Play(0.1f);
        // Two player-laser hits destroy the rival, which then compares equal to null through
        // Unity's overloaded equality.
        Assert.True(Heard("kaczka") && rival == null);
        Play(8);
        // Eight seconds later a different Player instance exists, and it has a compressor.
        Assert.True(Player.get != player && Player.get.compressor != null);
    }

    [Fact]
    public void TheFasterChainScoresOnceASecondAtMost()
    {
        var player = Started();
        var rival = player.enemy;
        // The rival is activated and then disabled so that it is present but does not act, which
        // leaves its gauge as a control.
        rival.Activate(0);
        rival.enabled = false;
        var mine = Balloons(player);
        Play(0.5f);
        Play(2, "Vertical=1");
        // After 2.5 s, including two seconds of moving, only the first gauge segment is lit.
        Same(player.compressor.powerupColor, Gauge(mine[0]));
        Same(Color.white, Gauge(mine[1]));
        Same(Color.white, Gauge(Balloons(rival)[0]));
        Play(1);
        Play(1, "Vertical=-1");
        // A second segment lights only after a further two seconds.
        Same(player.compressor.powerupColor, Gauge(mine[1]));
    }
}
