/*
 * Drives toward the player's first balloon until within attackDistance, then fires at intervals
 * while visible. Dies from any Hit, or from a fast collision with a compressing player, which
 * awards tank points. Death flings the body and explodes it after 0.5–1.5 s. The dead flag stops
 * movement, attacks and further deaths.
 */
using UnityEngine;

public class Tank : HittableBehaviour {
    private const float MIN_VEL_TO_TOUCH = 10f;
	public float maxSpeed = 10f;
	public float attackDistance = 50f;
	public float attackIntervals = 2f;

	public Transform shootFrom;

	MeshRenderer rend;
	Rigidbody body;

	float lastAttackTime;
	/// <summary>
	/// Shared by all tanks and loaded on the first shot.
	/// </summary>
	static GameObject projectilePrefab;

	bool dead;

	void Start() {
       rend = GetComponentInChildren<MeshRenderer>();
		body = GetComponent<Rigidbody>();
		body.freezeRotation = true;
	}

	void FixedUpdate() {
        if (dead || Player.get == null || Player.get.compressor == null) {
            return;
        }
		bool attacks = Vector3.Distance(transform.position, Player.get.bottomPosition) < attackDistance;
		UpdateMove(attacks);
		if (attacks && rend.isVisible) {
			UpdateAttack();
		}
	}

	void UpdateMove(bool attacks) {
		Vector3 moveDir = Player.get.bottomPosition - transform.position;
		moveDir.y = 0f;
		moveDir.Normalize();
		body.MoveRotation(Quaternion.LookRotation(moveDir));
		// Turning continues, but pushing stops while attacking or above maxSpeed.
		if (attacks || body.velocity.magnitude > maxSpeed) return;
		body.AddForce(moveDir * 1000);
	}

	void UpdateAttack() {
		// With attackIntervals 2 and a last shot at 10.0, the next can fire after 12.0.
		if (Time.time < lastAttackTime + attackIntervals) return;
		lastAttackTime = Time.time;

		if (projectilePrefab == null) {
			projectilePrefab = Resources.Load<GameObject>("tankProjectile");
		}
		AudioManager.get.PlaySound("tank shot", 0.45f);

		// Each shot gives the tank a small upward jolt.
		body.AddForce(Vector3.up * 5f, ForceMode.VelocityChange);
		GameObject go = Instantiate(projectilePrefab);
		go.transform.position = shootFrom.position + shootFrom.forward * 5;

		// Steps depth-1 times along nextBalloons[0] from the first balloon: a last balloon at
		// depth 3 means two steps. The projectile aims one unit above that balloon.
		int howFarFromLast = Player.get.compressor.lastBalloon.depth-1;
		Balloon targetBalloon = Player.get.compressor.firstBalloon;
        while(howFarFromLast > 0) {
			targetBalloon = targetBalloon.nextBalloons[0];
			howFarFromLast--;
		}
		go.transform.LookAt(targetBalloon.transform.position+Vector3.up);
	}

    void OnCollisionEnter(Collision col) {
        // Collisions under 10 units/s are ignored, and the player scores only while compressing.
        if (dead || col.relativeVelocity.magnitude < MIN_VEL_TO_TOUCH) return;

        Player p = col.gameObject.GetComponentInParent<Player>();
        if(p != null) {
            if (p.compressor == null) return;
            if (!p.compressor.compressing) return;
            p.GotPointsFromTank();
            Die();
        }
    }

    public override void Hit(HitType hitType) {
        if (dead) return;
        Die();
    }

    void Die() {
        AudioManager.get.PlaySound("car crash", 0.5f);

        body.freezeRotation = false;
        dead = true;
        // The launch direction is random but biased upward.
        body.AddForce((Random.insideUnitSphere + Vector3.up).normalized * 10000);

        // Invoked by name, so renaming Explode breaks the delayed call.
        Invoke("Explode", Random.Range(0.5f, 1.5f));
    }

    void Explode() {
        GameObject go = Particles.SpawnExplosion();
        go.transform.position = transform.position;
        go.transform.rotation = transform.rotation;
        Destroy(gameObject);
    }
}
