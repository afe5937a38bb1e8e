/*
 * Charge bar for ally spawning; it starts empty, and SpawnAlliesAbility reads it and resets it.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Assertions;

[Prefix("Бар союзников", "Для AngryAnimals", PrefixAttribute.PrefixType.Show)]
[RequiredAbility(typeof(SpawnAlliesAbility))]
public class SpawnAllies : StatAbility
{
    public override void AbilityStart()
    {
        base.AbilityStart();

        Value = 0;
    }
}
