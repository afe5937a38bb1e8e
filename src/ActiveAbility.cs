/*
 * Turns an ability on and off through a list of activator objects, while the deactivators kept by
 * the base class can veto it, and keeps the player's canvas button and the action sounds in step
 * with that state. AddActivator, RemoveActivator and ClearActivators change the list and call
 * UpdateState. CheckState then sets active, and ChangeState and the OnActivate/OnDeactivate hooks
 * show, hide or lock the button and its btnCd child. Update purges destroyed activators each
 * frame. After PlayLoopedSounds it also replays the action sounds back to back until StopSounds is
 * called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class ActiveAbility : Ability
{
    /// <summary>
    /// Objects that currently ask for the ability to be on. The ability is active only while this
    /// list has at least one entry and there are no deactivators.
    /// </summary>
    [Header("Active")]
    [SerializeField]
    [ColorBackground(ColorBackground.ColorType.DebugOnly)]
    protected List<UnityEngine.Object> activators;

    [ColorBackground(ColorBackground.ColorType.GUI)]
    [Tooltip("Кнопка на канвасе. Только для игрока.")]
    public Button button;

    [ColorBackground(ColorBackground.ColorType.GUI)]
    public Sprite buttonSprite;

    [ColorBackground(ColorBackground.ColorType.GUI)]
    protected btnCd buttonCoolDown;

    public AudioClip[] actionSounds;
    public AudioClip[] actionDelayedSounds;

    /// <summary>
    /// Set by PlayLoopedSounds and cleared by StopSounds. While it is true, Update replays the
    /// sounds whenever the previous round, timed from lastSoundsTime, has had time to finish.
    /// </summary>
    bool playLoopedSounds;
    float lastSoundsTime;
    private Audio actionSoundAudio;
    private Audio actionSoundAudioDelayed;

    [ColorBackground(ColorBackground.ColorType.GUI)]
    public bool disableButtonOnDeactivate = true;

    [ColorBackground(ColorBackground.ColorType.GUI)]
    public bool changeInteractableValue = true;

    [Header("Sounds")]
    public float volume =  1;

    public float soundsDelay = 0.2f;

    public float overallDelay = 0.1f;

    /// <summary>
    /// Total clip length of the last looped round. It starts at -1, so the first looped round plays
    /// at once instead of waiting for an earlier one.
    /// </summary>
    float soundsLength = -1f;

    public override void AbilityAwake()
    {
        base.AbilityAwake();
        // Any list assigned in the inspector is replaced here, so activators always starts empty.
        activators = new List<UnityEngine.Object>();
    }
    public override void AbilityStart()
    {
        base.AbilityStart();
        if (playerAbility && button != null)
        {
            // The true argument lets the search find a btnCd on an inactive child. This matters
            // because ChangeState hides that object while the ability is off.
            buttonCoolDown = button.GetComponentInChildren<btnCd>(true);
        }
    }
    protected virtual void Update()
    {
        for (int i = 0; i < activators.Count; i++)
        {
            if (activators[i] == null)
            {
                activators.RemoveAt(i);
                UpdateState();
                // Steps back so the element that slid into index i after RemoveAt is checked too.
                // UpdateState runs once for each purged entry.
                i--;
            }
        }

        // With clips of 1.2 s and 0.8 s, soundsLength is 2.0, so at the default overallDelay of
        // 0.1 the next round starts just over 2.1 s after the last one.
        if (playLoopedSounds && Time.time > lastSoundsTime + soundsLength + overallDelay)
        {
            soundsLength = PlaySounds();
        }
    }

    public override void Act()
    {
        base.Act();

        PlaySounds();
    }

    /// <summary>
    /// Plays one random clip from each non-empty array and returns the sum of their clip lengths,
    /// without the delays. Player sounds are scaled by SoundManager.globalSoundsVolume, while other
    /// animals' sounds are tied to their own transform.
    /// </summary>
    protected float PlaySounds(float _volume = 1)
    {
        float length = 0;
        int soundID;

        if (actionSounds != null && actionSounds.Length > 0)
        {
            if (playerAbility)
            {
                soundID = SoundManager.PlaySound(actionSounds.RandomItem(), SoundManager.globalSoundsVolume * volume * _volume);
                actionSoundAudio = SoundManager.GetSoundAudio(soundID);
                actionSoundAudio.audioSource.PlayDelayed(overallDelay);
                length += actionSoundAudio.audioSource.clip.length;
            }
            else
            {
                soundID = SoundManager.PlaySound(actionSounds.RandomItem(), volume * _volume, false, animal.animalTransform);
                actionSoundAudio = SoundManager.GetSoundAudio(soundID);
                actionSoundAudio.audioSource.PlayDelayed(overallDelay);
                length += actionSoundAudio.audioSource.clip.length;
            }
        }

        if (actionDelayedSounds != null && actionDelayedSounds.Length > 0)
        {
            if (playerAbility)
            {
                soundID = SoundManager.PlaySound(actionDelayedSounds.RandomItem(), SoundManager.globalSoundsVolume * volume * _volume);
                actionSoundAudioDelayed = SoundManager.GetSoundAudio(soundID);
                // The second clip is held back soundsDelay longer than the first, so at the
                // defaults it starts 0.3 s after the call.
                actionSoundAudioDelayed.audioSource.PlayDelayed(overallDelay + soundsDelay);
                length += actionSoundAudioDelayed.audioSource.clip.length;
            }
            else
            {
                soundID = SoundManager.PlaySound(actionDelayedSounds.RandomItem(), volume * _volume, false, animal.animalTransform);
                actionSoundAudioDelayed = SoundManager.GetSoundAudio(soundID);
                actionSoundAudioDelayed.audioSource.PlayDelayed(overallDelay + soundsDelay);
                length += actionSoundAudioDelayed.audioSource.clip.length;
            }
        }

        // Act also records this time but ignores the returned length, so soundsLength changes only
        // in the loop in Update.
        lastSoundsTime = Time.time;
        return length;
    }

    protected void PlayLoopedSounds()
    {
        playLoopedSounds = true;
    }

    protected void StopSounds()
    {
        playLoopedSounds = false;
        if (actionSoundAudio != null)
        {
            // Only the handles from the most recent PlaySounds call are stopped.
            actionSoundAudio.Stop();
        }
        if (actionSoundAudioDelayed != null)
        {
            actionSoundAudioDelayed.Stop();
        }
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        // Button handling runs only for the ability that belongs to Player.Instance. The two flags
        // choose whether interactability, visibility or both follow the state.
        if (animal == Player.Instance)
        {
            if (changeInteractableValue)
            {
                button.interactable = true;
            }
            if(disableButtonOnDeactivate)
            {
                button.gameObject.SetActive(true);
            }
        }
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        if (animal == Player.Instance)
        {
            if (button != null)
            {
                if (changeInteractableValue)
                {
                    button.interactable = false;
                }
                if (disableButtonOnDeactivate)
                {
                    button.gameObject.SetActive(false);
                }
            }
            else
            {
                Debug.Log("Button missing! " + name);
            }
        }
    }

    protected override void CheckState()
    {
        active = (deactivators.Count == 0) && activators.Count > 0;
    }

    protected override void ChangeState()
    {
        if(disableAbilityItself)
        {
            // With disableAbilityItself set, the whole GameObject is toggled before the base state
            // change runs.
            gameObject.SetActive(active);
        }
        base.ChangeState();

        if (buttonCoolDown != null && changeInteractableValue)
        {
            // The cooldown child is visible only while the ability is active, and only when
            // changeInteractableValue is set.
            buttonCoolDown.gameObject.SetActive(active);
        }
    }

    public void AddActivator(UnityEngine.Object activator)
    {
        // An object that is already in the list is ignored, so adding it twice does not trigger
        // another UpdateState.
        if (!activators.Contains(activator))
        {
            activators.Add(activator);
            UpdateState();
        }
    }
    public bool RemoveActivator(UnityEngine.Object activator)
    {
        bool removed = false;
        // Calls Remove repeatedly until it fails, so every copy of the object is removed, and
        // reports whether any copy was found. UpdateState runs even when nothing was removed.
        while (activators.Remove(activator))
        {
            removed = true;
        }
        UpdateState();
        return removed;
    }

    public virtual void ClearActivators()
    {
        activators.Clear();
        UpdateState();
    }
}
