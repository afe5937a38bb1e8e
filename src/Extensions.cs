using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class CollectionExtensions
{
    /// <summary>A random element, or default when there is none.</summary>
    public static T RandomItem<T>(this IList<T> list)
    {
        return list.Count == 0 ? default : list[Random.Range(0, list.Count)];
    }

    /// <summary>The last element, or default when there is none.</summary>
    public static T LastItem<T>(this IList<T> list)
    {
        return list.Count == 0 ? default : list[list.Count - 1];
    }

    /// <summary>The direct children, in order.</summary>
    public static Transform[] Childs(this Transform transform)
    {
        var childs = new Transform[transform.childCount];
        for (int i = 0; i < childs.Length; i++)
            childs[i] = transform.GetChild(i);
        return childs;
    }
}

/// <summary>Component picks: the named components are kept, the others are zero (or set from the argument).</summary>
public static class VectorExtensions
{
    public static Vector3 XZ(this Vector3 v) => new Vector3(v.x, 0, v.z);
    public static Vector3 XZ(this Vector3 v, float y) => new Vector3(v.x, y, v.z);
    public static Vector3 XZ(this Vector3 v, Vector3 height) => new Vector3(v.x, height.y, v.z);
    public static Vector3 X(this Vector3 v) => new Vector3(v.x, 0, 0);
    public static Vector3 Y(this Vector3 v) => new Vector3(0, v.y, 0);
    public static Vector3 Z(this Vector3 v) => new Vector3(0, 0, v.z);
    public static Vector3 XY(this Vector3 v) => new Vector3(v.x, v.y, 0);
    public static Vector3 XY(this Vector3 v, float z) => new Vector3(v.x, v.y, z);
    public static Vector3 YZ(this Vector3 v, float x) => new Vector3(x, v.y, v.z);

    /// <summary>Moves the point by a random offset on the ground plane, at most r away.</summary>
    public static Vector3 RandomizeXZ(this Vector3 v, float r) => v.RandomizeXZ(0, r);

    /// <summary>Moves the point in a random ground direction by a distance between min and max.</summary>
    public static Vector3 RandomizeXZ(this Vector3 v, float min, float max)
    {
        float angle = Random.Range(0f, 2 * Mathf.PI);
        float distance = Random.Range(min, max);
        return v + new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * distance;
    }

    /// <summary>Euler angles from 0..360 to -180..180, so they can be subtracted.</summary>
    public static Vector3 ToAngles(this Vector3 v) => new Vector3(SignedAngle(v.x), SignedAngle(v.y), SignedAngle(v.z));

    static float SignedAngle(float a)
    {
        a %= 360;
        return a > 180 ? a - 360 : (a <= -180 ? a + 360 : a);
    }

    /// <summary>Reads Vector3.ToString() output such as "(1.00, 2.00, 3.00)".</summary>
    public static Vector3 Vector3FromString(string s)
    {
        string[] parts = s.Trim().TrimStart('(').TrimEnd(')').Split(',');
        return new Vector3(float.Parse(parts[0], CultureInfo.InvariantCulture),
            float.Parse(parts[1], CultureInfo.InvariantCulture),
            float.Parse(parts[2], CultureInfo.InvariantCulture));
    }
}
