/*
 * Tests that the creature's compressing chain crushes people, buildings and tanks, that tank shots
 * hurt balloons, and that losing a balloon ends the run. Each test starts with Game.Started, which
 * reloads level 0 and ends the intro. It then places prefabs next to the chain and plays timed key
 * and axis input, with Space filling the chain and the vertical axis walking it. Results are
 * checked through the clips printed to the console, the destroyed-equals-null comparison and the
 * colours of the balloons' materials.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

public class CrushTests
{
    /// <summary>
    /// The first human gets Space alone, and the second gets walking alone; neither may die. Each
    /// is destroyed, and the time played afterwards lets that happen before the next one is placed.
    /// Only the third human, given Space and walking together, has to die.
    /// </summary>
    [Fact]
    public void PeopleFleeAndDieOnlyUnderAFastCompressingChain()
    {
        var player = Started();
        var first = player.compressor.firstBalloon;
        var slow = Place(HumanPrefab, first.transform.position + new Vector3(0, 0, 0.3f));
        Play(0.1f, "Space");
        Assert.NotNull(slow.GetComponent<Human>());
        Object.Destroy(slow);
        Play(1);

        var idle = Place(HumanPrefab, first.transform.position + new Vector3(0, 0, 8));
        Play(1, "Vertical=1");
        Assert.NotNull(idle.GetComponent<Human>());
        Assert.False(Heard("smierc"));
        Object.Destroy(idle);
        Play(0.5f);

        var human = Place(HumanPrefab, first.transform.position + new Vector3(0, 0, 8));
        Play(0.1f);
        // A human placed 8 units from the first balloon must already be more than 8.1 units away
        // after 0.1 s, so it has moved away from the chain.
        Assert.True(Vector3.Distance(human.transform.position, first.transform.position) > 8.1f);
        Play(2, "Space Vertical=1");
        // human is never a null reference, so Assert.Null would fail; the overloaded == counts a
        // destroyed object as null.
        Assert.True(human == null);
        Assert.True(Heard("smierc"));
        // Only the first balloon's gauge takes the powerup colour; the balloon after it stays
        // white.
        Same(player.compressor.powerupColor, Gauge(first));
        Same(Color.white, Gauge(first.nextBalloons[0]));
    }

    [Fact]
    public void AFastCompressingChainBreaksABuildingOverThreeHitsASecondApart()
    {
        // Rubble is counted by the name of its transform.
        int Rubble() => Object.FindObjectsOfType<Transform>().Count(t => t.name == "Rubble(Clone)");
        var player = Started();
        var building = Place(BuildingPrefab, new Vector3(0, 0, -6)).GetComponent<Building>();
        Play(0.3f, "Space");
        Play(0.6f, "Space Vertical=-1");
        Assert.Equal(1, Rubble());
        Assert.All(building.GetComponentsInChildren<Renderer>(), r => Assert.False(r.enabled));
        Play(0.6f, "Space Vertical=1");
        Play(0.6f, "Space Vertical=-1");
        Assert.True(building != null);
        Play(0.6f, "Space Vertical=1");
        Assert.True(building != null);
        Play(0.6f, "Space Vertical=-1");
        Assert.True(building == null);
        Assert.True(Heard("wybuch_zawalenie"));
        Assert.All(GameObject.Find("Rubble(Clone)").GetComponentsInChildren<DestroyAfter>(), d => Assert.True(d.enabled));
        // A second building is damaged once, and then a laser hit more than a second later removes
        // it. That removal must add no rubble, which the count taken before the laser checks.
        var damaged = Place(BuildingPrefab, player.bottomPosition + new Vector3(0, 0, -6)).GetComponent<Building>();
        Play(0.3f, "Space");
        Play(0.6f, "Space Vertical=-1");
        Assert.All(damaged.GetComponentsInChildren<Renderer>(), r => Assert.False(r.enabled));
        int rubble = Rubble();
        Play(1.1f);
        damaged.Hit(HittableBehaviour.HitType.PLAYER_LASER);
        Play(0.02f);
        Assert.True(damaged == null);
        Assert.Equal(rubble, Rubble());
        var balloons = Balloons(player);
        // After the building hits, the gauge of the third balloon in depth order shows the powerup
        // colour and the fourth stays white.
        Same(player.compressor.powerupColor, Gauge(balloons[2]));
        Same(Color.white, Gauge(balloons[3]));
    }

    [Fact]
    public void TanksChaseAndShootWhileSeenAndACompressingChainCrushesThem()
    {
        var player = Started();
        var unseen = Place(TankPrefab, new Vector3(0, 0, -40));
        // Switching off DestroyIfNotVisibleFor keeps the tank, placed 40 units behind, alive for
        // the whole second, so a missing shot cannot come from the tank having been removed.
        unseen.GetComponent<DestroyIfNotVisibleFor>().enabled = false;
        Play(1);
        Assert.False(Heard("tank shot"));
        Object.Destroy(unseen);

        // The destroyed tank and the cleared city only go at the end of the next step, and Play(1)
        // below runs that step.
        ClearCity();
        var tank = Place(TankPrefab, new Vector3(0, 0, 70)).GetComponent<Tank>();
        var body = tank.GetComponent<Rigidbody>();
        Play(1);
        // After one second the tank placed at z = 70 must have moved below z = 67 and be driving
        // at more than 5 units per second toward the player, along -z.
        Assert.True(tank.transform.position.z < 67 && body.velocity.z < -5);
        while (Vector3.Distance(tank.transform.position, player.bottomPosition) >= tank.attackDistance) Engine.Step();
        Engine.Step();
        Assert.True(Heard("tank shot"));
        Assert.NotEqual(0, Count<Projectile>());
        // Zeroing the velocity and checking it 0.2 s later shows the tank, once in range, no
        // longer drives across the ground.
        body.velocity = Vector3.zero;
        Play(0.2f);
        Assert.True(new Vector2(body.velocity.x, body.velocity.z).magnitude < 0.01f);

        Play(3, "Space Vertical=1");
        Assert.True(Heard("car crash"));
        Same(player.compressor.powerupColor, Gauge(player.compressor.firstBalloon));
        Play(1.5f);
        Assert.True(tank == null);
    }

    [Fact]
    public void AShotHurtsTheBalloonItMeetsAndIsGoneAfterAnyContact()
    {
        var player = Started();
        Play(1, "Space");
        var target = Balloons(player)[2];
        var shot = Resources.Load<GameObject>("tankProjectile");
        for (int i = 0; i < 3; i++)
        {
            var fired = Place(shot, target.transform.position + new Vector3(0, 0, -10));
            Play(0.2f, "Space");
            Assert.True(fired == null);
        }
        Same(Color.Lerp(player.compressor.healthyColor, player.compressor.injuredColor, 1 / 3f), Skin(target));

        var tree = Place(TreePrefab, new Vector3(20, 0, 0));
        var stray = Place(shot, new Vector3(20, 0, -10));
        Play(0.2f, "Space");
        Assert.True(stray == null && tree != null);
    }

    [Fact]
    public void ABalloonThatLosesAllHpTakesTheChainDownAndTheLevelRestarts()
    {
        var player = Started();
        for (int i = 0; i < 5; i++) Balloons(player)[2].Hit(HittableBehaviour.HitType.TANK_PROJECTILE);
        Play(0.1f);
        Assert.True(Player.get == null);
        Play(3);
        Assert.Equal(0, Count<Balloon>());
        Play(5);
        Assert.True(Player.get != null && Player.get != player && Player.get.compressor != null);
    }
}
