/*
 * Helpers that move one transform toward or onto another, copy a component's public fields by
 * reflection, and set a rect's horizontal edges.
 */
using System.Reflection;
using UnityEngine;

public static class TransformExtensions 
{
    /// <summary>
    /// One factor drives both position and rotation; with 0.1, each call closes a tenth of the
    /// remaining gap.
    /// </summary>
    public static void Lerp (this Transform transform, Transform target, float damping)
    {
        transform.position = Vector3.Lerp(transform.position, target.position, damping);
        transform.rotation = Quaternion.Lerp(transform.rotation, target.rotation, damping);
    }

    public static void Lerp (this Transform transform, Transform target, float positionDamping, float rotationDamping)
    {
        transform.position = Vector3.Lerp(transform.position, target.position, positionDamping);
        transform.rotation = Quaternion.Lerp(transform.rotation, target.rotation, rotationDamping);
    }

    public static void Set (this Transform transform, Transform target, bool setScale = false, bool setParent = false)
    {
        transform.position = target.position;
        transform.rotation = target.rotation;
        if (setScale) transform.localScale = target.localScale;
        if (setParent) transform.SetParent(target);
    }

    /// <summary>
    /// Places this transform so that the point offset lands on target. Rotation becomes target's
    /// angles minus offset's local angles, and position shifts by target minus offset position.
    /// Rotation is set first, so a child offset's position is read after the turn.
    /// </summary>
    public static void Set (this Transform transform, Transform target, Transform offset, bool setScale = false, bool setParent = false)
    {
        var targetEulers = target.eulerAngles.ToAngles();
        var offsetEulers = offset.localEulerAngles.ToAngles();
        transform.eulerAngles = targetEulers - offsetEulers;
        transform.position = target.position + (transform.position - offset.position);
        if (setScale) transform.localScale = target.localScale;
        if (setParent) transform.SetParent(target);
    }

    /// <summary>
    /// Adds a component of the original's runtime type to destination and copies each public field
    /// value; properties and non-public fields are not copied.
    /// </summary>
    public static T CopyComponent<T>(this GameObject go, T original, GameObject destination) where T : Component
    {   
        System.Type type = original.GetType ();
        Component copy = destination.AddComponent (type);
 
        FieldInfo[] fields = type.GetFields ();
        foreach (FieldInfo field in fields) 
        {
            field.SetValue (copy, field.GetValue (original));
        }
 
        return copy as T;
    }

    public static Vector3 ToVector3 (Transform transform)
    {
        return (transform.position);
    }

    public static Rect LinedRect (this Rect rect, float xMin, float xMax)
    {
        rect.xMin = xMin;
        rect.xMax = xMax;

        return rect;
    }
}
