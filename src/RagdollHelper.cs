/*
 * Gathers a character's joints, rigidbodies and colliders and switches the rigidbodies between
 * frozen and free physics. The constructor freezes them, and TurnOn releases them with gravity and
 * pushes them away from a point.
 */
using UnityEngine;

[System.Serializable]
public class RagdollHelper
{
    public GameObject rootObject;
    public CharacterJoint[] joints;
    public Rigidbody[] rbs;
    public Collider[] colliders;

    public RagdollHelper(GameObject _rootObject)
    {
        rootObject = _rootObject;

        joints = rootObject.GetComponentsInChildren<CharacterJoint>();
        rbs = rootObject.GetComponentsInChildren<Rigidbody>();
        colliders = rootObject.GetComponentsInChildren<Collider>();

        foreach (Rigidbody rb in rbs)
        {
            rb.isKinematic = true;
            rb.constraints = RigidbodyConstraints.FreezeAll;
            rb.useGravity = false;
        }
    }

    public void TurnOn()
	{
		TurnOn(0);
	}

    /// <summary>
    /// Velocities are cleared on all bodies before any force is applied, so the push acts from
    /// rest; 100 is the explosion radius.
    /// </summary>
    public void TurnOn(Vector3 explosionPosition, float explosionForce)
    {
        foreach (Rigidbody rb in rbs)
        {
            rb.constraints = RigidbodyConstraints.None;
            rb.isKinematic = false;
            rb.useGravity = true;
            rb.velocity = Vector3.zero;
        }

        foreach (Rigidbody rb in rbs)
        {
            rb.AddExplosionForce(explosionForce, explosionPosition, 100f);
        }
    }

	/// <summary>
	/// Centres the blast on the root object's position; the overload with no arguments passes zero
	/// force.
	/// </summary>
	public void TurnOn (float explosionForce)
	{
		TurnOn(rootObject.transform.position, explosionForce);
	}
}
