/*
 * Owns one balloon chain and drives it. Awake finds the last balloon, numbers depths and gives
 * itself to every balloon. Each physics step it pumps the chain while compressing is true and
 * unpumps it otherwise, then drains a further unPumpPower and applies the chain forces. It also
 * inserts links, runs the timed laser, and handles death by switching the laser off, destroying
 * itself and telling the owning Player or Enemy. Balloon reads most of the tuning fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Compressor : MonoBehaviour
{
	public ParticleSystem laserFire;
	public Balloon firstBalloon;
	
	public Transform firstBalloonLegs;
	public TriggerIndicator lastBalloonGroundedIndicator;
    public Rigidbody firstBalloonBody;
    public Animator firstBalloonAnimator;
    public Color healthyColor;
    public Color injuredColor;

    private ParticleSystem laserParticleSystem;
    
    public bool compressing;
    private float lastBalloonHitTime;
    
	public float sizeUpScale = 0.1f;
    [Range(0,1)]
    public float pumpPower = 0.5f;
    [Range(0,1)]
    public float unPumpPower = 0.75f;
    [Range(0, 1000)]
    public float pumpingForce = 50;
    public float pumpWavesLength = 5;
	public float decompressRate = 0.99f;
	public float airToPumpNext = 0.99f;
	public float airToUnPumpPrevious = 0.09f;
	public float fakeGravityWhenUnPumped = 10;
	public float minBalloonYAnchor = 0.7f;
	public float maxBalloonYAnchor = 1.4f;
	[Range(0, 100)]
	public float firstMovementSpeed = 100;
	[Range(0, 1000)]
	public float lastMovementForce = 100;
	
	public Color powerupColor = Color.magenta;
	public float laserLength = 50;
	
	public int pumpsCount { get; private set; }
	public Balloon lastBalloon { get; private set; }
	

    void Awake()
    {
	    firstBalloonBody = firstBalloon.GetComponent<Rigidbody>();
	    firstBalloonAnimator = firstBalloon.GetComponentInChildren<Animator>();
	    // Only the first balloon found with lastBalloon set is used. Awake needs one, because the
	    // laser particle lookup below reads it.
	    foreach (var balloon in GetComponentsInChildren<Balloon>())
	    {
		    if(balloon.lastBalloon)
		    {
			    lastBalloon = balloon;
			    lastBalloonGroundedIndicator = lastBalloon.GetComponentInChildren<TriggerIndicator>();
			    break;
		    }
	    }
	    firstBalloon.UpdateDepth();
	    laserParticleSystem = lastBalloon.GetComponentInChildren<ParticleSystem>();
	    laserParticleSystem.gameObject.SetActive(false);
	    
        firstBalloon.RecursivelyAssignCompressor(this);
    }

    void Start ()
    {
	    
    }

	public bool walking
	{
		get { return firstBalloonAnimator.GetBool("walk"); }
		set { firstBalloonAnimator.SetBool("walk", value); }
	}

	/// <summary>
	/// Inserts a copy of the parent's childIndex-th successor between the parent and that
	/// successor. The copy gets the successor as its only next balloon. Depths and the compressor
	/// are then refreshed from the parent down, and pumpsCount goes up.
	/// </summary>
	public void AddBalloonTo(Balloon parent, int childIndex = 0)
    {
    	if(dead)
    		return;
	    var child = parent.nextBalloons[childIndex];
	    var go = Instantiate(child.gameObject);
	    // The copy's Start records its localScale as its baseScale, so it starts at the
	    // successor's unflattened size.
	    go.transform.localScale = child.baseScale;
	    Balloon newBalloon = go.GetComponent<Balloon>();
	    newBalloon.transform.SetParent(child.transform.parent);
	    newBalloon.nextBalloons = new [] { child };
	    newBalloon.ReconfigureChildrenJoints();
	    var childJoint = child.GetComponent<ConfigurableJoint>();
	    // This reads the successor's first next balloon, so the successor must have at least one.
	    childJoint.connectedAnchor = child.nextBalloons[0].GetComponent<ConfigurableJoint>().connectedAnchor;
	    parent.nextBalloons[childIndex] = newBalloon;
	    parent.ReconfigureChildrenJoints();
	    
	    parent.UpdateDepth();
	    parent.RecursivelyAssignCompressor(this);
	    
	    pumpsCount++;
    }
    
	void FixedUpdate ()
	{
		// A destroyed first balloon compares equal to null in Unity, so the chain stops being
		// driven.
		if(firstBalloon != null)
		{
			if(compressing)
				firstBalloon.Pump(pumpPower);
			else
				firstBalloon.UnPump(pumpPower);
			// This drain runs every step, whether or not compressing is set.
			firstBalloon.UnPump(unPumpPower);
			firstBalloon.UpdateForce();
		}
	}

	public bool dead { get; private set; }
	/// <summary>
	/// Destroys this component, which ends a running laser coroutine, so the laser is switched off
	/// here.
	/// </summary>
	public void Dead(Balloon byBalloon)
	{
		dead = true;
		laserParticleSystem.gameObject.SetActive(false);
		laserFire.gameObject.SetActive(false);
		laserGoingOn = false;
		// Spawning stops only when the Player is on this same object, while the Die calls below
		// search up through the parents.
		if(GetComponent<Player>() != null)
			FindObjectOfType<Spawner>().StopSpawning();
		// Unity defers the destruction to the end of the frame, so the lines after it still run.
		Destroy(this);
		var player = GetComponentInParent<Player>();
		if(player != null)
			player.Die();
		var enemy = GetComponentInParent<Enemy>();
		if(enemy != null)
			enemy.Die();
	}
	
	public void StartLaser(float laserDuration, Action onEnd)
	{
		StartCoroutine(Laser(laserDuration, onEnd));
	}
	public bool laserGoingOn { get; private set; }
	
	/// <summary>
	/// For laserDuration seconds, each fixed step box-casts a cube with half-extents of 20 along
	/// the laser's forward, out to laserLength. The fire effect moves to the first hit, and any
	/// HittableBehaviour above the collider gets a PLAYER_LASER or ENEMY_LASER hit. onEnd runs only
	/// when the time runs out.
	/// </summary>
	System.Collections.IEnumerator Laser(float laserDuration, Action onEnd)
	{
		AudioManager.get.PlaySound("laser", 0.9f);
		laserGoingOn = true;
		FindObjectOfType<CameraController>().ZoomOutFor(laserDuration);
		laserParticleSystem.gameObject.SetActive(true);
		laserFire.gameObject.SetActive(true);
		var endTime = Time.time + laserDuration;
		var player = GetComponent<Player>() != null;
		while(Time.time < endTime)
		{
			yield return new WaitForFixedUpdate();
			// This early exit happens on death or when the laser object is gone, and it skips
			// onEnd.
			if(dead || laserParticleSystem == null || laserParticleSystem.transform == null)
			{
				if(laserParticleSystem != null && laserParticleSystem.gameObject != null)
				{
					laserParticleSystem.gameObject.SetActive(false);
					laserFire.gameObject.SetActive(false);
				}
				laserGoingOn = false;
				yield break;
			}
			RaycastHit hit;
			if (Physics.BoxCast(
				laserParticleSystem.transform.position,
				Vector3.one * 20,
				laserParticleSystem.transform.forward ,
				out hit, 
				Quaternion.identity, laserLength))
			{
				laserFire.gameObject.transform.position = hit.point + Vector3.up;
				var hittable = hit.collider.GetComponentInParent<HittableBehaviour>();
				if(hittable != null)
				{
					hittable.Hit(player ? HittableBehaviour.HitType.PLAYER_LASER : HittableBehaviour.HitType.ENEMY_LASER);
				}
			}
		}
		laserFire.gameObject.SetActive(false);
		laserParticleSystem.gameObject.SetActive(false);
		onEnd();
		laserGoingOn = false;
	}
	
	/// <summary>
	/// Returns true at most once per second and records that time. Starting from 3.2, a check at
	/// 3.9 is refused and one at 4.3 passes.
	/// </summary>
	public bool CheckHitCooldown()
	{
		if(Time.time > lastBalloonHitTime + 1)
		{
			lastBalloonHitTime = Time.time;
			return true;
		}
		return false;
	}
}
