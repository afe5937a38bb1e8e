/*
 * Steers a car along a graph of WayPoint nodes and claims the node it heads for through that
 * node's currentCar field, so other cars avoid it. CastBotMovement picks the nearest node on first
 * use. On arrival it asks FindNextPoint for a free outgoing node, and if none is free it stops
 * while CheckCoroutine polls until one frees up. FindNextPoint releases the node before the one
 * being left, so a car holds both its previous node and its target at once. SetMoveDirection turns
 * the velocity from CalculateVelocity, which follows the segment from lastDestination to
 * destination, into moveDirection.
 */
using UnityEngine;
using System.Collections;

public class CarMove : MoveAbility 
{
    [Header("CarMove")]
    public WayPoint destination;
    public WayPoint lastDestination;

    /// <summary>
    /// Seconds between polls of the outgoing nodes while the car is stopped and waiting.
    /// </summary>
    public float waitCheckRate = 0.5f;
    /// <summary>
    /// Distance in world units under which a node counts as reached; both arrival checks in
    /// CastBotMovement use it.
    /// </summary>
    public float targetReachedOffset = 0.2f;

    Coroutine checkCoroutine;

    /// <summary>
    /// Does nothing while canWalk is false; CheckCoroutine sets it back to true once an outgoing
    /// node is free.
    /// </summary>
    protected override void CastBotMovement()
    {
        if (canWalk)
        {
            // First use: take the nearest node, regardless of occupancy, and if the car already
            // sits on it, move on to one of its outgoing nodes before claiming the target.
            if (destination == null)
            {
                destination = CarsManager.Instance.GetClosestPoint(transform);

                Vector3 offset = transform.position - destination.transform.position;
                if (offset.magnitude < targetReachedOffset)
                {
                    FindNextPoint();
                }
                destination.currentCar = animal.gameObject;
            }

            Vector3 distanceToDestination = transform.position - destination.transform.position;

            // With targetReachedOffset 0.2, a car 0.15 units from its node picks the next one
            // here, while a car 0.3 units away keeps steering toward the current node.
            if (distanceToDestination.magnitude < targetReachedOffset)
            {
                bool hasFreePoint = FindNextPoint();

                if (hasFreePoint)
                {
                    // FindNextPoint's random branch leaves the new node unclaimed, so the claim is
                    // made here.
                    destination.currentCar = animal.gameObject;
                    SetMoveDirection();
                }
                else
                {
                    if (checkCoroutine == null)
                    {
                        // Halt and poll; the movement vector is zeroed along with canWalk.
                        canWalk = false;
                        moveDirection = Vector3.zero;
                        StartCoroutine(CheckCoroutine());
                    }
                }
            }
            else
            {
                SetMoveDirection();
            }
        }
    }

    /// <summary>
    /// Checks the outgoing nodes of the reached node every waitCheckRate seconds until one has no
    /// car, then picks and claims a next node. The first check runs at once, so a node freed before
    /// the first poll ends the wait without delay.
    /// </summary>
    IEnumerator CheckCoroutine()
    {
        while (!canWalk)
        {
            foreach (WayPoint wayPoint in destination.outomingWays)
            {
                if (wayPoint.currentCar == null)
                {
                    canWalk = true;
                    break;
                }
            }

            if (!canWalk)
            {
                yield return new WaitForSeconds(waitCheckRate);
            }
        }

        // FindNextPoint chooses again from scratch, so the node it picks can differ from the free
        // one seen in the loop.
        FindNextPoint();
        destination.currentCar = animal.gameObject;
        checkCoroutine = null;
    }

