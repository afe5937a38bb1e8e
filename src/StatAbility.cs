/*
 * A numeric stat such as satiety: Value stays between 0 and maxValue and changes each Act by
 * Regeneration × refreshTime, so a negative regeneration drains it. Every change through Value
 * updates the player's stat bar and fires ValueChanged with the previous value minus the new one,
 * so a positive amount means a decrease. UpdateLevel recomputes the maximum from base stats, level
 * and multiplier.
 */
using System;
using UnityEngine;

[TargetRefresh(
    refreshType = RefreshMask.All,
    refreshMin = 0.2f,
    refreshMax = 5,
    refreshTime = 2,
    preferredRefresh = PassiveAbility.RefreshType.Update)]
public abstract class StatAbility : PassiveAbility
{
    #region Properties

    /// <summary>
    /// Example: baseRegeneration -1, perLevelRegenerationBonus 0.1 and level 5 give -0.5 per
    /// second.
    /// </summary>
    public float Regeneration => baseRegeneration + perLevelRegenerationBonus * level;
    [SerializeField] float value;
    public float Value
    {
        get => value;
        set
        {
            // Writes are ignored while the ability is inactive, so the stat freezes.
            if (!active)
                return;

            var prevValue = this.value;

            this.value = Mathf.Clamp(value, 0, maxValue);

            if (playerAbility && statBar)
                statBar.fillAmount = this.value / maxValue;

            // The amount sent to listeners is old minus new. Example: 50 to 40 sends 10; clamping
            // at a limit can make it smaller than asked.
            prevValue -= this.value;

            ValueChanged?.Invoke(this, prevValue);
        }
    }

    public float MaxValue
    {
        get => maxValue;
        set
        {
            if (playerAbility)
            {
                // For the player, raising the maximum raises the current value by the same amount.
                // Example: 80 of 100, new maximum 120, gives 100 of 120. maxValue is set first so
                // the clamp uses the new limit.
                if (value > maxValue)
                {
                    float difference = value - maxValue;
                    maxValue = value;
                    Value += difference;
                }
                else if (Value > value)
                {
                    // Lowering the maximum below the current value truncates the field directly,
                    // without an event or bar update.
                    this.value = value;
                }
            }
            // For bots only the maximum changes; Value is clamped to it on the next write.
            maxValue = value;
        }
    }
    #endregion

    public Action<StatAbility, float> ValueChanged;

    [Header("Stat")]
    public StatBar statBar;
    public float baseStats = 100;
    /// <summary>
    /// Макс значение равно (baseStats + perLevelBonus * level) * maxValueMultiplier
    /// </summary>
    public float maxValue = 100, maxValueMultiplier = 1;
    /// <summary>
    /// Восполнение в секунду на величину baseRegeneration + perLevelRegenerationBonus * уровень
    /// </summary>
    public float perLevelBonus, baseRegeneration, perLevelRegenerationBonus;

    public override void AbilityAwake()
    {
        // The field is set directly, without an event, so listeners are not triggered during
        // setup.
        value = maxValue;
        base.AbilityAwake();
    }

    public override void AbilityStart()
    {
        base.AbilityStart();
        // Goes through the setter so the bar is filled and listeners are notified, provided the
        // ability is already active.
        Value = maxValue;
    }

    public override void Act()
    {
        base.Act();
        // Example: Regeneration -1 with 0.02 s steps takes 0.02 off each Act.
        Value += Regeneration * refreshTime;
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        if (playerAbility && statBar != null)
        {
            // The bar is shown full while the stat is not running.
            statBar.FillRaw(1);
        }
    }

    public override void UpdateLevel()
    {
        base.UpdateLevel();
        // Example: baseStats 100, perLevelBonus 10, level 3, multiplier 1.5 gives 195.
        MaxValue = (baseStats + perLevelBonus * level) * maxValueMultiplier;
    }

    public virtual void UpdateToMaxValue()
    {
        Value = maxValue;
    }

    /// <summary>
    /// Overwrites the base numbers; maxValue changes only at the next UpdateLevel.
    /// </summary>
    public override void ApplyCloudData(Animal.CloudAbilitiesData data)
    {
        baseStats = data.baseLevel;
        perLevelBonus = data.perLevelBonus;
        baseRegeneration = data.regeneration;
        perLevelRegenerationBonus = data.perLevelRegenerationBonus;
    }
}
