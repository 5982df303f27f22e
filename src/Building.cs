/*
 * A destructible building that loses hp when a compressing player's body hits it fast enough, and
 * falls at once to a laser hit. On the first damage it hides its own renderers and spawns
 * destroyedReplacementPrefab in its place. When it is destroyed, each direct child of the
 * replacement gets a Rigidbody and is pushed away from the building's centre. Each hit starts a
 * one-second block against further hits.
 */
using UnityEngine;

public class Building : HittableBehaviour {

	public int MAX_HP = 3;
	private const float MIN_VEL_TO_TOUCH = 10;
	public GameObject destroyedReplacementPrefab;
	private float lastHitTime;
	/// <summary>
	/// The block is true for one second after lastHitTime. Any collision fast enough sets the time,
	/// even one that then turns out not to be a player.
	/// </summary>
	private bool hitBlock {get{
		return Time.time < lastHitTime + 1;
	}}
	private int hp;
	private bool shownReplacement;
	private GameObject replacement;

	void Start()
	{
		hp = MAX_HP;
	}

	void OnCollisionEnter(Collision col)
	{
		if(col.relativeVelocity.magnitude < MIN_VEL_TO_TOUCH)
			return;
		if(hitBlock)
			return;
		lastHitTime = Time.time;
		var player = col.gameObject.GetComponentInParent<Player>();
		if(player != null)
		{
			if(player.compressor == null)
				return;
			if(!player.compressor.compressing)
				return;

            CameraController.get.Shake(1, 0.25f);
			PlayDust(col);
			// SHORT removes 1 hp, MEDIUM 2 and LONG 3, so with MAX_HP at 3 a LONG hit levels the
			// building on first contact.
			if(player.powerState == Player.PowerState.SHORT)
				hp--;
			else if(player.powerState == Player.PowerState.MEDIUM)
				hp-=2;
			else if(player.powerState == Player.PowerState.LONG)
				hp-=3;
			// The replacement is spawned only once, on the first damaging hit.
			if(hp < MAX_HP && !shownReplacement)
			{
				shownReplacement = true;
				replacement = ShowReplacement();
			}
			if(hp <= 0)
			{
				AudioManager.get.PlaySound("wybuch_zawalenie");
				player.GotPointsFromBuilding();
				ApplyDestroyForceToReplacement(replacement, 20);
				// Enabling these DestroyAfter components starts the countdown that later removes
				// the rubble.
				foreach (var destroyAfter in replacement.GetComponentsInChildren<DestroyAfter>())
				{
					destroyAfter.enabled = true;
				}
				Destroy(gameObject);
			}
		}
	}
	
	public override void Hit(HittableBehaviour.HitType hitType)
	{
		if(hitBlock)
			return;
		lastHitTime = Time.time;
		if(hitType == HittableBehaviour.HitType.PLAYER_LASER || hitType == HittableBehaviour.HitType.ENEMY_LASER)
		{
			// A laser reuses the rubble already shown, or spawns it now if the building was
			// undamaged.
			var replacement = shownReplacement ? this.replacement : ShowReplacement();
			ApplyDestroyForceToReplacement(replacement, 20);
			Destroy(gameObject);
		}
	}
	
	void PlayDust(Collision col)
	{
		var go = Particles.SpawnExplosion();
		go.transform.position = col.contacts[0].point;
		go.transform.rotation = Quaternion.LookRotation(col.contacts[0].normal);
	}

	GameObject ShowReplacement()
	{
		foreach (var rend in GetComponentsInChildren<Renderer>())
		{
			rend.enabled = false;
		}
		var replacement = Instantiate(destroyedReplacementPrefab);
		replacement.transform.position = transform.position;
		replacement.transform.rotation = transform.rotation;
		return replacement;
	}

	void ApplyDestroyForceToReplacement(GameObject replacement, float velocity)
	{
		foreach (Transform child in replacement.transform)
		{
			var body = child.gameObject.AddComponent<Rigidbody>();
			body.mass = 3;
			// Each piece is pushed along its outward direction from the building's centre with
			// force velocity × 100, so 20 gives 2000.
			body.AddForce((body.transform.position - transform.position).normalized * velocity * 100);
		}
	}
}
