/*
 * Waits for the ads manager's load callback, whatever its result, then writes the sheet data to
 * file and loads scene index 1.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingManager : MonoBehaviour
{
    private void Awake()
    {
        MyAdsManager.AddOnLoadListener(OnAdsLoaded);
    }

    private void OnAdsLoaded(bool loaded)
    {
        GoogleSheetReader.WriteAllToFile();
        SceneManager.LoadScene(1);
    }

    private void OnDestroy()
    {
        MyAdsManager.RemoveOnLoadListener(OnAdsLoaded);
    }
}
