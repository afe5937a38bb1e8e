/*
 * Holds the scene's array of WayPoint nodes and a lazily found shared instance, and answers
 * nearest-node queries for cars.
 */
using UnityEngine;

public class CarsManager : MonoBehaviour 
{
    public WayPoint[] wayPoints;

    [HideInInspector]
    public Transform container;

    [HideInInspector]
    public bool useRaycast = false;

    [HideInInspector]
    public LayerMask mask;

    [HideInInspector]
    public float maxDistance;

    [HideInInspector]
    public Mesh mesh;
    [HideInInspector]
    public Vector3 meshOffset = Vector3.zero;

    private static CarsManager instance; 

    /// <summary>
    /// Searches the scene on first access and caches the result; the result is null when no
    /// CarsManager exists.
    /// </summary>
    public static CarsManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = GameObject.FindObjectOfType(typeof(CarsManager)) as CarsManager;
            }
            return instance;
        }
    }

    /// <summary>
    /// Linear scan by straight-line distance, with -1 marking that no candidate has been seen yet.
    /// With checkEmpty set, occupied nodes are skipped; if all are occupied, index stays 0 and the
    /// first node is returned anyway. An empty array throws on the final index.
    /// </summary>
    public WayPoint GetClosestPoint (Transform trans, bool checkEmpty = false)
    {
        float closest = -1f;
        float curDistance;
        int index = 0;

        for (int i = 0; i < wayPoints.Length; i++)
        {
            if (checkEmpty && wayPoints[i].currentCar != null)
                continue;

            curDistance = (trans.position - wayPoints[i].transform.position).magnitude;

            if (closest == -1f || curDistance < closest)
            {
                closest = curDistance;
                index = i;
            }
        }
        return wayPoints[index];
    }
} 
