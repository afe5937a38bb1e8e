/*
 * Gives the animal a time-limited vision mode. While it is on, a Grayscale effect runs on the main
 * camera, a second camera parented to the main one draws only singleLayerMask on top, and living
 * bots receive a temporary heat material. EnableVision and the VisionEnabled setter switch the
 * mode. Update drains Duration while the mode is on and regenerates it while off, fills
 * durationImage from it, and forces the mode off when it reaches zero. Each switch also halves or
 * doubles SoundManager's global volumes and pauses or resumes a vision sound taken from
 * actionSounds.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

[Prefix("Суперзрение", "Heat vision", PrefixAttribute.PrefixType.Show)]
public class HeatVisionAbility : ActiveAbility
{

    [Header("Vision")]
    [ColorBackground(ColorBackground.ColorType.GUI)]
    public Image durationImage;

    public float[] perLevelDuration;

    public LayerMask singleLayerMask;

    public float visionFarClipPlane;

    public bool changeMaterialOnDistance;

    public Material heatVisionMaterialNear;

    [ConditionalHide("changeMaterialOnDistance")]
    public Material heatVisionMaterialFar;

    private bool visionEnabled = false;

    private ImageEffectBase mainCameraEffect;

    private Camera visionCamera;

    private Audio visionSoundAudio;

    [SerializeField]
    private float duration = 5;
    public float Duration
    {
        get
        {
            return duration;
        }
        set
        {
            // Clamped to the range 0 to perLevelDuration[level], so draining stops at zero and
            // regeneration stops at the current level's maximum.
            duration = Mathf.Clamp(value, 0, perLevelDuration[level]);
        }
    }
    public float regenSpeed = 0.25f;

    public float checkBotsRate = 1.5f;
    private float lastCheckTime;

    public bool VisionEnabled
    {
        get
        {
            return visionEnabled;
        }

        set
        {
            // Only a real change runs the switch, which keeps the volume halving and doubling in
            // matching pairs.
            if (visionEnabled != value)
            {
                visionEnabled = value;
                visionCamera.gameObject.SetActive(visionEnabled);
                mainCameraEffect.enabled = visionEnabled;

                if(visionEnabled)
                {
                    Enable();
                }
                else
                {
                    Disable();
                }
            }
        }
    }

    public override void AbilityAwake()
    {
        base.AbilityAwake();
        // The ability is its own activator, so only deactivators can turn it off.
        AddActivator(this);

        mainCameraEffect = Camera.main.gameObject.AddComponent<Grayscale>();

        // The vision camera is a child of the main camera, placed at its origin, so it follows the
        // main view.
        visionCamera = new GameObject("Vision camera").AddComponent<Camera>();
        visionCamera.transform.SetParent(Camera.main.transform);
        visionCamera.transform.localPosition = Vector3.zero;
        visionCamera.transform.localRotation = new Quaternion();
    }

    public override void AbilityStart()
    {
        base.AbilityStart();

        if(durationImage != null)
        {
            durationImage.type = Image.Type.Filled;
        }

        duration = perLevelDuration[level];

        mainCameraEffect.enabled = false;
        visionCamera.gameObject.SetActive(false);

        // Clearing only depth lets this camera draw the masked layer over the main camera's image.
        // Field of view, near plane and rendering path are copied so that both views line up.
        visionCamera.clearFlags = CameraClearFlags.Depth;
        visionCamera.cullingMask = singleLayerMask;
        visionCamera.fieldOfView = Camera.main.fieldOfView;
        visionCamera.farClipPlane = visionFarClipPlane;
        visionCamera.nearClipPlane = Camera.main.nearClipPlane;
        visionCamera.renderingPath = Camera.main.renderingPath;
    }

    void Enable()
    {
        ChangeSoundsVolume();
    }
    void Disable()
    {
        // Every living bot that has a CustomizeMaterialAbility gets its selected material back.
        foreach (var area in BotManager.Instance.botAreas)
        {
            foreach (var bot in area.spawnedBots)
            {
                CustomizeMaterialAbility customMaterial = bot.GetAbility<CustomizeMaterialAbility>();
                if (customMaterial != null && bot.GetAbility<Health>().Value > 0)
                {
                    customMaterial.SetSelectedMaterial();
                }
            }
        }

        ChangeSoundsVolume();
    }
    void ChangeSoundsVolume()
    {
        // VisionEnabled already holds the new value here. Switching on halves the global volumes
        // and switching off doubles them again, so 1 becomes 0.5 and then 1.
        float soundsKoeff = VisionEnabled ? 0.5f : 2;
        SoundManager.globalVolume *= soundsKoeff;
        SoundManager.globalMusicVolume *= soundsKoeff;
        SoundManager.globalSoundsVolume *= soundsKoeff;

        if (visionSoundAudio != null)
        {
            // While vision is on, the vision sound is set to twice the halved sound volume, which
            // is the level the sound volume had before the switch.
            float visionKoeff = VisionEnabled ? 2 : 1;
            visionSoundAudio.SetVolume(SoundManager.globalSoundsVolume * visionKoeff);
        }
    }

    protected override void Update()
    {
        base.Update();
        // Drains one second per second while vision is on and regenerates at regenSpeed while it
        // is off. With a maximum of 5 and the default regenSpeed of 0.25, an empty bar refills in
        // 20 s.
        Duration += VisionEnabled ? -Time.deltaTime : regenSpeed * Time.deltaTime;

        if (durationImage != null)
        {
            durationImage.fillAmount = Duration / perLevelDuration[level];
        }

        if (Duration <= 0)
        {
            VisionEnabled = false;
        }

        PlaySound();
        CheckBots();
    }

    public void EnableVision(bool enable)
    {
        // Switching on with an empty bar is refused, but switching off is always allowed.
        if (enable && Duration <= 0)
        {
            return;
        }

        VisionEnabled = enable;
    }

    public override void UpdateLevel()
    {
        base.UpdateLevel();
        // Only the player's ability refills duration to the new level's maximum.
        if(playerAbility)
        duration = perLevelDuration[level];
    }

    void CheckBots()
    {
        // Runs at most once every checkBotsRate seconds, and only while vision is on.
        if (visionEnabled && Time.time >= lastCheckTime + checkBotsRate)
        {
            foreach (var area in BotManager.Instance.botAreas)
            {
                foreach (var bot in area.spawnedBots)
                {
                    CustomizeMaterialAbility customMaterial = bot.GetAbility<CustomizeMaterialAbility>();
                    if (customMaterial != null && bot.GetAbility<Health>().Value > 0)
                    {
                        // When changeMaterialOnDistance is set, bots farther away than twice the
                        // main camera's far clip plane get the far material. With a far plane of
                        // 100, that means bots beyond 200 units.
                        if ((bot.transform.position - Camera.main.transform.position).magnitude > Camera.main.farClipPlane * 2 && changeMaterialOnDistance)
                        {
                            customMaterial.SetTempMaterial(heatVisionMaterialFar, singleLayerMask);
                        }
                        else
                        {
                            customMaterial.SetTempMaterial(heatVisionMaterialNear, singleLayerMask);
                        }
                    }
                }
            }
            lastCheckTime = Time.time;
        }
    }

    void PlaySound()
    {
        if (actionSounds != null && actionSounds.Length > 0)
        {
            if (VisionEnabled)
            {
                // The sound handle is created again if the handle or its audio source is gone.
                if(visionSoundAudio == null || visionSoundAudio.audioSource == null)
                {
                    int soundID = SoundManager.PlaySound(actionSounds.RandomItem(), 1, true, null, true);
                    visionSoundAudio = SoundManager.GetSoundAudio(soundID);
                }

                if(visionSoundAudio.paused)
                {
                    visionSoundAudio.Resume();
                }
            }
            else
            {
                if (visionSoundAudio != null && visionSoundAudio.audioSource != null)
                {
                    // Switching vision off pauses the sound instead of stopping it, so the next
                    // switch-on resumes it.
                    visionSoundAudio.Pause();
                }
            }
        }
    }
}
