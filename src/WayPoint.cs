/*
 * A node in a directed road graph. It keeps its outgoing links with one distance per link at
 * matching indices, its incoming links as back-references, and the car currently holding it. The
 * two swap methods reverse links and update both ends of each link together.
 */
using UnityEngine;
using System.Collections.Generic;

public class WayPoint : MonoBehaviour
{
    public List<WayPoint> incomingWays;
    public List<WayPoint> outomingWays;
    public List<float> distances;
    public GameObject currentCar;

    public WayPoint()
    {
        incomingWays = new List<WayPoint>();
        outomingWays = new List<WayPoint>();
        distances = new List<float>();
    }

    /// <summary>
    /// Acts only on a dead end reached from more than one node. It reverses the first incoming link
    /// whose source has another exit and moves the stored distance with it, so the source keeps a
    /// way out. Example: with sources A, which has two exits, and B, A→this becomes this→A.
    /// </summary>
    public bool TrySwapDirection ()
    {
        if (outomingWays.Count == 0 && incomingWays.Count > 1)
        {
            for (int i = 0; i < incomingWays.Count; i++)
            {
                if (incomingWays[i].outomingWays.Count > 1)
                {
                    int myIndex = incomingWays[i].outomingWays.IndexOf(this);

                    outomingWays.Add(incomingWays[i]);
                    distances.Add(incomingWays[i].distances[myIndex]);

                    incomingWays[i].outomingWays.RemoveAt(myIndex);
                    incomingWays[i].distances.RemoveAt(myIndex);

                    incomingWays[i].incomingWays.Add(this);

                    incomingWays.RemoveAt(i);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Reverses every link at this node, so former outgoing nodes become incoming and the reverse.
    /// Distances are recalculated on this node and each neighbour. A node with only incoming or
    /// only outgoing links is left alone, and false is returned.
    /// </summary>
    public bool ForceSwap ()
    {
        if (incomingWays.Count > 0 && outomingWays.Count > 0)
        {
            WayPoint[] ways = outomingWays.ToArray();

            outomingWays.Clear();

            for (int i = 0; i < incomingWays.Count; i++)
            {
                incomingWays[i].outomingWays.Remove(this);
                incomingWays[i].incomingWays.Add(this);
                incomingWays[i].CalculateDistances();

                outomingWays.Add(incomingWays[i]);
            }

            incomingWays.Clear();

            for (int i = 0; i < ways.Length; i++)
            {
                ways[i].outomingWays.Add(this);
                ways[i].incomingWays.Remove(this);
                ways[i].CalculateDistances();

                incomingWays.Add(ways[i]);
            }

            CalculateDistances();

            return true;
        }

        return false;
    }

    public void CalculateDistances ()
    {
        distances.Clear();

        for (int i = 0; i < outomingWays.Count; i++)
        {
            float distance = (transform.position - outomingWays[i].transform.position).magnitude;

            distances.Add(distance);
        }
    }
}
