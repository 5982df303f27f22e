/*
 * Runs the player's compressor from input and tracks its progression. FixedUpdate waits for the
 * first Space press to end the intro. After that, Space sets compressing, the first stick moves
 * and turns the first balloon, and the second stick pushes the last balloon. Update turns queued
 * pumps into balloons, at most one per 0.5 s. Points fill a laser charge, and each completed laser
 * advances powerState from SHORT through MEDIUM to LONG, activating the enemy on entering LONG.
 */
using UnityEngine;
using System.Collections.Generic;

public class Player : MonoBehaviour {
	public int    startingPumps = 2;
	public int    pumpsPerStage = 4;

	int lastPumpPoints;
	static Player instance;
	/// <summary>
	/// Looks the Player up once and caches it; while none exists, every access searches again.
	/// </summary>
	public static Player get {
        get {
            if(instance == null) {
                instance = FindObjectOfType<Player>();
            }
            return instance;
        }
    }

    public PowerState powerState { get; private set; }
    public Compressor compressor { get; private set; }

	float        lastPumpTime;
	int          pumpsToMake;
	AudioSource  source;

    public AudioClip inflate;
    public AudioClip deflate;
    bool afterFirstSpace;

    public Vector3 bottomPosition {
        get { return compressor.firstBalloon.transform.position; }
    }
    public Transform bottomTransform {
        get { return compressor.firstBalloon.transform; }
    }

    public Enemy enemy;

    public enum PowerState { SHORT, MEDIUM, LONG }

    // POINTS
    float points;
	float laserPercentage;
	
	public float pointsFromBuilding = 3f;
	public float pointsFromTank     = 2f;
	public float pointsFromHuman    = 1f;

	public int pointsToPump = 5;
	
	/// <summary>
	/// Indexed by powerState cast to int, so it needs at least three entries (SHORT=0, MEDIUM=1,
	/// LONG=2) or GotPoints throws.
	/// </summary>
	public List<int> maxPointsPerPowerState = new List<int>();

	public float laserDuration = 5f;
	
    public void Die() {
        FindObjectOfType<CameraController>().Restart();
        Destroy(this);
    }

    void Awake() {
        compressor    = GetComponent<Compressor>();
        powerState    = PowerState.SHORT;
		// The starting pumps are queued here and added as balloons by Update.
		pumpsToMake   = startingPumps;
    }

    void Start() {
        source = GetComponent<AudioSource>();
        // The last balloon is held kinematic until EndIntro releases it.
        compressor.lastBalloon.GetComponent<Rigidbody>().isKinematic = true;
        compressor.firstBalloon.SetLaserPercentage(0);

        FindObjectOfType<Spawner>().StartSpawning();
    }

    void EndIntro() {
        AudioManager.get.PlaySound("roar", 0.8f);
        GameObject.Find("Theme").GetComponent<AudioSource>().Play();
        // Depends on scene objects named Theme, CityIntro(Clone) and LOGO; if Find returns null,
        // the chained call throws.
        foreach(var r in GameObject.Find("CityIntro(Clone)").GetComponentsInChildren<Rigidbody>()) {
            r.isKinematic = false;
        }
        compressor.lastBalloon.GetComponent<Rigidbody>().isKinematic = false;
        FindObjectOfType<CameraController>().follow = new List<Transform> { compressor.lastBalloon.transform };

        Rigidbody rb = GameObject.Find("LOGO").AddComponent<Rigidbody>();
        rb.AddForce(Vector3.up * 200f, ForceMode.Impulse);
        rb.gameObject.AddComponent<DestroyAfter>();
    }

	void Update () {
        // DEBUG
        if(Input.GetKeyDown(KeyCode.I)) {
            GotPoints(3f);
        }
		
		// The clip is only switched and restarted when it differs, so holding Space does not
		// replay the inflate sound.
		if( Input.GetKeyDown(KeyCode.Space) && source.clip != inflate ) {
            source.clip = inflate;
            source.Play();
        }
        else if( Input.GetKeyUp(KeyCode.Space) && source.clip != deflate ) {
            source.clip = deflate;
            source.Play();
        }
		
		// One pump per 0.5 s: with pumpsToMake = 4, four balloons appear over about 2 s.
		if(Time.time > lastPumpTime + 0.5f && pumpsToMake > 0) {
		    compressor.firstBalloon.NextPowerState();
            compressor.firstBalloon.NextPowerState();
			compressor.AddBalloonTo(compressor.firstBalloon);
			pumpsToMake--;
			lastPumpTime = Time.time;
		}
	}

