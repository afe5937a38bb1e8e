/*
 * Recruits same-side animals into the owner's group. The trigger adds living, active, unbound
 * AllyAbility candidates as activators. Act picks one at random while the group is under its level
 * cap, and AddAlly binds it, hooks its death and saves. The group is kept in PlayerPrefs as a
 * count plus each index's name, child flag and customize selections, and AbilityStart spawns the
 * saved allies again near the animal. Every save rewrites indices 0 to Count-1, so a death simply
 * resaves the shortened list.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

[Prefix("Группа","Group")]
public class GetAllysAbility : ActiveAbility, IItemChecker
{
	[Header("GetAlly")]
	public PlayerTriggerCollider triggerCollider;
	public List<AllyAbility> allies;
	[SerializeField] [ColorBackground(ColorBackground.ColorType.DebugOnly)] List<AllyAbility> inTriggerAllies;
	public int alliesPerLevel = 1;



	MakeChildAbility makeChildAbility;

	public override void AbilityStart()
	{
		base.AbilityStart();
		// Both lists are recreated before loading, which discards any allies assigned in the
		// inspector.
		inTriggerAllies = new List<AllyAbility>();
		allies = new List<AllyAbility>();
		triggerCollider.AddItemChecker(this);
		makeChildAbility = GetAbility<MakeChildAbility>();

		LoadAllies();
	}

	void LoadAllies()
	{
		// A missing key reads as 0, so nothing loads before the first save.
		int size = PlayerPrefs.GetInt("alliesCount");
		for (int i = 0; i < size; i++)
			LoadAlly(i);
	}

	private void LoadAlly(int i)
	{
		string allyName = PlayerPrefs.GetString("ally_" + i + "_name");
		var allyAnimal = InstantiateAlly(allyName);

		// Loaded allies bypass AddAlly, so path search is enabled here just as AddAlly does.
		allyAnimal.GetAbility<PathFindAbility>().canSearch = true;
		AllyAbility ally = allyAnimal.GetAbility<AllyAbility>();

		// The stored value is the inverse of iFuckedWithYou: SaveAlly writes 1 when the flag is
		// false, and a missing key reads 0, which sets the flag.
		bool canMakeChild = PlayerPrefs.GetInt("ally_" + i + "_canMakeChild") != 0;
		ally.iFuckedWithYou = !canMakeChild;

		LoadCustomizes(i, allyAnimal);

		ally.SetAlly(animal);
		allies.Add(ally);
		Health health = ally.GetAbility<Health>();
		if (health != null)
			health.Death += OnAllyDies;
	}

	private Animal InstantiateAlly(string allyName)
	{
		// An unknown or empty saved name falls back to a random ally prefab.
		Bot prefab = GamePrefabs.Prefabs.allies.FirstOrDefault(b => b.name.Equals(allyName));
		if (prefab == null) prefab = GamePrefabs.Prefabs.allies.RandomItem();

		return Instantiate(prefab, animal.animalTransform.position.RandomizeXZ(4, 6) + Vector3.up,
		                   animal.animalTransform.rotation);
	}

	private static void LoadCustomizes(int i, Animal allyAnimal)
	{
		var customizeAbilities = allyAnimal.GetAbilities<CustomizeAbillity>();
		foreach (var customize in customizeAbilities)
		{
			// A missing key leaves selected at -1.
			int customizeIndex = PlayerPrefs.GetInt("ally_" + i + "_customize_" + customize.name, -1);
			customize.selected = customizeIndex;
		}
	}

	public void SaveAllies()
	{
		PlayerPrefs.SetInt("alliesCount", allies.Count);
		for (int i = 0; i < allies.Count; i++)
			SaveAlly(i);
	}	

	private void SaveAlly(int i)
	{
		// "(Clone)" is stripped so the saved name matches the prefab name that InstantiateAlly
		// looks up.
		PlayerPrefs.SetString("ally_" + i + "_name", allies[i].animal.name.Replace("(Clone)", String.Empty));
		PlayerPrefs.SetInt("ally_" + i + "_canMakeChild",  (allies[i].iFuckedWithYou) ? 0 : 1);

		SaveCustomizes(i);
	}

	private void SaveCustomizes(int i)
	{
		var customizeAbilities = allies[i].GetAbilities<CustomizeAbillity>();
		foreach (var customize in customizeAbilities)
		{
			PlayerPrefs.SetInt("ally_" + i + "_customize_" + customize.name, customize.selected);
		}
	}

	public override void Act()
	{
		base.Act();
		// The group can grow to level*alliesPerLevel+1: at level 2 with 1 per level, Act still
		// adds at 2 allies (making 3) and refuses from 3 on. AddAlly itself does not check this
		// cap.
		if (allies.Count >= level * alliesPerLevel + 1)
		{
			GameManager.Instance.ShowInfo("Upgrade your group ability in shop to get more animals!");
			return;
		}
		// Picks at random among activators that are AllyAbility; item is null when there are none.
		var item = activators.FindAll(o => o as AllyAbility != null).RandomItem();
		if (item != null)
			AddAlly(item as AllyAbility);
	}

	public void AddAlly(AllyAbility ally)
	{
		// Already-bound allies are ignored, so repeated calls never count missions twice.
		if (!ally.isAlly)
		{
			AnalyticsPack.Analytics.Instance.events.animal.Action(AnalyticsPack.Events.Animals.GetAlly);
			ally.SetAlly(animal);
			Health health = ally.GetAbility<Health>();
			if (health != null)
				health.Death += OnAllyDies;
			ally.GetAbility<PathFindAbility>().canSearch = true;
			// Removed from the candidates so Act cannot pick it again.
			RemoveActivator(ally);
			allies.Add(ally);
			GameManager.Instance.ShowInfo("You've got a new animal in your group!");

			// Counts as FindFemale unless the ally has a ChildAbility with a parent.
			if (ally.GetAbility<ChildAbility>() == null || ally.GetAbility<ChildAbility>().parent == null)
				Mission.Progress(TaskType.FindFemale, 1);
			else Mission.Progress(TaskType.GetChildToAGroup, 1);

			Mission.Progress(TaskType.GetAllyToAGroup, 1);

			SaveAllies();
		}
	}

	void OnAllyDies(Health allyHealth, string source)
	{
		var ally = allyHealth.GetAbility<AllyAbility>();
		if (ally)
		{
			allies.Remove(ally);
			SaveAllies();
		}
	}

	public void CheckItem(GameObject item)
	{
		var otherAnimal = item.GetComponent<Animal>();
		if (otherAnimal != null && otherAnimal.side == animal.side)
		{
			var ally = otherAnimal.GetAbility<AllyAbility>();
			var isCandidate = ally != null && ally.active && !ally.isAlly;
			var health = otherAnimal.GetAbility<Health>();
			// An animal without Health counts as alive.
			var isAlive = health == null || health.Value > 0;
			if (isCandidate)
				if (isAlive)
					AddActivator(ally);
		}
	}

	public void UncheckItem(GameObject item)
	{
		// Removes both the object and its AllyAbility, since candidates are added in AllyAbility
		// form.
		RemoveActivator(item);
		var otherAnimal = item.GetComponent<Animal>();
		if (otherAnimal != null)
		{
			var ally = otherAnimal.GetAbility<AllyAbility>();
			RemoveActivator(ally);
		}
	}
}
