/*
 * Moves an animal toward a Transform target along A* paths from its Seeker. While the ability is
 * active, a coroutine asks for a new path every repathRate seconds, and OnPathComplete swaps in
 * the result. Each frame, Update turns the current path into moveDirection through
 * CalculateVelocity. Other abilities choose the destination through SetTarget. Reaching the target
 * sets targetReached and raises onTargetReached once.
 */
using System.Collections;
using System.Collections.Generic;
using ActionPanel;
using UnityEngine;
using Pathfinding;
using UnityEngine.Assertions;

[RequireComponent(typeof(Seeker))]
public class PathFindAbility : Ability
{
    public Transform target{ get; private set; }
    private Object targetRequester;
    /// <summary>
    /// The distance from this transform to the target also counts toward reaching it; by default it
    /// is the animal's own transform.
    /// </summary>
    public Transform targetReachedTransform;
    private bool canMoveOnWater;
    public bool needToLookAtTarget;

    [ColorBackground(ColorBackground.ColorType.DebugOnly)]
    public int graphMask = -1;
    
    public float repathRate = 0.5f;

    public bool canSearch = true;

    public bool canMove = true;

    public float speed = 3;

    public float turningSpeed = 5;

    public float slowdownDistance = 0.6f;

    public float pickNextWaypointDist = 2;

    public float forwardLook = 1;

    public float endReachedDistance = 0.2f;

    public bool closestOnPathCheck = true;

    /// <summary>
    /// Never set here, so it stays 0 unless a subclass changes it.
    /// </summary>
    protected float minMoveScale;

    protected Seeker seeker;

    protected Transform tr;

    protected float lastRepath = -9999;

    public Path path;

    protected int currentWaypointIndex = 0;

    
    public bool targetReached;

    /// <summary>
    /// This flag is cleared while a request is in flight and set again by OnPathComplete, so
    /// TrySearchPath does not start a second request meanwhile.
    /// </summary>
    protected bool canSearchAgain = true;

    /// <summary>
    /// These record where and when the waypoint index last advanced; OnPathComplete starts its
    /// probe from that spot if it is under 0.3 s old.
    /// </summary>
    protected float lastFoundWaypointTime = -9999;

    protected Vector3 lastFoundWaypointPosition;

    internal Vector3 moveDirection;
    private bool startHasRun;
    private Coroutine repeatSearchCoroutine;
    public System.Action onTargetReached;

    public int PathPointsCount => path.vectorPath.Count;

    public int CurrentWaypointIndex => currentWaypointIndex;

    public bool TargetReached => targetReached;

    public override void AbilityAwake()
    {
        base.AbilityAwake();
        seeker = GetComponent<Seeker>();
        tr = animal.transform;
        if (targetReachedTransform == null)
        {
            targetReachedTransform = tr;
        }
    }

    public override void AbilityStart()
    {
        startHasRun = true;
        base.AbilityStart();
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        lastRepath = -9999f;
        canSearchAgain = true;
        lastFoundWaypointPosition = GetFeetPosition();
        // An activation before AbilityStart resets the search state but hooks no callback and
        // starts no search.
        if (startHasRun)
        {
            seeker.pathCallback += OnPathComplete;

            repeatSearchCoroutine = StartCoroutine(RepeatTrySearchPath());
        }
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        if (seeker != null && !seeker.IsDone())
        {
            seeker.GetCurrentPath().Error();
        }

        if (path != null)
        {
            path.Release(this);
        }

        path = null;

        if (seeker != null)
        {
            seeker.pathCallback -= OnPathComplete;
        }

        if (repeatSearchCoroutine != null)
        {
            StopCoroutine(repeatSearchCoroutine);
            repeatSearchCoroutine = null;
        }
    }


    public void OnStop()
    {
        OnDeactivate();
    }

    protected IEnumerator RepeatTrySearchPath()
    {
        while (true)
        {
            yield return new WaitForSeconds(TrySearchPath());
        }
    }

    /** Tries to search for a path if there is not already one being calculated */
    public float TrySearchPath()
    {
        if (Time.time - lastRepath >= repathRate && canSearchAgain && canSearch && target != null)
        {
            SearchPath();
            return repathRate;
        }
        else
        {
            // Use a smaller value to check for a path more often
            float t = repathRate - (Time.time - lastRepath);
            // For example, with repathRate 0.5 and the last search 0.2 s ago, this waits 0.3 s.
            // When the search is blocked only by canSearchAgain or a missing target, it returns 0
            // once the rate has elapsed, so the coroutine retries next frame.
            return t < 0 ? 0 : t;
        }
    }

    public void SetTarget(Object requester,Transform newTarget)
    {
        // A null requester always resets the flag. The same requester with the same transform
        // keeps it, so repeated calls do not fire onTargetReached again.
        bool differentRequester = requester == null || requester != targetRequester;
        bool differentTransform = newTarget != target;
        if (differentRequester || differentTransform)
        {
            targetReached = false;
        }
        target = newTarget;
        targetRequester = requester;
    }
    
