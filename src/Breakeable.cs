using UnityEngine;

/// <summary>An object that breaks from a hit strong enough: its broken pieces (if any) replace it and fly off.</summary>
public class Breakeable : MonoBehaviour
{
    public GameObject brokenPrefab;
    public float strength = 1;
    public float piecesLifetime = 10;

    /// <summary>force is the push given to the pieces; amount is the hit's strength.</summary>
    public void Break(Vector3 force, float amount)
    {
        if (amount < strength)
            return;
        if (brokenPrefab != null)
        {
            var pieces = Instantiate(brokenPrefab, transform.position, transform.rotation);
            pieces.transform.localScale = transform.localScale;
            foreach (var rb in pieces.GetComponentsInChildren<Rigidbody>())
                rb.AddExplosionForce(force.magnitude, transform.position - force.normalized, 10f);
            Destroy(pieces, piecesLifetime);
        }
        Destroy(gameObject);
    }
}
