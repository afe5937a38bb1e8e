/*
 * Moves an animal and drives its animation and footstep sounds, leaving steering and motion to
 * subclasses. Each Act first fills moveDirection, from the joystick for the player or from path
 * finding for a bot, then calls Move and finally UpdateAnimator, so the animator always sees the
 * direction that was just used. Speed can be scaled by several sources at once through
 * AddMultiplier, whose product is kept in speedMultiplier. Footsteps run separately in Update: one
 * AudioSource per clip, played in turn while the animal moves fast enough and paused when it
 * nearly stops.
 */
using AnalyticsPack;
using static GamePrefabs;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[TargetRefresh(refreshType = RefreshMask.FixedUpdate)]
public abstract class BaseMoveAbility : PassiveAbility
{
    [Header("Base Move")]
    public Vector3 moveDirection;
    /// <summary>
    /// Adds 0.15 to the animator's forward value on every update while true.
    /// </summary>
    public bool isRunningFast;

    [Header("Sounds")]
    public AudioClip[] moveSounds;
    /// <summary>
    /// Gap in seconds between the end of one clip and the start of the next; a negative value makes
    /// clips overlap, and it is clamped at run time so it never reaches minus the clip length.
    /// </summary>
    public float soundsDelay;
    AudioSource[] moveSoundAudios;
    /// <summary>
    /// Index into both moveSounds and moveSoundAudios; the two arrays are built with the same
    /// length so the index is valid for each.
    /// </summary>
    int currSound;
    /// <summary>
    /// Time.time when the current clip started, used to decide when the next clip in the cycle
    /// begins.
    /// </summary>
    float soundStartTime;
    float lastSoundsUpdate;
    float velocity;
    Vector3 lastPosition;

    public float moveSpeed = 1, rotateSpeed = 90, volume = 0.5f;
    protected PathFindAbility pathFindAbility;
    /// <summary>
    /// Product of all values in multipliersDictionary, or 1 when it is empty.
    /// </summary>
    public float speedMultiplier { get; private set; }
    /// <summary>
    /// One multiplier per source object, so a source can change its own factor without touching the
    /// others.
    /// </summary>
    protected Dictionary<UnityEngine.Object, float> multipliersDictionary;
    /// <summary>
    /// Cached in AbilityAwake before the base call runs, so subclasses can use it from then on.
    /// </summary>
    Transform transform;

    public override void AbilityAwake()
    {
        transform = base.transform;
        base.AbilityAwake();
        multipliersDictionary = new Dictionary<Object, float>();
        speedMultiplier = 1;
        // Only bots steer by path finding; the player steers by joystick, so the player has no
        // pathFindAbility.
        if (!playerAbility)
            pathFindAbility = GetAbility<PathFindAbility>();

        moveSoundAudios = null;
        if (moveSounds != null && moveSounds.Length > 0)
        {
            // Sources are created paused and unplayed, and Update unpauses or plays them by index.
            moveSoundAudios = new AudioSource[moveSounds.Length];
            for (int i = 0; i < moveSounds.Length; i++)
            {
                // The player's footsteps come from the main camera so they are always heard at
                // full level; a bot's come from its own body.
                moveSoundAudios[i] = playerAbility ? Camera.main.gameObject.AddComponent<AudioSource>() : animal.gameObject.AddComponent<AudioSource>();
                moveSoundAudios[i].clip = moveSounds[i];
                moveSoundAudios[i].playOnAwake = false;
                moveSoundAudios[i].maxDistance = 1000;
                moveSoundAudios[i].rolloffMode = AudioRolloffMode.Linear;
                // Fully 3D sound with linear fall-off up to 1000 units.
                moveSoundAudios[i].spatialBlend = 1f;
                moveSoundAudios[i].Pause();
            }
        }
    }

    /// <summary>
    /// Replaces this source's earlier factor instead of stacking it, then rebuilds the product from
    /// scratch. Example: A = 1.5 and B = 0.5 give 0.75; calling again with A = 1 gives 0.5. A
    /// factor of 0 stops all movement.
    /// </summary>
    public void AddMultiplier(Object source, float multiplier)
    {
        if (multipliersDictionary.ContainsKey(source))
            multipliersDictionary[source] = multiplier;
        else
            multipliersDictionary.Add(source, multiplier);

        speedMultiplier = 1;
        foreach (var item in multipliersDictionary)
        {
            speedMultiplier *= item.Value;
        }
    }

    public override void Act()
    {
        base.Act();

        if (playerAbility)
            CastPlayerJoystick();
        else
            CastBotMovement();

        // Move runs after the Cast step because it reads and may change the moveDirection that
        // step wrote.
        Move();
        UpdateAnimator();
    }

    protected abstract void CastPlayerJoystick();
    protected abstract void CastBotMovement();
    protected abstract void Move();

