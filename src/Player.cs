using UnityEngine;

/// <summary>The animal the user controls.</summary>
public class Player : Animal
{
    public static Player Instance { get; private set; }

    /// <summary>The control panel's vector while it is in use, else zero.</summary>
    public Vector3 Joystick => ControlsPanel.Instance != null && ControlsPanel.Instance.active ? ControlsPanel.Instance.currentVector : Vector3.zero;

    /// <summary>Instance is set first: abilities compare their animal with it in AbilityAwake.</summary>
    protected override void Awake()
    {
        Instance = this;
        base.Awake();
    }
}
