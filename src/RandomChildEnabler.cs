/*
 * On start, leaves exactly one randomly chosen child active; int Random.Range excludes its upper
 * bound.
 */
using UnityEngine;

public class RandomChildEnabler : MonoBehaviour
{
    private void Start()
    {
        int activeIndex = Random.Range(0, transform.childCount);
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(i == activeIndex);
        }
    }
}
