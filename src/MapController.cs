using UnityEngine;

/// <summary>Holds the map view's camera height; map marks are placed just below it.</summary>
public class MapController : MonoBehaviour
{
    static MapController instance;

    public static MapController Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<MapController>();
            return instance;
        }
    }

    public float cameraHeight = 100f;
}
