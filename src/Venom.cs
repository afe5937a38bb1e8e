/*
 * Venom bar that adds no behaviour beyond the base stat.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Assertions;

[Prefix("Бар яда", null, PrefixAttribute.PrefixType.Show)]
[RequiredAbility(typeof(PoisonAttack))]
public class Venom : StatAbility
{ }
