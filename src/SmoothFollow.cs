/*
 * Moves this object toward a target in FixedUpdate, either by setting it from the target directly
 * or by easing position and rotation with damping factors. With wall clip on, a sphere cast from
 * wallClipStartPos toward the target finds obstacles and pulls the goal position in front of them.
 * Rotation then blends from the start point's rotation to the target's, according to how far along
 * that line the object sits.
 */
using System.Collections.Generic;
using UnityEngine;

public class SmoothFollow : MonoBehaviour
{
    [SerializeField]
    public Transform target;
    [SerializeField]
    public float positionDamping;
    [SerializeField]
    public float rotationDamping;
    public bool useDamping = true;


    [Header("WallClip")]
    public bool useWallClip;
    public float sphereCastRadius = 0.3f;
    public LayerMask wallClipMask;

    public Transform wallClipStartPos;
    public Renderer[] transparentRenderers;
    public AnimationCurve transparencyByDistanceCurve;
    public List<Material> materials;

    /// <summary>
    /// This hides Component.transform with a reference cached in Awake, so any use before Awake
    /// sees null.
    /// </summary>
    private new Transform transform;

    private void Awake()
    {
        transform = base.transform;
        if (target)
        {
            transform.Set(target);
        }
    }
    void FixedUpdate()
    {
        if (!target)
        {
            Debug.LogError("There is no target!");
            return;
        }

        Vector3 targetPosition = target.position;
        if (useWallClip)
        {
            // WallClipPosition reads wallClipStartPos, so wall clip needs that reference assigned.
            targetPosition = WallClipPosition();
        }

        if (useDamping)
        {
            // Each step covers a fraction of the remaining gap. With damping 5 and a 0.02 s step,
            // that fraction is 10%. Lerp clamps t, so a product of 1 or more snaps to the goal.
            targetPosition = Vector3.Lerp(transform.position, targetPosition, Time.deltaTime * positionDamping);
            transform.position = targetPosition;

            // Ratio 0 at wallClipStartPos and 1 at the target, blending rotation from one to the
            // other as the camera is pushed in; without a wallClipStartPos the target's rotation is used.
            float distRatio = wallClipStartPos ? (transform.position - wallClipStartPos.position).magnitude / (wallClipStartPos.position - target.position).magnitude : 1;
            Quaternion targetRotation = wallClipStartPos ? Quaternion.Lerp(wallClipStartPos.rotation, target.rotation, distRatio) : target.rotation;
            // Quaternion.Lerp clamps the ratio, so a position beyond the target still uses the
            // target's rotation.
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime * rotationDamping);
        }

        else
        {
            transform.Set(target);
        }
    }
    Vector3 WallClipPosition()
    {
        RaycastHit hit;
        Vector3 positionDelta = target.position - wallClipStartPos.position;
        // The ray starts one radius behind wallClipStartPos so that a wall touching the start
        // point is still hit. The cast length adds that radius back.
        Ray wallClipRay = new Ray(wallClipStartPos.position - positionDelta.normalized * sphereCastRadius, positionDelta);
        if (Physics.SphereCast(wallClipRay, sphereCastRadius, out hit, positionDelta.magnitude + sphereCastRadius, wallClipMask, QueryTriggerInteraction.Ignore))
        {
            // The goal is pulled back six radii along the line. With radius 0.3 and a hit at 4, it
            // sits 2.2 units from the start; a hit closer than 1.8 puts it behind the start.
            return (wallClipStartPos.position) + (positionDelta.normalized * (hit.distance - sphereCastRadius * 6));
        }
        else
        {
            return target.position;
        }
    }
}
