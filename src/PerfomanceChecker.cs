/*
 * Lowers the physics update frequency when the frame rate stays low and keeps the resulting grade
 * across sessions in PlayerPrefs. One instance is found or created on demand. Start detaches it
 * from any parent, restores the stored grade and applies it. A coroutine then counts frames over
 * ten-second windows and raises the grade whenever fewer than 290 frames pass.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PerfomanceChecker : MonoBehaviour 
{
    private static PerfomanceChecker instance;

    public bool isLowFps = false;
    public bool isVeryLowFps = false;

    [SerializeField]
    private int perfomanceGrade = 0;

    public static PerfomanceChecker Instance
    {
        get
        {
            if (instance == null)
            {
                instance = GameObject.FindObjectOfType<PerfomanceChecker>();

                if (instance == null)
                {
                    instance = new GameObject("PerfomanceChecker", typeof(PerfomanceChecker)).
                        GetComponent<PerfomanceChecker>();
                }
            }

            return instance;
        }
    }

    public static int PerfomanceGrade
    {
        get
        {
            return Instance.perfomanceGrade;
        }
    }

	void Start ()
    {
        transform.parent = null;
        Application.targetFrameRate = 200;
        perfomanceGrade = PlayerPrefs.GetInt("PerfomanceGrade", 0);
        UpdatePerfomanceGrade();
        StartCoroutine(CheckPerfomanceGrade());
	}

    IEnumerator CheckPerfomanceGrade()
    {
        yield return new WaitForSeconds(3f);

        float frames;
        // Starting 10000 frames back makes the first comparison pass as fast, so the first real
        // measurement covers the following ten seconds.
        float lastFramesCount = Time.frameCount - 10000;

        while (true)
        {
            frames = Time.frameCount;

            // 290 frames in ten seconds is 29 fps. After a raise, it waits 3 more seconds before
            // the next window begins.
            if ((frames - lastFramesCount) < 290)
            {
                Debug.Log((frames - lastFramesCount).ToString() + " frames per 10 seconds");
                perfomanceGrade++;
                PlayerPrefs.SetInt("PerfomanceGrade", perfomanceGrade);
                UpdatePerfomanceGrade();
                yield return new WaitForSeconds(3f);
            }

            lastFramesCount = Time.frameCount;
            yield return new WaitForSeconds(10f);
        }
    }

    void UpdatePerfomanceGrade()
    {
        // Applies every step from 0 up to the grade in order, so the last matching case wins.
        // Grade 0 ends at 0.02 s, and any grade of 1 or more ends at 0.03 s.
        for (int i = 0; i <= perfomanceGrade; i++)        
        {
            switch (i)
            {
                case 0:
                    Time.fixedDeltaTime = 0.02f;
                    break;
                case 1:
                    Time.fixedDeltaTime = 0.03f;
                    break;
                default:
                    break;
            }
        }
    }
}
