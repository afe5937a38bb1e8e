using UnityEngine;

/// <summary>
/// The on-screen stick that turns the camera (the move stick is Player.stick): active while it is
/// held, currentVector is the drag this frame (x turns, y tilts). The input side writes both fields.
/// </summary>
public class ControlsPanel : MonoBehaviour
{
    static ControlsPanel instance;

    public static ControlsPanel Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<ControlsPanel>();
            return instance;
        }
    }

    public bool active;
    public Vector3 currentVector;
}