    void FixedUpdate() {
        if(compressor == null || compressor.dead) return;

        // Until Space is first held, nothing below runs, so the player cannot move during the
        // intro.
        if (!afterFirstSpace) {
            if (Input.GetKey(KeyCode.Space)) {
                EndIntro();
                afterFirstSpace = true;
            }
            return;
        }

		// A running laser also keeps the compressor compressing.
		compressor.compressing = Input.GetKey(KeyCode.Space) || compressor.laserGoingOn;
        float xAxis = Input.GetAxis("Horizontal");
        float yAxis = Input.GetAxis("Vertical");


        if(xAxis != 0 || yAxis != 0) {
             Vector3 dir = new Vector3(xAxis, 0, yAxis);
             compressor.firstBalloonLegs.rotation = Quaternion.LookRotation (dir.normalized);
        }
        if(compressor.firstBalloon.CanAffectForce()) {
            Vector3 vel = new Vector3(xAxis, 0.0f, yAxis);
            if(vel.magnitude > 1f) vel = vel.normalized;
            vel *= compressor.firstMovementSpeed;
			// Compressing slows walking to 35%: a speed of 10 at full input becomes 3.5.
			if(compressor.compressing) {
				vel *= 0.35f;
			}
            compressor.firstBalloonBody.velocity = new Vector3(vel.x, compressor.firstBalloonBody.velocity.y, vel.z);
        }
        // The 0.25 dead zone keeps stick drift from setting the walking flag.
        compressor.walking = Mathf.Abs(xAxis) > 0.25f || Mathf.Abs(yAxis) > 0.25f;

        if (compressor.lastBalloon.CanAffectForce()) {
            xAxis = Input.GetAxis("Horizontal2");
            yAxis = Input.GetAxis("Vertical2");
            
            Vector3 power = new Vector3(xAxis, 0.0f, yAxis);
            // Second-stick input under 0.5 is ignored, and anything above 1 is clamped to length
            // 1.
            if(power.magnitude > 0.5f) {
                if(power.magnitude > 1f) power = power.normalized;
                compressor.lastBalloon.GetComponent<Rigidbody>().AddForce(power * compressor.lastMovementForce);
            }
        }
    }
    
    
    public void GotPointsFromTank() {
        GotPoints(pointsFromTank);
    }

    public void GotPointsFromBuilding() {
        GotPoints(pointsFromBuilding);
    }

    public void GotPointsFromHuman() {
        GotPoints(pointsFromHuman);
    }

    public void GotPointsFromEnemy() {
        GotPoints(1f);
    }

    /// <summary>
    /// Example: with maxPointsPerPowerState[0] = 10, three building hits at 3 points give 9, so
    /// 0.9; a fourth gives 12, capped at 1, which fires the laser. Points arriving while the laser
    /// runs are dropped.
    /// </summary>
    void GotPoints(float p) {
        if (compressor == null || compressor.dead || compressor.laserGoingOn) return;

        points += p;
        int maxPoints = maxPointsPerPowerState[(int)powerState];
        laserPercentage = Mathf.Min(1f, points / maxPoints);

        compressor.firstBalloon.SetLaserPercentage(laserPercentage);
        if (laserPercentage >= 1.0f) {
            compressor.firstBalloon.SetLaserPercentage(laserPercentage + 0.1f);
            AudioManager.get.PlaySound("roar", 0.8f);
            // In LONG a full charge fires the laser without queueing more balloons.
            if(powerState != PowerState.LONG) pumpsToMake = pumpsPerStage;

            compressor.StartLaser(laserDuration, () => {
                points = 0;
                if(powerState == PowerState.SHORT) {
                    powerState = PowerState.MEDIUM;
                } else if(powerState == PowerState.MEDIUM) {
                    powerState = PowerState.LONG;
                    // The enemy gets startingPumps + 2 × pumpsPerStage + 3 pumps; with the
                    // defaults that is 2 + 4 + 4 + 3 = 13. The enemy field must be assigned.
                    enemy.Activate(startingPumps + pumpsPerStage + pumpsPerStage + 3);
                    FindObjectOfType<CameraController>().distance *= 1.5f;
                }
                compressor.firstBalloon.SetLaserPercentage(0);
            });
        }
    }
}