    /// <summary>
    /// Tries a random outgoing node first and falls back to the first free one in list order. On
    /// success it releases the old lastDestination, shifts destination into lastDestination and
    /// moves to the new node. When every outgoing node has a car it returns false and changes
    /// nothing.
    /// </summary>
    bool FindNextPoint ()
    {
        var testDestination = destination.outomingWays.RandomItem();

        if (testDestination.currentCar == null)
        {
            if (lastDestination != null)
                lastDestination.currentCar = null;

            lastDestination = destination;
            destination = testDestination;
            return true;
        }
        else
        {
            foreach (WayPoint wayPoint in destination.outomingWays)
            {
                if (wayPoint.currentCar == null)
                {
                    if (lastDestination != null)
                        lastDestination.currentCar = null;

                    lastDestination = destination;
                    destination = wayPoint;
                    destination.currentCar = animal.gameObject;
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Frees both nodes this car may hold, so other cars are not blocked after it is removed.
    /// </summary>
    void OnDestroy()
    {
        if (destination != null)
            destination.currentCar = null;

        if (lastDestination != null)
            lastDestination.currentCar = null;
    }

    /// <summary>
    /// Combines the local-space steering direction with the local-space forward velocity, adds a
    /// pull toward the target's height, then normalizes the result.
    /// </summary>
    public void SetMoveDirection()
    {
        Vector3 targetVelocity = CalculateVelocity();

        moveDirection = transform.InverseTransformDirection(targetDirection).X() +
                transform.InverseTransformDirection(targetVelocity).Z();

        if (destination != null)
        {
            // The height gap is scaled by 0.2 before normalizing; a target 2 units higher adds 0.4
            // upward.
            moveDirection += (Vector3.up * (destination.transform.position.y - transform.position.y)) * 0.2f;
        }

        moveDirection.Normalize();
        moveDirection = moveDirection.XZ();
    }

    /// <summary>
    /// Last horizontal steering vector. CalculateVelocity writes it and SetMoveDirection reads it,
    /// so CalculateVelocity must run first.
    /// </summary>
    Vector3 targetDirection;

    float noPathTime = 3f;
    float lastNoPathTime = -1f;

    /// <summary>
    /// Returns a vector along the car's own forward axis whose length shrinks when the car faces
    /// away from the steering point or nears the node. Without a previous node, the segment starts
    /// at the car itself.
    /// </summary>
    protected Vector3 CalculateVelocity()
    {
        Vector3 lastDestPosition = (lastDestination == null) ? transform.position : lastDestination.transform.position;

        Vector3 targetPoint = CalculateTargetPoint ( transform.position, lastDestPosition, destination.transform.position );
        Vector3 direction = targetPoint - transform.position;
        direction.y = 0;

        float distToEnd = (transform.position - destination.transform.position).XZ ().magnitude;

        float distToSegment = (transform.position - destination.transform.position).XZ ().magnitude;

        float closest = Mathf.Min(distToEnd, distToSegment);
        // Slowdown is 1 from 0.5 units outward and falls linearly closer in; at 0.25 units it is
        // 0.5.
        float slowdown = Mathf.Clamp01(closest / 0.5f);

        targetDirection = direction;

        Vector3 forward = transform.forward;
        float dot = Vector3.Dot(direction.normalized, forward);
        // Facing sideways or backwards gives a dot at or below 0, and so zero speed.
        float speedMultiplier = Mathf.Max(dot, 0.0f) * slowdown;

        if (Time.deltaTime > 0)
        {
            // Caps the multiplier at closest/(2·deltaTime); with 0.01 units left and deltaTime
            // 0.02 the cap is 0.25. It is skipped when deltaTime is 0, which avoids dividing by
            // zero.
            speedMultiplier = Mathf.Clamp (speedMultiplier, 0, closest/(Time.deltaTime*2));
        }

        return forward * speedMultiplier;
    }

    /// <summary>
    /// Projects p onto segment a→b, flattened to p's height, and aims further along by one unit
    /// minus p's sideways distance, clamped to the segment. Example: a=(0,0,0), b=(10,0,0),
    /// p=(2,0,0.5) gives projection 0.2, distance 0.5, offset 0.5/10=0.05, factor 0.25 and point
    /// (2.5,0,0). A zero-length segment returns a.
    /// </summary>
    protected Vector3 CalculateTargetPoint (Vector3 p, Vector3 a, Vector3 b) {
        a.y = b.y = p.y;

        float magn = (a-b).magnitude;
        if (magn == 0) return a;

        float closest = Mathf.Clamp01 (ClosestPointOnLineFactor (a, b, p));

        Vector3 point = (b-a)*closest + a;

        float distance = (point - p).magnitude;

        float targetOffset = Mathf.Clamp(1-distance, 0,1);
        float factor = targetOffset/magn;
        factor = Mathf.Clamp(factor+closest, 0,1);

        return (b-a)*factor+a;
    }

    protected float XZSqrMagnitude (Vector3 a, Vector3 b) {
        float dx = b.x-a.x;
        float dz = b.z-a.z;
        return dx*dx + dz*dz;
    }

    /// <summary>
    /// Line parameter of point's projection: 0 at lineStart, 1 at lineEnd, and values outside that
    /// range beyond the ends. A line of near-zero length returns 0 instead of dividing by its
    /// length.
    /// </summary>
    public static float ClosestPointOnLineFactor ( Vector3 lineStart, Vector3 lineEnd, Vector3 point ) {
        var lineDirection = lineEnd - lineStart;
        var sqrLength = lineDirection.sqrMagnitude;
        if ( sqrLength <= 0.000001)
        { return 0F;}
        return Vector3.Dot (point-lineStart, lineDirection) / sqrLength;
    }
}
