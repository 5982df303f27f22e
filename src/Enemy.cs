/*
 * Brings the opposing compressor into play near the player, then drives it without input. Awake
 * caches the Compressor that every other method uses. Activate places it, grows it with a
 * coroutine and plays a sound. FixedUpdate toggles compressing on a fixed time pattern and steers
 * toward the player. GotPoints fills a laser charge that fires at full.
 */
using UnityEngine;
using System.Collections;

public class Enemy : MonoBehaviour {
    /// <summary>
    /// Number of GotPoints calls that fill the charge; after 4 calls the percentage is 4/8 = 0.5.
    /// </summary>
    private const int MAX_POINTS = 8;

    public Compressor compressor { get; private set; }
    int points;

    public void Die() {
        AudioManager.get.PlaySound("kaczka", 0.5f, true);
        FindObjectOfType<CameraController>().Restart();
        Destroy(this);
    }

    public void Activate(int pumps) {
        // Activation comes first because a coroutine cannot start on an inactive object, and Awake
        // runs now if it has not yet, so compressor is set.
        gameObject.SetActive(true);
        Transform t = Player.get.compressor.firstBalloon.transform;
        transform.position = t.position + t.forward * 100f;

        StartCoroutine(AddStartingBalloons(pumps));

        FindObjectOfType<CameraController>().enemy = this;

        AudioManager.get.PlaySound("kaczka", 1.0f, true);
    }

	void Awake () {
        compressor = GetComponent<Compressor>();
	}

    /// <summary>
    /// Each pass waits 0.25 s, then adds one balloon; 3 pumps finish after about 0.75 s.
    /// </summary>
    IEnumerator AddStartingBalloons(int pumps) {
        int i = 0;
        while (i < pumps) {
            yield return new WaitForSeconds(0.25f);
            compressor.AddBalloonTo(compressor.firstBalloon);
            compressor.firstBalloon.NextPowerState();
            compressor.firstBalloon.NextPowerState();
            i++;
        }
    }

    public void GotPoints() {
        // Calls that arrive while the laser runs are dropped, so charge does not build up during
        // firing.
        if (compressor == null || compressor.dead || compressor.laserGoingOn) return;

        points++;
        float percentage = Mathf.Min(1f, points / (float)MAX_POINTS);

        compressor.firstBalloon.SetLaserPercentage(percentage);
        if (percentage >= 1.0f) {
            AudioManager.get.PlaySound("kaczka", 1.0f, true);
            // Once full, the indicator is pushed to 1.1; the callback handed to StartLaser resets
            // points and indicator to zero.
            compressor.firstBalloon.SetLaserPercentage(percentage + 0.1f);
            compressor.StartLaser(5f, () => {
                points = 0;
                compressor.firstBalloon.SetLaserPercentage(0);
            });
        }
    }

    void FixedUpdate() {
        if (Player.get == null || Player.get.compressor == null || compressor.dead) return;

        // Both sines repeat every π seconds, so compressing switches on and off in the same
        // pattern each π seconds, true whenever their sum exceeds -0.705.
        compressor.compressing = Mathf.Sin(Time.time * 2f) + Mathf.Sin(Time.time * 2f * 2f + 2f) > -0.705f;

        Vector3 diff = Player.get.compressor.firstBalloon.transform.position - compressor.firstBalloon.transform.position;
        // Chases only beyond 10 units; closer than that it just stops walking.
        if(diff.magnitude > 10f) {
            if(compressor.firstBalloon.CanAffectForce()) {
                Vector3 vel = new Vector3(diff.x, 0, diff.z);
                vel.y = 0;
                // The horizontal gap is clamped to length 1, then scaled by speed; vertical
                // velocity is kept so gravity still acts.
                if(vel.magnitude > 1f) vel = vel.normalized;
                vel *= compressor.firstMovementSpeed;
                compressor.firstBalloonBody.velocity = new Vector3(vel.x, compressor.firstBalloonBody.velocity.y, vel.z);
            }
            compressor.walking = true;
        }
        else {
            compressor.walking = false;
        }
    }
}
