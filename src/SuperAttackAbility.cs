/*
 * An active attack that, when fired, spends endurance, starts its cooldown, plays its effect and
 * trail, sets the "specialAttack" trigger and damages every enemy-side Animal in the trigger
 * collider. Update lets it activate only while the attack ability is active and endurance covers
 * the cost. The Attack, Attacked and Kill events report the firing, each hit, and each hit that
 * ApplyDamage reports as a kill.
 */
using UnityEngine;

[Prefix("Яростная атака", "Furious attack", PrefixAttribute.PrefixType.Show)]
[RequiredAbility(typeof(AttackAbility))]
[UsesAnimation("specialAttack")]
public class SuperAttackAbility : ActiveAbility
{
	[Header("SuperAttack")]
	public float enduranceCost = 25;
	public float damage = 100;
	public float baseCooldown = 20;
	
	/// <summary>
	/// Added once per level. With the defaults at level 5, the cooldown is 20 + (-1 × 5) = 15
	/// seconds, and damage stays at 100.
	/// </summary>
	public float perLevelDamageBonus = 0;
	public float perLevelCoolDownBonus = -1;
	
	public PlayerTriggerCollider triggerCollider;
	public ParticleSystem effect;

	public System.Action Attack;
	public System.Action<SuperAttackAbility, Health> Attacked;
	public System.Action<Animal> Kill;
	
	public TrailRenderer trailRenderer;
	
	public float trailDuration = 1f;
	
	/// <summary>
	/// -1 means no trail is waiting to be switched off.
	/// </summary>
	float trailStartTime = -1;
	
	AttackAbility attackAbility;
	Endurance endurance;

	public override void AbilityStart ()
	{
		base.AbilityStart ();
		
		attackAbility = GetAbility<AttackAbility>();
		endurance = GetAbility<Endurance>(); // количество выносливости
		
		if(trailRenderer != null)
			trailRenderer.enabled = false;
	}
	
	protected override void Update ()
	{
		base.Update ();
		
		// An animal with no Endurance always counts as having enough.
		bool enduranceEnough = endurance == null || endurance.Value >= enduranceCost;
		if(enduranceEnough && attackAbility.active)
		{
			AddActivator(this);
		}
		else
		{
			RemoveActivator(this);
		}
		
		if(trailRenderer != null)
		{
			// Hides the trail trailDuration seconds after the last Act.
			if(trailStartTime != -1 && Time.time > trailStartTime + trailDuration)
			{
				trailStartTime = -1;
				trailRenderer.enabled = false;
			}
		}
	}
	
	public override void Act ()
	{
		base.Act ();
		
		if(effect != null)
			effect.Play();
		
		if(trailRenderer != null)
		{
			trailStartTime = Time.time;
			trailRenderer.enabled = true;
		}
		
		if(Attack != null)
			Attack();
		
		if(endurance != null) // расход выносливости на мощную атаку
			endurance.Value -= enduranceCost;
		
		buttonCoolDown.SetTimer(baseCooldown + perLevelCoolDownBonus*level);
		
		foreach (var animator in animal.animators) 
		{
			animator.SetTrigger("specialAttack");	
		}
		
		foreach (var o in triggerCollider.collidedObjects) 
		{
			// Null entries in the collider list are skipped.
			if(o == null)
				continue;
			
			Animal a = o.GetComponent<Animal>();
			if(a != null && a.side != animal.side)
			{
				Health h = a.GetAbility<Health>();
				if(h != null)
				{
					// Attacked fires before the damage is applied, so listeners see the target's
					// health before the hit.
					if(Attacked != null)
						Attacked(this, h);
					
					if(h.ApplyDamage(this, "super attack from " + animal.name, damage + perLevelDamageBonus*level, true, true)) // нанесение мощного урона
					{
						if(Kill != null)
							Kill(a);
					}
				}
			}	
		}
	}

	public override void ApplyCloudData (Animal.CloudAbilitiesData data)
	{
		// Cloud data is mapped field by field: baseLevel becomes damage and regeneration becomes
		// the base cooldown.
		damage = data.baseLevel;
		perLevelDamageBonus = data.perLevelBonus;

		baseCooldown = data.regeneration;
		perLevelCoolDownBonus = data.perLevelRegenerationBonus;
	}
}
