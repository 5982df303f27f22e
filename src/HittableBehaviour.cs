/*
 * Base for components that react when hit, given the hit's source kind.
 */
using UnityEngine;

public abstract class HittableBehaviour : MonoBehaviour {
    public enum HitType { PLAYER_LASER, ENEMY_LASER, TANK_PROJECTILE }

    public abstract void Hit(HitType hitType);
}
