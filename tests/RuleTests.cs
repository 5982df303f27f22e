/*
 * Checks rules of the balloon chain and the city generator: which hit types injure whose balloons,
 * how AddBalloonTo splices a balloon in and rewires the joints, and that the generator never puts
 * roads in adjacent columns.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

public class RuleTests
{
    [Fact]
    public void BalloonHitsAreFilteredByWhoseChainAndWhatHitsIt()
    {
        var player = Started();
        var compressor = player.compressor;
        var mine = Balloons(player)[1];
        // The player's own laser leaves its balloon white, but a tank projectile turns it
        // healthyColor.
        mine.Hit(HittableBehaviour.HitType.PLAYER_LASER);
        Same(Color.white, Skin(mine));
        mine.Hit(HittableBehaviour.HitType.TANK_PROJECTILE);
        Same(compressor.healthyColor, Skin(mine));

        player.enemy.Activate(0);
        var theirs = Balloons(player.enemy)[1];
        // The rival's balloon is the reverse: tank shots leave it white, while a player laser
        // moves it two thirds of the way toward injuredColor (t = 1 − 1/3 ≈ 0.667).
        theirs.Hit(HittableBehaviour.HitType.TANK_PROJECTILE);
        Same(Color.white, Skin(theirs));
        theirs.Hit(HittableBehaviour.HitType.PLAYER_LASER);
        Same(Color.Lerp(compressor.healthyColor, compressor.injuredColor, 1 - 1 / 3f), Skin(theirs));
    }

    [Fact]
    public void AnAddedBalloonIsWiredBetweenTheFirstAndItsNext()
    {
        var compressor = Started().compressor;
        var first = compressor.firstBalloon;
        var next = first.nextBalloons[0];
        int pumps = compressor.pumpsCount, count = Balloons(compressor).Length;
        // The new balloon goes right after first: depths become 0, 1, 2 along first, added, next.
        compressor.AddBalloonTo(first);
        var added = first.nextBalloons[0];
        Assert.NotSame(next, added);
        Assert.Same(next, added.nextBalloons.Single());
        // Added joints to first, and next now joints to added.
        Assert.Same(first.GetComponent<Rigidbody>(), added.GetComponent<Joint>().connectedBody);
        Assert.Same(added.GetComponent<Rigidbody>(), next.GetComponent<Joint>().connectedBody);
        // Next's connectedAnchor must equal the last balloon's.
        Assert.Equal(compressor.lastBalloon.GetComponent<ConfigurableJoint>().connectedAnchor, next.GetComponent<ConfigurableJoint>().connectedAnchor);
        Assert.Equal(new[] { 0, 1, 2 }, new[] { first.depth, added.depth, next.depth });
        // Depth counts from 0, so the last balloon's depth equals the old balloon count.
        Assert.Equal(count, compressor.lastBalloon.depth);
        Assert.Equal(pumps + 1, compressor.pumpsCount);
        Play(0.5f, "Space");
        // After 0.5 s of Space, each joint's two anchors, converted to world space, must lie
        // within 0.05 units of each other.
        Assert.All(Balloons(compressor).Skip(1), b =>
        {
            var joint = b.GetComponent<Joint>();
            var gap = joint.connectedBody.transform.TransformVector(joint.connectedAnchor) + joint.connectedBody.transform.position
                - b.transform.TransformVector(joint.anchor) - b.transform.position;
            Assert.True(gap.magnitude < 0.05f);
        });
    }

    [Fact]
    public void RoadsAreNeverLaidSideBySide()
    {
        Load();
        var generator = Object.FindObjectOfType<ProceduralCityGenerator>();
        // Covers the 81 columns from x = −40 to 40 at row 0 and keeps the columns whose generated
        // object's name starts with "Road".
        var roads = Enumerable.Range(-40, 81).Where(x =>
            generator.Generate(new Index(x, 0), 10).name.StartsWith("Road")).ToList();
        Assert.Contains(-1, roads);
        Assert.Contains(1, roads);
        Assert.True(roads.Count > 6);
        // No road column has a road immediately to its right.
        Assert.DoesNotContain(roads, x => roads.Contains(x + 1));
    }
}
