/*
 * Keeps the two volume sliders, SoundManager's static volumes, PlayerPrefs and the on/off icons in
 * step. Awake loads the saved values first and only then registers listeners. Both sliders route
 * every change through one handler, which writes both volumes and both prefs together. The mute
 * buttons toggle a slider between zero and its last nonzero value.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsManager : MonoBehaviour
{
    static SettingsManager instance;
    public static SettingsManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<SettingsManager>();

                if (instance == null)
                {
                    // When no instance exists, a new GameObject carrying this component is
                    // created, so the getter does not return null.
                    instance = new GameObject("SettingsManager", typeof(SettingsManager)).GetComponent<SettingsManager>();
                }
            }

            return instance;
        }
    }
    [Header("GUI")]
    public Slider soundSlider;
    public GameObject soundsOnImage, soundsOffImage;
    public Slider musicSlider;
    public GameObject musicOnImage, musicOffImage;

    private void Awake()
    {
        // Loading before the listeners are added means setting the sliders here raises no handler
        // call; LoadPlayerPrefs calls the handler itself.
        LoadPlayerPrefs();
        soundSlider.onValueChanged.AddListener((a) => OnSoundValueChanged());
        musicSlider.onValueChanged.AddListener((a) => OnSoundValueChanged());
    }
    /// <summary>
    /// These hold the value at mute time and start at 0, so unmuting a slider that was already 0
    /// when loaded leaves it at 0.
    /// </summary>
    float savedMusicV, savedSoundV;
    void OnSoundValueChanged()
    {
        SoundManager.globalSoundsVolume = soundSlider.value;
        SoundManager.globalMusicVolume = musicSlider.value;

        PlayerPrefs.SetFloat("soundVolume", soundSlider.value);
        PlayerPrefs.SetFloat("musicVolume", musicSlider.value);

        // Each icon pair is optional and is updated only when both of its references are set.
        if (soundsOffImage && soundsOnImage)
        {
            soundsOnImage.SetActive(soundSlider.value > 0);
            soundsOffImage.SetActive(soundSlider.value == 0);
        }
        if (musicOnImage && musicOffImage)
        {
            musicOnImage.SetActive(musicSlider.value > 0);
            musicOffImage.SetActive(musicSlider.value == 0);
        }
    }

    public void OnButtonMuteMusic()
    {
        if (musicSlider.value != 0)
        {
            savedMusicV = musicSlider.value;
            musicSlider.value = 0;
        }
        else
        {
            musicSlider.value = savedMusicV;
        }
        // Changing the value already fires the listener. This call also covers the case where the
        // value did not change and no event fired.
        OnSoundValueChanged();
    }
    public void OnButtonMuteSounds()
    {
        if (soundSlider.value != 0)
        {
            savedSoundV = soundSlider.value;
            soundSlider.value = 0;
        }
        else
        {
            soundSlider.value = savedSoundV;
        }
        OnSoundValueChanged();
    }
    private void LoadPlayerPrefs()
    {
        // A default of 1 applies when no value has been saved.
        soundSlider.value = PlayerPrefs.GetFloat("soundVolume", 1);
        musicSlider.value = PlayerPrefs.GetFloat("musicVolume", 1);
        OnSoundValueChanged();
    }

    public Text[] licensesTexts;
}