    protected virtual void UpdateAnimator()
    {
        foreach (var animator in animal.animators)
        {
            // A sideways input above 0.3 counts as a hard turn.
            int turningHard = Mathf.Abs(moveDirection.x) > 0.3f ? 1 : 0;

            // During a hard turn 0.3 is taken off the stored value before smoothing and added back
            // after, so the value eases toward 0.3 instead of 0 and the model keeps walking while
            // it turns in place. Example: stored 0.5, z = 0, Time.deltaTime 0.02: Lerp(0.2, 0,
            // 0.24) = 0.152, plus 0.3 gives 0.452.
            float smoothed = Mathf.Lerp(animator.GetFloat("moveForward") - 0.3f * turningHard, moveDirection.z, Time.deltaTime * 12f);
            float forward = smoothed + 0.3f * turningHard;
            forward += (isRunningFast ? 0.15f : 0);

            // Values within ±0.05 snap to 0 so the smoothing does not leave the animator creeping
            // forever.
            if (forward > -0.05f && forward < 0.05f)
                forward = 0;

            animator.SetFloat("moveForward", forward);
            animator.SetFloat("rotate", moveDirection.x);

            // Any movement ends the eating animation.
            if (forward != 0)
                animator.SetBool("eating", false);
        }
    }

    protected virtual void Update()
    {
        // Runs at most every 0.15 s; speed is distance divided by the time since the last update.
        if (moveSounds.Length > 0 && moveSoundAudios != null && (lastSoundsUpdate + 0.15f <= Time.time))
        {
            velocity = Vector3.Distance(lastPosition, animal.animalTransform.position) / (Time.time - lastSoundsUpdate);

            // Sound starts above 0.8 and stops below 0.3; between the two the current state is
            // kept, so small changes in speed do not flicker the sound.
            if (velocity > 0.8f)
            {
                if (!moveSoundAudios[currSound].isPlaying)
                {
                    moveSoundAudios[currSound].UnPause();
                    moveSoundAudios[currSound].volume = SoundManager.globalSoundsVolume * volume;
                }
                // Keeps the next start at least a tenth of the clip length after this one began.
                // Example: a 2 s clip with soundsDelay -3 sets soundsDelay to -1.8, so the next
                // clip starts 0.2 s after this one.
                soundsDelay = (soundsDelay <= -moveSounds[currSound].length) ? -moveSounds[currSound].length * 0.9f : soundsDelay;
                if (Time.time >= soundStartTime + moveSounds[currSound].length + soundsDelay)
                {
                    currSound++;
                    // Clips loop round-robin back to the first one.
                    if (currSound >= moveSounds.Length)
                    {
                        currSound = 0;
                    }
                    moveSoundAudios[currSound].Play();
                    moveSoundAudios[currSound].volume = SoundManager.globalSoundsVolume * volume;

                    soundStartTime = Time.time;
                }
            }
            else if (velocity < 0.3f && moveSoundAudios != null && moveSoundAudios[currSound] != null)
                moveSoundAudios[currSound].Pause();

            // Position and time are stored only when a check runs, so the next speed covers the
            // whole interval.
            lastPosition = animal.animalTransform.position;
            lastSoundsUpdate = Time.time;
        }
    }

    /// <summary>
    /// Same footstep logic as Update, looping on a fixed 0.1 s wait instead of measured time.
    /// </summary>
    IEnumerator PlaySounds()
    {
        // Starting from 0 means the first check while moving usually advances and plays the next
        // clip at once.
        soundStartTime = 0;

        while (true)
        {
            // Treats the time since the last pass as exactly the 0.1 s waited at the end of the
            // loop.
            velocity = Vector3.Distance(lastPosition, animal.animalTransform.position) / 0.1f;

            if (velocity > 0.8f)
            {
                if (!moveSoundAudios[currSound].isPlaying)
                {
                    moveSoundAudios[currSound].UnPause();
                    moveSoundAudios[currSound].volume = SoundManager.globalSoundsVolume * volume;
                }
                soundsDelay = (soundsDelay <= -moveSounds[currSound].length) ? -moveSounds[currSound].length * 0.9f : soundsDelay;
                if (Time.time >= soundStartTime + moveSounds[currSound].length + soundsDelay)
                {
                    currSound++;
                    if (currSound >= moveSounds.Length)
                    {
                        currSound = 0;
                    }
                    moveSoundAudios[currSound].Play();
                    moveSoundAudios[currSound].volume = SoundManager.globalSoundsVolume * volume;

                    soundStartTime = Time.time;
                }
            }
            else if (velocity < 0.3f && moveSoundAudios != null && moveSoundAudios[currSound] != null)
                moveSoundAudios[currSound].Pause();

            lastPosition = animal.animalTransform.position;

            yield return new WaitForSeconds(0.1f);
        }
    }
}
