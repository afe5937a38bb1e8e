using UnityEngine;

/// <summary>
/// One sound made by SoundManager. Once it has ended or been stopped (and is not paused), it
/// removes its object and its id.
/// </summary>
public class Audio : MonoBehaviour
{
    public AudioSource audioSource;
    public bool paused;
    internal int id;

    void Update()
    {
        if (!paused && !audioSource.isPlaying)
            Destroy(gameObject);
    }

    void OnDestroy()
    {
        SoundManager.Forget(id);
    }

    public void Stop()
    {
        paused = false;
        audioSource.Stop();
    }

    public void Pause()
    {
        audioSource.Pause();
        paused = true;
    }

    public void Resume()
    {
        audioSource.UnPause();
        paused = false;
    }

    public void SetVolume(float volume)
    {
        audioSource.volume = volume;
    }
}
