/*
 * Swaps the object for a new ragdoll copy posed the same way, then deactivates the original. Load
 * does the swap and returns the hips bone. ExplosionLoad and PunchLoad call it, then apply a blast
 * to every body or set a velocity on the hips.
 */
using UnityEngine;

public class RagdollLoader : MonoBehaviour 
{
	public GameObject ragdoll;
	public GameObject newModel;

	void Start () 
	{
	
	}
	
	void Update () 
	{
	
	}

	public Transform Load()
	{
		newModel = GameObject.Instantiate(ragdoll, transform.position, transform.rotation);
		newModel.transform.parent = transform.parent;

		Transform[] oldTransforms = GetComponentsInChildren<Transform>();
		Transform[] newTransforms = newModel.GetComponentsInChildren<Transform>();
        Transform hips = null;

		// Pairs bones by index in hierarchy order, so the ragdoll prefab needs the same transform
		// layout and at least as many transforms. The last name containing Hips or hips wins.
		for (int i = 0; i < oldTransforms.Length; i++)
		{
			newTransforms[i].position = oldTransforms[i].position;
			newTransforms[i].rotation = oldTransforms[i].rotation;
			newTransforms[i].localScale = oldTransforms[i].localScale;

            if (newTransforms[i].name.Contains("Hips") || newTransforms[i].name.Contains("hips"))
            {
                hips = newTransforms[i];
            }
		}

        gameObject.SetActive(false);
        return hips;
	}

	public void ExplosionLoad (Vector3 explosionPosition, float explosionForce)
	{
		Load();

		Rigidbody[] rbs = newModel.GetComponentsInChildren<Rigidbody>();

		foreach (Rigidbody rb in rbs)
		{
			rb.AddExplosionForce(explosionForce, explosionPosition, 100f);
		}
	}

    public void PunchLoad(Vector3 explosionPosition, float explosionForce)
	{
		Transform hips = Load();

        if (hips != null)
        {
            Rigidbody rb = hips.GetComponent<Rigidbody>();

            if (rb != null)
            {
                // Sets, rather than adds, a velocity of explosionForce units per second pointing
                // away from the hit position.
                rb.velocity = (hips.position - explosionPosition).normalized * explosionForce;
            }
        }
	}
}