    public virtual void SearchPath()
    {
        if (target == null)
            throw new System.InvalidOperationException("Target is null");
        lastRepath = Time.time;
        Vector3 targetPosition = target.position;

        canSearchAgain = false;
        // The path runs from the feet position and is limited to graphMask; the result arrives in
        // OnPathComplete.
        seeker.StartPath(GetFeetPosition(), targetPosition, null,graphMask);
    }

    public virtual void OnTargetReached()
    {
        onTargetReached?.Invoke();
    }

    public virtual void OnPathComplete(Path _p)
    {
        ABPath p = _p as ABPath;
        if (p == null) throw new System.Exception("This function only handles ABPaths, do not use special path types");

        canSearchAgain = true;

        // Claim the new path
        p.Claim(this);

        // Path couldn't be calculated of some reason.
        // More info in p.errorLog (debug string)
        if (p.error)
        {
            // A failed result is released and the previous path is kept.
            p.Release(this);
            return;
        }

        // Release the previous path
        if (path != null) path.Release(this);

        // Replace the old path
        path = p;

        // Reset some variables
        currentWaypointIndex = 0;

        // Walks from the probe point toward the feet in one-unit steps, calling CalculateVelocity
        // at each step so the new path's index skips waypoints already passed. For example, points
        // 5 units apart with pickNextWaypointDist 2 give steps 2, with probes at 0, 1 and 2 units.
        if (closestOnPathCheck)
        {
            // Within 0.3 s of the last index advance, the probe starts where that advance
            // happened; otherwise it starts at the path's start point.
            Vector3 probePosition = Time.time - lastFoundWaypointTime < 0.3f ? lastFoundWaypointPosition : p.originalStartPoint;
            Vector3 sourcePosition = GetFeetPosition();
            Vector3 dir = sourcePosition - probePosition;
            float magn = dir.magnitude;
            dir /= magn;
            int steps = (int)(magn / pickNextWaypointDist);

            for (int i = 0; i <= steps; i++)
            {
                CalculateVelocity(probePosition);
                probePosition += dir;
            }
        }
    }

    public virtual Vector3 GetFeetPosition()
    {
        return transform.position;
    }

    protected Vector3 targetPoint;
    protected Vector3 targetDirection;
    
    public void Update()
    {
        if (!canMove) { return; }

        Vector3 dir = CalculateVelocity(GetFeetPosition());

        // Both vectors are taken into the body's local space before they are combined.
        moveDirection = tr.InverseTransformDirection(targetDirection).X() + tr.InverseTransformDirection(dir).Z();

        if (target != null)
        {
            // The height difference adds a climb term; for example, a target 5 units higher adds 1
            // upward before normalizing.
            moveDirection += Vector3.up * (target.position.y - transform.position.y)*0.2f;
        }
        moveDirection.Normalize();
    }
    

    protected float XZSqrMagnitude (Vector3 a, Vector3 b) {
        float dx = b.x - a.x;
        float dz = b.z - a.z;
        return dx*dx + dz*dz;
    }

