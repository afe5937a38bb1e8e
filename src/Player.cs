using UnityEngine;

/// <summary>The animal the user controls.</summary>
public class Player : Animal
{
    public static Player Instance { get; private set; }

    /// <summary>The move stick as the touch input leaves it: x turns, y pushes forward.</summary>
    [HideInInspector] public Vector2 stick;

    /// <summary>The walk reads the stick's y as forward; fly, swim and wall move read z as forward and y as climb, so the push is both.</summary>
    public Vector3 Joystick => new Vector3(stick.x, stick.y, stick.y);

    /// <summary>Instance is set first: abilities compare their animal with it in AbilityAwake.</summary>
    protected override void Awake()
    {
        Instance = this;
        base.Awake();
    }
}
