// Stand-in for the water asset's camera component CameraDepthMode. Not the asset's code; written from
// what src calls. It keeps who needs the camera's depth texture; depth is on while anyone does.
using System.Collections.Generic;
using UnityEngine;

public class CameraDepthMode : MonoBehaviour
{
    public readonly HashSet<Object> requesters = new HashSet<Object>();
    /// <summary>Stand-in only: whether the camera renders a depth texture.</summary>
    public bool depthEnabled;

    public void AddDepthRequester(Object requester)
    {
        requesters.Add(requester);
        depthEnabled = true;
    }

    public void RemoveDepthRequester(Object requester)
    {
        requesters.Remove(requester);
        depthEnabled = requesters.Count > 0;
    }
}
