/*
 * Moves an ally animal back near its target, the player's animal by default, when it is farther
 * away than maxDistance. The landing point is found by casting a ray straight down from a random
 * point teleportAccuracy away from the target, shifted by offset and one unit up, and the path
 * finder is then pointed at the target.
 */
using UnityEngine;

public class TeleportAbility:PassiveAbility {
    [Header("Teleport")]
    public float maxDistance=10;
    public float teleportAccuracy=1;
    public Vector3 offset;
    [Header("teleports ally to player")]
    [ReadOnly] public Transform target;


    private AllyAbility allyAbility;
    private PathFindAbility findAbility;

    public override void AbilityStart() {
        base.AbilityStart();
        allyAbility=GetAbility<AllyAbility>();
        findAbility=GetAbility<PathFindAbility>();
    }

    public override void Act() {
        base.Act();
        if (allyAbility!=null && allyAbility.isAlly) {
            if (!target) target=Player.Instance.animalTransform;
            var dist=animal.transform.position-target.position;
            if (dist.magnitude>maxDistance) {
                var rayOrigin=target.position;
                // Normalizing puts the start exactly teleportAccuracy units from the target before
                // offset is added.
                rayOrigin+=Random.insideUnitSphere.XZ().normalized*teleportAccuracy;
                rayOrigin+=offset;
                rayOrigin+=Vector3.up; // +Y
                var ray=new Ray(rayOrigin,Vector3.down); // направленный вниз
                RaycastHit hit;
                if (Physics.Raycast(ray,out hit)) {
                    animal.transform.position=hit.point;
                    if (findAbility!=null) {
                        findAbility.SetTarget(this,target);
                    }
                }
            }
        }
    }
}
