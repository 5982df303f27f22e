/*
 * Models one link of a balloon chain whose successors are held in nextBalloons, and most
 * operations walk that tree recursively from the compressor's first balloon. Each physics step the
 * Compressor pumps or unpumps air. Air spills down the chain once a link passes airToPumpNext.
 * Each link is pushed along desiredDirection in proportion to its air and is flattened in width. A
 * link whose joint has stretched more than 3 units from its rest length gets no force, and neither
 * does anything after it. At zero hp the compressor is told, and this balloon, the first balloon
 * and every successor explode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Balloon : HittableBehaviour
{
	private const int MAX_HP = 5;
	public bool lastBalloon;
    public Balloon[] nextBalloons;
    public int depth { get; private set; }

    private Compressor compressor;
    private Rigidbody body;
    public Vector3 desiredDirection = Vector3.up;

    public Vector3 baseScale { get; set; }
    private float airPercentage;
    private ConfigurableJoint joint;
    private Vector3 jointBaseAnchor;
    private float jointRestDistance;
    
    /// <summary>
    /// hp counts down from 5, and TakeDamage stops at 0, so the death branch there runs only once
    /// per balloon.
    /// </summary>
    private int hp = MAX_HP;
    private Renderer rend;

	private const float MIN_SPEED_TO_HIT_OTHER = 8f;
	/// <summary>
	/// Ignored until a compressor is assigned. Only the faster of the two colliding balloons
	/// scores, and the other chain's one-second cooldown stops repeat scoring.
	/// </summary>
	private void OnCollisionEnter(Collision col)
	{
		if(compressor == null)
			return;
		var otherBalloon = col.gameObject.GetComponentInParent<Balloon>();
		if(otherBalloon != null)
		{
			if(col.relativeVelocity.magnitude < MIN_SPEED_TO_HIT_OTHER)
				return;
			if(body.velocity.magnitude > otherBalloon.body.velocity.magnitude)
			{
				if(!otherBalloon.compressor.CheckHitCooldown())
					return;
					
				// Points go to whichever Player or Enemy owns this balloon's compressor, and both
				// lookups run.
				var player = compressor.GetComponentInParent<Player>();
				if(player != null)
					player.GotPointsFromEnemy();
				var enemy = compressor.GetComponentInParent<Enemy>();
				if(enemy != null)
					enemy.GotPoints();
			}
		}
	}
	
	#region Compress
    
    public void NextPowerState()
    {
	    // Only the stored base scale grows here. UpdateFlattenEffect copies it into localScale
	    // each physics step, except on the first balloon, which returns early there.
	    baseScale += Vector3.one * compressor.sizeUpScale;
	    foreach (var nextBalloon in nextBalloons)
	    {
		    nextBalloon.NextPowerState();
	    }
	    if(lastBalloon)
	    	transform.FindChild("LaserParticles").localScale = Vector3.one;
    }
	#endregion
	
	void Awake(){
		body = GetComponent<Rigidbody>();
		joint = GetComponent<ConfigurableJoint>();
		rend = GetComponentInChildren<MeshRenderer>();
	}

    public void RecursivelyAssignCompressor(Compressor comp)
    {
	    compressor = comp;
        foreach (var nextBalloon in nextBalloons)
        {
            nextBalloon.RecursivelyAssignCompressor(comp);
        }
    }
    

	void Start()
	{
		// The editor scale is captured as the base before the flatten effect starts changing x.
		baseScale = transform.localScale;
		ReconfigureChildrenJoints();
		if(joint != null && joint.connectedBody != null)
		{
			// This anchor is written back onto the joint every physics step by
			// UpdateFlattenEffect.
			jointBaseAnchor = joint.anchor;
		}
	}
	
	/// <summary>
	/// The first balloon gets depth 0 and each successor one more, so a straight chain of three
	/// reads 0, 1, 2. SetLaserPercentage divides by the last balloon's depth.
	/// </summary>
	public void UpdateDepth(int depth = 0)
	{
		this.depth = depth;
		foreach (var nextBalloon in nextBalloons)
		{
			nextBalloon.UpdateDepth(depth + 1);
		}
	}
	
	private float GetAnchorDistances()
	{
		// This is the world-space gap between the two joint anchors, and it needs
		// joint.connectedBody to be set.
		var a1 = transform.TransformPoint(joint.anchor);
		var a2 = joint.connectedBody.transform.TransformPoint(joint.connectedAnchor);
		return Vector3.Distance(a1, a2);
	}
	

	/// <summary>
	/// Records the current anchor gap as the rest length that CanAffectForce compares against, then
	/// attaches every successor's joint to this body. AddBalloonTo calls it after inserting a link.
	/// </summary>
	public void ReconfigureChildrenJoints()
	{
		if(joint != null && joint.connectedBody != null)
		{
			jointRestDistance = GetAnchorDistances();
		}
		foreach (var nextBalloon in nextBalloons)
		{
			nextBalloon.GetComponent<Joint>().connectedBody = body;
		}
	}

	void FixedUpdate(){
		UpdateFlattenEffect();
		
		if(!lastBalloon)
		{
			// Fake gravity shrinks as air rises. At air 0.25 and fakeGravityWhenUnPumped 10, the
			// downward force is 0.75 × 10 = 7.5.
			var fakeGravity = (1 - airPercentage) * compressor.fakeGravityWhenUnPumped;
			body.AddForce(Vector3.down * fakeGravity);
		}
	}
	
	private void UpdateFlattenEffect()
	{
		if(depth == 0) 
			return;
		// Air scales only the width, floored at a tenth. Air 0.4 gives x = 0.4 × baseScale.x, and
		// air 0 gives 0.1 × baseScale.x.
		var scaleByAir = Mathf.Max(0.1f, airPercentage);
		transform.localScale = new Vector3(baseScale.x * scaleByAir, baseScale.y, baseScale.z);
		if(joint != null)
			joint.anchor = jointBaseAnchor;
	}
	
	public bool CanAffectForce()
	{
		// Example: with a rest length of 2, a gap of 5.5 differs by 3.5, so the link gives no
		// force this step.
		if(joint != null)
		if(Mathf.Abs(GetAnchorDistances() - jointRestDistance) > 3)
		{
			return false;
		}
		return true;
	}
	
	public void UpdateForce()
	{
		if(CanAffectForce())
		{
			// The force size is air × pumpingForce, for example 0.5 × 50 = 25. The direction is
			// desiredDirection turned into world space by the first balloon's transform, so every
			// link pushes relative to the first balloon's facing.
			body.AddForce(
				airPercentage * compressor.pumpingForce 
				* compressor.firstBalloon.transform.TransformVector(desiredDirection)
				);
			foreach (var nextBalloon in nextBalloons)
			{
				nextBalloon.UpdateForce();
			}
		}
		else
		{
			// A stretched link calls neither UpdateForce nor AddForce on itself or on any
			// successor this step.
			StopFromStretch();
		}
	}
	
	void StopFromStretch()
	{
		foreach (var nextBalloon in nextBalloons)
	    {
			nextBalloon.StopFromStretch();
		}
	}
	
	public void Pump(float power)
	{
		// Air is clamped at 1. Successors get the same power only once this link exceeds
		// airToPumpNext. With power 0.5 and a threshold of 0.99, air goes 0 → 0.5 → 1.0, and that
		// second call also pumps the successors.
		airPercentage = Mathf.Min(1, airPercentage + power);
		if(airPercentage > compressor.airToPumpNext)
			foreach (var nextBalloon in nextBalloons)
			{
				nextBalloon.Pump(power);
			}
	}
	
	public void UnPump(float power)
	{
		// A link loses air only when every successor is at or below airToUnPumpPrevious, so the
		// chain empties from its far end back toward the first balloon. The recursion below still
		// runs either way.
		bool allowUnpump = true;
		foreach (var nextBalloon in nextBalloons)
	    {
			if(nextBalloon.airPercentage > compressor.airToUnPumpPrevious)
			{
				allowUnpump = false;
			}
		}
		if(allowUnpump)
			airPercentage = Mathf.Max(0, airPercentage - power);
		
		foreach (var nextBalloon in nextBalloons)
	    {
			nextBalloon.UnPump(power);
		}
	}
	
	public void TakeDamage()
	{
		if(hp == 0 || compressor == null)
			return;
		hp--;
		if(rend.materials.Length > 1)
		{
			// Which material is tinted depends on the material count and on the renderer's name.
			var index = rend.name == "HACK" ? 0 : 1;
			// The tint moves from healthyColor toward injuredColor by 1 − hp/3, and Color.Lerp
			// clamps that value to 0..1. At hp 4 or 3 the color is fully healthy, at hp 2 it is a
			// third of the way, and at hp 0 it is fully injured.
			rend.materials[index].color = Color.Lerp(
				compressor.healthyColor,
				compressor.injuredColor,
				1 - (float)hp / 3
				);
		}
		else
		{
			var index = rend.name == "HACK" ? 1 : 0;
			rend.materials[index].color = Color.Lerp(
				compressor.healthyColor,
				compressor.injuredColor,
				1 - (float)hp / 3
				);
		}
		if(hp == 0)
		{
			// Compressor.Dead destroys the compressor component. When a non-first balloon dies,
			// the first balloon also dies, and its Die then cascades down the whole chain.
			compressor.Dead(this);
			if(this != compressor.firstBalloon)
				compressor.firstBalloon.StartCoroutine(compressor.firstBalloon.Die());
			StartCoroutine(Die());
		}
	}
	
	/// <summary>
	/// Shows an explosion, waits half a second, then destroys this balloon and starts Die on each
	/// successor that still exists. Unity's Destroy takes effect at the end of the frame, so the
	/// loop still runs.
	/// </summary>
	System.Collections.IEnumerator Die()
	{
		var go = Particles.SpawnExplosion();
		go.transform.position = transform.position;
		yield return new WaitForSeconds(0.5f);
		Destroy(gameObject);
		foreach (var nextBalloon in nextBalloons)
		{
			if(nextBalloon != null)
				nextBalloon.StartCoroutine(nextBalloon.Die());
		}
	}

    public void SetLaserPercentage(float percentage, int depth = 0)
    {
	    // dPercentage is depth divided by the last balloon's depth. With a last depth of 4 and a
	    // percentage of 0.6, depths 0, 1 and 2 (0, 0.25, 0.5) get powerupColor and depths 3 and 4
	    // turn white.
	    var dPercentage = ((float) depth / compressor.lastBalloon.depth);

	    var index = rend.name == "HACK"? 1 : 0;
	    if (rend.materials[index].name.Contains("AAAAAA"))
	    {
		    if(dPercentage < percentage)
			    rend.materials[index].color = compressor.powerupColor;
		    else
			    rend.materials[index].color = Color.white;
	    }
	    foreach (var nextBalloon in nextBalloons)
	    {
		    nextBalloon.SetLaserPercentage(percentage, depth + 1);
	    }
    }
	
	public override void Hit(HittableBehaviour.HitType type)
	{
		// A balloon counts as the player's when a Player sits above it. The player's own laser and
		// tank shells in the LONG power state leave player balloons alone, and tank shells never
		// hurt enemy balloons.
		var player = GetComponentInParent<Player>() != null;
		if(player && type == HittableBehaviour.HitType.PLAYER_LASER)
			return;
		if(!player && type == HittableBehaviour.HitType.TANK_PROJECTILE)
			return;
		if(player && type == HittableBehaviour.HitType.TANK_PROJECTILE && GetComponentInParent<Player>().powerState == Player.PowerState.LONG)
			return;
		TakeDamage();
		// Laser hits deal 4 damage in total, and every other accepted hit deals 1.
		if(type == HittableBehaviour.HitType.ENEMY_LASER || type == HittableBehaviour.HitType.PLAYER_LASER)
		{
			TakeDamage();
			TakeDamage();
			TakeDamage();
		}
	}
}
