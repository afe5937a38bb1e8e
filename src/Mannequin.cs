using UnityEngine;

/// <summary>
/// A display animal in the shop; mainCustomize is the customize ability that picks its skin.
/// </summary>
public class Mannequin : MonoBehaviour
{
    public CustomizeAbillity mainCustomize;
}
