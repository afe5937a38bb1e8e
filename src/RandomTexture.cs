/*
 * Puts a random material from its list on the renderer at startup and records which one was
 * applied; SetMaterial lets other code replace it.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class RandomTexture : MonoBehaviour 
{
    public Material[] materials;
    public Material appliedMaterial;

    private Renderer renderer;

    void Awake () 
    {
        renderer = GetComponent<Renderer>();

        if (materials != null && materials.Length > 0)
        {
            SetMaterial(materials.RandomItem());
        }   
	}

    void Update () 
    {
	
	}

    public void SetMaterial (Material mat)
    {
        appliedMaterial = mat;
        renderer.material = mat;
    }
}
