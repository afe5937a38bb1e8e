/*
 * Swings a door between its start rotation and one turned openAngle degrees about local Y, with
 * the sign set by direction. It opens when objects enter its trigger and closes once it has stayed
 * fully open and empty for openTime seconds. Opening starts only from fully closed.
 */
using System.Collections.Generic;
using UnityEngine;

public class MyDoor : MonoBehaviour
{

    float closeTimer;
    private float openProgress;
    private Quaternion originRotation;
    private Quaternion targetRotation;
    public float openSpeed = 0.1f;
    public float openAngle = 90f;
    public float openTime = 3f;
    public int direction = 1;
    private Vector3 rotationVector = Vector3.up;
    private Coroutine coroutine;
    private List<GameObject> objectsList = new List<GameObject>();
    private bool isOpening;
    private bool isClosing;

    private void Start()
    {
        originRotation = transform.localRotation;
        targetRotation = Quaternion.Euler(transform.localEulerAngles + direction * rotationVector * openAngle);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Duplicates are skipped, so one exit removes the object.
        if (!objectsList.Contains(other.gameObject))
        {
            objectsList.Add(other.gameObject);
        }
        if (openProgress <= 0f)
        {
            isOpening = true;
        }

    }

    private void OnTriggerExit(Collider other)
    {
        objectsList.Remove(other.gameObject);
    }

    private void Update()
    {
        if (isOpening)
        {
            // openSpeed is the swing time in seconds: with 0.1, progress climbs from 0 to 1 in
            // about 0.1 s.
            openProgress += Time.deltaTime / openSpeed;
            if (openProgress >= 1f)
            {
                isOpening = false;
                // Reaching full open sets the close countdown.
                closeTimer = openTime;
            }
        }
        else if (isClosing)
        {
            openProgress -= Time.deltaTime / openSpeed;
            if (openProgress <= 0f)
            {
                isClosing = false;
            }
        }
        // Slerp clamps its factor to 0..1, so progress past either end does not over-rotate the
        // door.
        this.transform.localRotation = Quaternion.Slerp(originRotation, targetRotation, openProgress);



        // The close countdown runs only while fully open with nobody inside. Re-entry pauses the
        // timer without resetting it. Objects destroyed or turned off inside send no exit, so they
        // are dropped here.
        objectsList.RemoveAll(o => o == null || !o.activeInHierarchy);
        if (openProgress >= 1f && objectsList.Count <= 0)
        {
            closeTimer -= Time.deltaTime;
            if (closeTimer <= 0f)
            {
                isClosing = true;
            }
        }
    }
}
