// Stand-in for the A* pathfinding package (namespace Pathfinding, AstarPath). Not the package's code;
// written from what src calls. A code-built scene has no graph, so a path runs straight from start to end.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
        public bool error;
        /// <summary>Set once the path is computed and handed back.</summary>
        internal bool returned;
        private readonly List<object> claimedBy = new List<object>();

        public void Error() => error = true;
        public void Claim(object o) => claimedBy.Add(o);
        public void Release(object o) => claimedBy.Remove(o);
    }

    public class ABPath : Path
    {
        public Vector3 originalStartPoint, originalEndPoint, startPoint, endPoint;
    }

    /// <summary>Asks for paths for its object. The path is computed and handed back at once.</summary>
    public class Seeker : MonoBehaviour
    {
        public OnPathDelegate pathCallback;
        /// <summary>Bit i set: nodes with tag i may be crossed. With no graph there are no tagged nodes.</summary>
        public int traversableTags = -1;
        private Path currentPath;

        public bool IsDone() => currentPath == null || currentPath.returned;
        public Path GetCurrentPath() => currentPath;

        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback, int graphMask)
        {
            var p = new ABPath { originalStartPoint = start, originalEndPoint = end, startPoint = start, endPoint = end };
            currentPath = p;
            p.vectorPath.Add(start);
            p.vectorPath.Add(end);
            p.returned = true;
            pathCallback?.Invoke(p);
            callback?.Invoke(p);
            return p;
        }
    }

    public static class VectorMath
    {
        /// <summary>Factor t of the point on the line start + t*(end - start) closest to point (not clamped).</summary>
        public static float ClosestPointOnLineFactor(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
        {
            Vector3 dir = lineEnd - lineStart;
            float sqr = dir.sqrMagnitude;
            return sqr <= 0.000001f ? 0 : Vector3.Dot(point - lineStart, dir) / sqr;
        }
    }
}

/// <summary>The pathfinding system's scene component.</summary>
public class AstarPath : MonoBehaviour
{
    public static AstarPath active;
    /// <summary>Names of the 32 node tags (set in the scene); unnamed ones read "Tag i", tag 0 "Basic Ground".</summary>
    public string[] tagNames;

    private void Awake() => active = this;

    private void OnDestroy()
    {
        if (active == this) active = null;
    }

    /// <summary>Rebuilds the graphs; the scene has none, so there is nothing to build.</summary>
    public void Scan() { }

    public static string[] FindTagNames()
    {
        if (active == null) active = FindObjectOfType<AstarPath>();
        var names = new string[32];
        for (int i = 0; i < 32; i++)
        {
            string set = active != null && active.tagNames != null && i < active.tagNames.Length ? active.tagNames[i] : null;
            names[i] = !string.IsNullOrEmpty(set) ? set : i == 0 ? "Basic Ground" : "Tag " + i;
        }
        return names;
    }
}
