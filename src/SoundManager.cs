using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays clips on AudioSources it makes, each on its own object under a "SoundManager" object or
/// under the given transform, and hands them out by id. The global volumes are set by the settings.
/// </summary>
public static class SoundManager
{
    public static float globalVolume = 1f;
    public static float globalSoundsVolume = 1f;
    public static float globalMusicVolume = 1f;

    static readonly Dictionary<int, Audio> audios = new Dictionary<int, Audio>();
    static int lastId;
    static GameObject root;

    /// <summary>Starts the clip at the volume given (callers apply the global volumes). A sound at a transform follows it.</summary>
    public static int PlaySound(AudioClip clip, float volume, bool loop = false, Transform at = null, bool startPaused = false)
    {
        if (at == null && root == null)
            root = new GameObject("SoundManager");

        var obj = new GameObject("Sound " + (lastId + 1));
        obj.transform.SetParent(at != null ? at : root.transform, false);

        var audio = obj.AddComponent<Audio>();
        audio.id = ++lastId;
        audio.audioSource = obj.AddComponent<AudioSource>();
        audio.audioSource.clip = clip;
        audio.audioSource.volume = volume;
        audio.audioSource.loop = loop;
        audio.audioSource.Play();
        if (startPaused)
            audio.Pause();

        audios[audio.id] = audio;
        return audio.id;
    }

    /// <summary>The sound with that id, or null once it has been released.</summary>
    public static Audio GetSoundAudio(int id)
    {
        Audio audio;
        return audios.TryGetValue(id, out audio) ? audio : null;
    }

    internal static void Forget(int id)
    {
        audios.Remove(id);
    }
}
