/*
 * Marks an object as the home. On Awake it turns every non-mesh collider into a trigger and tags
 * its map mark as Home, and it exposes a spawn position offset from a target transform.
 */
using UnityEngine;

[RequireComponent(typeof(MapMarkCreater))]
public class Home : MonoBehaviour
{
    [SerializeField]
    private Transform spawnObjectsTarget;
    public Vector3 spawnOffset;

    public Vector3 SpawnObjectsPosition
    {
        get
        {
            return this.spawnObjectsTarget.position + this.spawnOffset;
        }
    }

    private void Awake()
    {
        MeshCollider meshCollider;
        Collider[] colliders = GetComponents<Collider>();
        for (int i = 0; i < colliders.Length; i++)
        {
            meshCollider = colliders[i] as MeshCollider;
            if (meshCollider == null && !colliders[i].isTrigger)
            {
                colliders[i].isTrigger = true;
            }

        }

        GetComponent<MapMarkCreater>().ObjectType = LegendPointType.Home;
    }

    private void Start()
    {
        // Falls back to this object, so when no target is assigned, SpawnObjectsPosition needs
        // Start to have run.
        if (this.spawnObjectsTarget == null)
        {
            this.spawnObjectsTarget = transform;
        }
    }
}
