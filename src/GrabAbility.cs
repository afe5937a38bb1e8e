/*
 * Picks up food from the trigger and carries it at the mouth transform, alternating between grab
 * and release on each Act. Trigger reports add food no larger than the animal's scaled size as
 * activators. Act takes the last one, stops its animators, parents it to the mouth and suspends
 * the listed abilities. A second Act drops it onto ground found by a downward raycast. With
 * useBag, unbagged food is first swapped for a bag inside a faded coroutine, which then calls Act
 * again to grab the bag, and FixedUpdate pins the held item to the mouth every physics step.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

[Prefix("Перенос", "Grab. Использует даммик 'рот', осторожно!")]
public class GrabAbility : ActiveAbility, IItemChecker
{
	public Action<Food> Grab;
	public Action<Food> Release;
	[Header("Grab")]
	public PlayerTriggerCollider triggerCollider;
	[ColorBackground(ColorBackground.ColorType.ModelDependent)] public Transform mouth;
	public bool useBag;

	[ColorBackground(ColorBackground.ColorType.GUI)]
	public Image buttonImage;
	public Sprite grabSprite;
	public Sprite releaseSprite;
	/// <summary>
	/// Food waiting to be replaced by a bag; MakeBag reads it after its delay.
	/// </summary>
	public Food bagingFoot;
	public LayerMask releaseRaycastMask;

	public List<Ability> abilitiesToDeactivate;

	/// <summary>
	/// Null means the mouth is empty, which is what Act branches on.
	/// </summary>
	public Food foodInMouth;

	public override void AbilityStart()
	{
		base.AbilityStart();
		triggerCollider.AddItemChecker(this);
		if (mouth == null)
			Debug.LogError("У бедного животного нет рта!!!!");
	}

	public override void Act()
	{
		base.Act();

		if (foodInMouth == null) //если ничего не схватил, то есть
		{
			var activator = activators.Cast<Food>();
			// Needs at least one activator, all of them Food: Last throws on an empty sequence and
			// Cast throws on any non-Food item.
			foodInMouth = activator.Last();
			if (foodInMouth.animators.Count > 0)
			{
				for (int i = 0; i < foodInMouth.animators.Count; i++)
					foodInMouth.animators[i].enabled = false;
			}

			DestroyManager.Cancel(foodInMouth.gameObject);
			// Bags, or any food when useBag is off, are grabbed at once; otherwise MakeBag runs,
			// and foodInMouth stays set until MakeBag clears it.
			if (useBag && !foodInMouth.isBag)
			{
				bagingFoot = foodInMouth;
				StartCoroutine(MakeBag());
			}
			else
			{
				if (Grab != null) Grab.Invoke(foodInMouth);
				foreach (Ability a in abilitiesToDeactivate)
					a.AddDeactivator(this);
				if (foodInMouth.grabPosition != null)
					foodInMouth.transform.Set(mouth, foodInMouth.grabPosition);
				else foodInMouth.transform.Set(mouth);
				foodInMouth.SetTrigger(true, false);
				if (playerAbility)
					buttonImage.sprite = releaseSprite;
			}
		}
		else //если достал ранее
		{
			if (playerAbility)
				buttonImage.sprite = grabSprite;
			if (foodInMouth.animators.Count > 0)
			{
				for (int i = 0; i < foodInMouth.animators.Count; i++)
					foodInMouth.animators[i].enabled = true;
			}
			RaycastHit hit;
			Ray ray = new Ray(mouth.position, Vector3.down);
			// Drops the food onto the first hit within 5 units below the mouth; with no hit it is
			// released where it hangs.
			if (Physics.Raycast(ray, out hit, 5, releaseRaycastMask))
			{
				foodInMouth.transform.position = hit.point;
				foodInMouth.transform.eulerAngles = foodInMouth.transform.eulerAngles.Y();
			}
			if (Release != null) Release.Invoke(foodInMouth);
			foodInMouth.SetTrigger(false, true);
			foodInMouth.transform.SetParent(null);

			foreach (Ability a in abilitiesToDeactivate)
				a.RemoveDeactivator(this);
			foodInMouth = null;
		}
	}

	protected void FixedUpdate()
	{
		// With nothing held, the deactivators are removed every physics step, so the suspended
		// abilities recover even when foodInMouth was cleared elsewhere, as MakeBag does.
		if (foodInMouth == null)
		{
			foreach (Ability a in abilitiesToDeactivate)
				a.RemoveDeactivator(this);
		}
		else
		{
			// Reapplied each step so the held item follows the mouth.
			if (foodInMouth.grabPosition != null)
				foodInMouth.transform.Set(mouth, foodInMouth.grabPosition);
			else foodInMouth.transform.Set(mouth);
		}
	}

	/// <summary>
	/// Food destroyed while in range is treated as leaving the trigger.
	/// </summary>
	void OnDestroyFood(Food food)
	{
		UncheckItem(food.gameObject);
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
	}

	#region IItemChecker

	public void CheckItem(GameObject item)
	{
		var f = Food.Check(item);
		if (f != null)
		{
			var otherAnimal = item.GetComponent<Animal>();
			if (otherAnimal != null)
			{
				var health = otherAnimal.GetAbility<Health>();
				// && binds before ||, so living animals and any same-side animal are skipped
				// unless their side is Food; dead animals of another side can be carried.
				if (health != null && health.Value > 0 || otherAnimal.side == animal.side)
				{
					if (otherAnimal.side != Animal.Side.Food)
						return;
				}
			}
			// With animal.size 2 and localScale.z 1.5, food up to size 3 can be grabbed.
			if (f.size <= animal.size * animal.animalTransform.localScale.z)
			{
				AddActivator(f);
				f.Destroyed += OnDestroyFood;
			}

			UpdateSprite();
		}
	}

	public void UncheckItem(GameObject item)
	{
		// The held item leaving the trigger is ignored, so carrying it away does not drop it.
		if (foodInMouth == null || !foodInMouth.gameObject.Equals(item))
		{
			Food f = item.GetComponent<Food>();
			// Unsubscribes only when the food was an activator, matching the subscription in
			// CheckItem.
			if (f != null && RemoveActivator(f))
			{
				f.Destroyed -= OnDestroyFood;
				if (f == foodInMouth)
					foodInMouth = null;
			}
			if (foodInMouth == null)
			{
				foreach (Ability a in abilitiesToDeactivate)
					a.RemoveDeactivator(this);
				UpdateSprite();
			}
		}
	}

	#endregion IItemChecker

	public void UpdateSprite()
	{
		if (playerAbility)
		{
			buttonImage.sprite = foodInMouth == null ? grabSprite : releaseSprite;
		}
	}

	private IEnumerator MakeBag()
	{
		// The player's move ability is suspended while the bag is made.
		Player.Instance.GetAbility<BaseMoveAbility>().AddDeactivator(this);
		UIController.Instance.FadeTo(Color.black, 1);
		UIController.Instance.ShowProgressBar(grabSprite, 0, 1, 1.2f, true);

		yield return new WaitForSeconds(1.5f);

		UIController.Instance.FadeTo(new Color(0, 0, 0, 0), 1);

		var foodBag = Instantiate(GamePrefabs.Prefabs.FoodBag, base.animal.transform.position, Quaternion.identity);
		Food bagFood = foodBag.GetComponent<Food>();
		bagFood.size = bagingFoot.size;
		bagFood.isBag = true;

		// The original food is reported as leaving the trigger so it drops out of the activators
		// before it is destroyed.
		triggerCollider.OnTriggerExit(bagingFoot.GetComponent<Collider>());
		foodBag.tag = "food";
		if (playerAbility)
			buttonImage.sprite = releaseSprite;
		Destroy(bagingFoot.gameObject);
		// Destroy takes effect at the end of the frame, so the object still exists here.
		bagingFoot.transform.position = new Vector3(999, 999, 999);
		// The bag is reported as entering; Act then grabs the last activator, normally this bag,
		// and because it is a bag it is grabbed without bagging again.
		triggerCollider.OnTriggerEnter(bagFood.GetComponent<Collider>());

		foodInMouth = null;
		Act();
		Player.Instance.GetAbility<BaseMoveAbility>().RemoveDeactivator(this);
	}
}
