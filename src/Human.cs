/*
 * A pedestrian that each physics step turns and runs away from the player's bottom position until
 * it dies. Any Hit, or a fast collision with a compressing player, kills it, and the collision
 * also scores for the player. Death unfreezes its rotation, flings it, and explodes it after a
 * short random delay.
 */
using UnityEngine;

public class Human : HittableBehaviour {

	public float maxSpeed = 5;
	private MeshRenderer rend;
	private Rigidbody body;
	private const float MIN_VEL_TO_TOUCH = 10;
	private bool dead;

	private void Start()
	{
		rend = GetComponentInChildren<MeshRenderer>();
		body = GetComponent<Rigidbody>();
		body.freezeRotation = true;
	}

	private void FixedUpdate()
    {
		UpdateMove();
    }

	private void UpdateMove()
	{
		if(dead || Player.get == null || Player.get.compressor == null)
			return;

		// The direction points away from the player and is flattened onto the ground plane. Force
		// is added only while speed is at most maxSpeed, which caps acceleration.
		var direction = -(Player.get.bottomPosition - transform.position);
		direction.y = 0;
		direction.Normalize();
		body.MoveRotation(Quaternion.LookRotation(direction));
		if(body.velocity.magnitude > maxSpeed)
			return;
		body.AddForce(direction * 100);
	}

	void OnCollisionEnter(Collision col)
	{
		if (dead)
			return;
		if(col.relativeVelocity.magnitude < MIN_VEL_TO_TOUCH)
			return;
		var player = col.gameObject.GetComponentInParent<Player>();
		if(player != null)
		{
			if(player.compressor == null)
				return;
			if(!player.compressor.compressing)
				return;
			player.GotPointsFromHuman();
			Die();
		}
	}
	
	public override void Hit(HittableBehaviour.HitType hitType)
	{
		if (dead)
			return;
		Die();
	}
	
	private void Die()
	{
		AudioManager.get.PlaySound("smierc", 0.5f, true);
		body.freezeRotation = false;
		// Setting dead stops movement, further collisions and hits during the 0.1 to 0.2 seconds
		// before Explode runs.
		dead = true;
		body.AddForce((Random.insideUnitSphere + Vector3.up).normalized * 100);
		Invoke("Explode", Random.Range(0.1f, 0.2f));
	}
	
	private void Explode()
	{
		var go = Particles.SpawnExplosion();
		go.transform.position = transform.position;
		go.transform.rotation = transform.rotation;
		go.transform.localScale = Vector3.one * 0.5f;
		Destroy(gameObject);
	}
}
