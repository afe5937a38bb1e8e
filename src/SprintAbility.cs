/*
 * Sprint toggled by Enable and Disable, where a deactivator keyed by this marks it as off. Enable
 * applies the per-level speed multiplier, the fast-run flag and the extra sound delay to every
 * move ability, and Disable reverses them. Act drains endurance while active and disables sprint
 * when endurance runs out. Deactivating any move ability also disables sprint. For the player,
 * Update and UpdateState control the button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[TargetRefresh(refreshType = RefreshMask.Update)]
[Prefix("Спринт", "Sprint", PrefixAttribute.PrefixType.Show)]
[RequiredAbility(typeof(Endurance))]
public class SprintAbility : PassiveAbility
{
    [ColorBackground(ColorBackground.ColorType.GUI)]
    public Button button;

    public float[] perLevelSpeedMultipliers;

    List<BaseMoveAbility> moveAbilities;
    
    Endurance endurance;

    float startTime;

    public ParticleSystem effect;

    [Header("Sprint")]
    public float enduranceDecrease = 5;

    [ColorBackground(ColorBackground.ColorType.GUI)]
    public bool DisableButtonOnDeactivate = true;
    public float moveSoundsDelayAddition = 0.1f;

    public override void AbilityStart()
    {
        base.AbilityStart();

        moveAbilities = GetAbilities<BaseMoveAbility>();

        foreach (var ability in moveAbilities)
        {
            ability.onDeactivate += OnMoveDeactivated;
        }

        endurance = GetAbility<Endurance>();

        // Sprint starts off, held by its own deactivator.
        AddDeactivator(this);
    }

    private void OnMoveDeactivated(Ability ability)
    {
        Disable();
    }

    private void Update()
    {
        if (playerAbility)
        {
            // At endurance 5 or below, the button stops responding and sprint ends, even though
            // Enable itself only requires more than 0.
            if (endurance.Value <= 5)
            {
                button.interactable = false;
                Disable();
            }
            else if ((deactivators.Count == 1 && deactivators.Contains(this)) || active)
            {
                if (DisableButtonOnDeactivate)
                {
                    button.gameObject.SetActive(true);
                }
                else
                {
                    button.interactable = true;
                }
            }
        }
    }

    public void Enable()
    {
        if (!active && endurance.Value > 0)
        {
            RemoveDeactivator(this);
            foreach (var ability in moveAbilities)
            {
                // perLevelSpeedMultipliers is indexed by level, so it needs an entry for every
                // reachable level.
                ability.AddMultiplier(this, perLevelSpeedMultipliers[level]);
                ability.isRunningFast = true;
                ability.soundsDelay += moveSoundsDelayAddition;
            }
            if (DisableButtonOnDeactivate)
            {
                button.gameObject.SetActive(true);
            }
            else
            {
                button.interactable = true;
            }

            if (effect != null)
            {
                effect.Play();
            }
        }
    }

    public void Disable()
    {
        // The active guard keeps the soundsDelay subtraction from running twice.
        if (active)
        {
            AddDeactivator(this);
            foreach (var ability in moveAbilities)
            {
                // The multiplier keyed by this is set to the neutral 1 rather than removed.
                ability.AddMultiplier(this, 1);
                ability.isRunningFast = false;
                ability.soundsDelay -= moveSoundsDelayAddition;
            }
            if (DisableButtonOnDeactivate)
            {
                button.gameObject.SetActive(false);
            }
            else
            {
                button.interactable = false;
            }

            if (effect != null)
            {
                effect.Stop();
            }
        }
    }

    protected override void UpdateState()
    {
        base.UpdateState();

        if (button != null)
        {
            // The button is hidden whenever anything other than sprint itself is deactivating it.
            button.gameObject.SetActive(!deactivators.Exists(o => o != this));
        }
    }

    public override void Act()
    {
        base.Act();

        if (active)
        {
            // The drain is per tick. For example, 5 × 0.1 refreshTime gives 0.5 per tick.
            endurance.Value -= enduranceDecrease * refreshTime;
        }

        if (endurance.Value <= 0)
        {
            Disable();
        }
    }
}