    /** Calculates desired velocity.
		 * Finds the target path segment and returns the forward direction, scaled with speed.
		 * A whole bunch of restrictions on the velocity is applied to make sure it doesn't overshoot, looks good and that slowdown
		 * and pickNextWaypoint distances are respected.
		 */
    protected Vector3 CalculateVelocity (Vector3 currentPosition)
    {
        if (target == null || targetReachedTransform == null)
        {
            return Vector3.zero;
        }

        if (path == null || path.vectorPath == null || path.vectorPath.Count == 0) return Vector3.zero;

        List<Vector3> vPath = path.vectorPath;

        if (vPath.Count == 1)
        {
            // A one-point path gets the current position inserted as its start so that a segment
            // exists; this edits path.vectorPath itself.
            vPath.Insert(0, currentPosition);
        }

        if (currentWaypointIndex >= vPath.Count)
        {
            currentWaypointIndex = vPath.Count - 1;
        }

        // The index is kept between 1 and Count-1, so the segment from index-1 to index is always
        // valid.
        if (currentWaypointIndex <= 1) currentWaypointIndex = 1;

        while (true)
        {
            if (currentWaypointIndex < vPath.Count - 1)
            {
                //There is a "next path segment"
                float sqrDist = XZSqrMagnitude(vPath[currentWaypointIndex], currentPosition);
                // The comparison uses squared distances: with pickNextWaypointDist 2, a waypoint
                // 1.5 away (2.25 < 4) is passed. The last waypoint is never passed.
                if (sqrDist < pickNextWaypointDist * pickNextWaypointDist)
                {
                    lastFoundWaypointPosition = currentPosition;
                    lastFoundWaypointTime = Time.time;
                    currentWaypointIndex++;
                }
                else
                {
                    break;
                }
            }
            else
            {
                break;
            }
        }

        Vector3 targetPoint = CalculateTargetPoint(currentPosition, vPath[currentWaypointIndex - 1], vPath[currentWaypointIndex]);
        Vector3 dir = targetPoint - currentPosition;
        dir.y = 0;

        float distanceFromTransformToTarget = (tr.position.XZ()-target.position.XZ()).magnitude;
        float distanceFromTargetToTargetReached = (targetReachedTransform.position.XZ() - target.position.XZ()).magnitude;
        // The smaller of the body-to-target and reach-point-to-target distances drives both
        // slowdown and arrival.
        float minDistance = Mathf.Min(distanceFromTransformToTarget, distanceFromTargetToTargetReached);

        // For example, standing 0.3 from the target with slowdownDistance 0.6 scales speed by 0.5.
        float slowdown = Mathf.Clamp01(minDistance / slowdownDistance);

        this.targetDirection = dir;
        this.targetPoint = targetPoint;

        // Once targetReached is set, it stays set until SetTarget resets it, and the callback runs
        // only on the first tick.
        if (target != null && (targetReached || (currentWaypointIndex == vPath.Count - 1 && minDistance <= endReachedDistance)))
        {
            if (!targetReached)
            {
                targetReached = true;
                OnTargetReached();
            }

            // No forward speed; Update turns the body by the sideways part of targetDirection,
            // which then points at the target itself.
            if ( target != null && needToLookAtTarget )
            {
                this.targetDirection = (target.position - currentPosition).XZ();
            }
			
            return Vector3.zero;
        }


        Vector3 forward = tr.forward;
        float dot = Vector3.Dot(dir.normalized, forward);
        // A negative dot, meaning the target is behind, is raised to minMoveScale, so the body
        // never gets a backward speed.
        float sp = Mathf.Max(dot, minMoveScale) * slowdown;

        if (Time.deltaTime > 0)
        {
            // Speed is capped at minDistance/(2·deltaTime); for example, 0.1 away at 0.02 s per
            // frame caps it at 2.5.
            sp = Mathf.Clamp(sp, 0, (minDistance / (Time.deltaTime * 2)));
        }
        return forward * sp;
    }

    /** Rotates in the specified direction.
		 * Rotates around the Y-axis.
		 * \see turningSpeed
		 */
    protected virtual void RotateTowards (Vector3 dir)
    {
        if (dir == Vector3.zero) return;

        Quaternion rot = tr.rotation;
        Quaternion toTarget = Quaternion.LookRotation(dir);

        // Only yaw is kept after the slerp, so the body never pitches or rolls.
        rot = Quaternion.Slerp(rot, toTarget, turningSpeed * Time.deltaTime);
        Vector3 euler = rot.eulerAngles;
        euler.z = 0;
        euler.x = 0;
        rot = Quaternion.Euler(euler);
        tr.rotation = rot;
    }

    /** Calculates target point from the current line segment.
		 * \parameter p Current position
		 * \parameter a Line segment start
		 * \parameter b Line segment end
		 *
		 * \see CalculateVelocity
		 */

    protected Vector3 CalculateTargetPoint (Vector3 p, Vector3 a, Vector3 b)
    {
        // Both ends are flattened to p's height. The result is p's projection on the segment,
        // pushed ahead by forwardLook minus p's distance from the segment. For example, with a at
        // (0,0,0), b at (10,0,0) and forwardLook 1, p at (2,0,0.5) gives factor 0.2 plus 0.05,
        // i.e. (2.5,0,0). At a distance of 1 or more there is no look-ahead.
        a.y = p.y;
        b.y = p.y;

        float magn = (a - b).magnitude;
        if (magn == 0) return a;

        float closest = Mathf.Clamp01(VectorMath.ClosestPointOnLineFactor(a, b, p));
        Vector3 point = (b - a) * closest + a;
        float distance = (point - p).magnitude;

        float targetOffset = Mathf.Clamp(forwardLook - distance, 0, forwardLook);
        float targetFactor = targetOffset / magn;

        targetFactor = Mathf.Clamp(targetFactor + closest, 0, 1);

        return (b - a) * targetFactor + a;
    }

    public void SetTagAvailability(string tag, bool traversable)
    { 
        int mask = seeker.traversableTags;
        string[] tagNames = AstarPath.FindTagNames();
        int tagIndex = -1;
        for (int i = 0; i < tagNames.Length; i++) {
            if (tagNames[i].Equals(tag)) {
                tagIndex = i;
                break;
            }
        }

        if (tagIndex >= 0)
        {
            // The << operator binds tighter than | and &, so only the tag's bit changes; for
            // example, tag index 3 is the value 8. An unknown tag logs an error and leaves the
            // mask as it is.
            seeker.traversableTags = traversable
                ? mask | 1 << tagIndex
                : mask & ~(1 << tagIndex);
        }
        else
        {
            Debug.LogError($"Тэг A* {tag} не найден!");
        }
    }
}
