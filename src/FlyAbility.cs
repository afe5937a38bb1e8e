/*
 * Flying movement for an animal. While active it turns gravity off and suspends the listed
 * abilities. Each Move step blends forward speed, yaw and a banking tilt from moveDirection, and
 * keeps the animal above water. A trigger reports ground and water through CheckItem and
 * UncheckItem. Ground inside the trigger enables landing, and Land sets a flag that drives the
 * animal downward until ground contact hands control to another move through
 * ChangeMoveTypeAbility. Optional speed and maneuver passives feed moveSpeed and rotateSpeed on
 * each level update, and CheckLandButtons keeps the player's fly, land and control UI in step with
 * the state.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

[UsesAnimation(tag = "flyMove")]
[Prefix("Полет")]
public class FlyAbility : BaseMoveAbility, IItemChecker
{
	/// <summary>
	/// Raised at the end of UpdateLevel, after the passive speed and maneuver values have been
	/// applied.
	/// </summary>
	public Action flyUpdateLevelEvent;
	[Header("Fly")]
	public float rotateAngles = 30;
	[Header("Возможность залетать в воду с переключением на плавание/передвижение")]
	public bool fallOnWater;
	[Header("Минимальное передвижение вперед (0 если может зависать в воздухе)")]
	[Range(0, 1)]
	public float minFlySpeed;
	public PlayerTriggerCollider trigger;
	public GameObject flyButton;
	public GameObject landButton;
	public GameObject controls;
	public List<Ability> abilitiesToDeactivate;
	/// <summary>
	/// Minimum height kept above a water hit point by CheckWaterCollision.
	/// </summary>
	public float waterGap = 0.5f;
	FlightSpeedAbility passiveFlySpeedAbility;
	FlightVectorAbility passiveManeuverAbility;
	/// <summary>
	/// Ground-layer objects currently inside the trigger; a non-empty list is what shows the land
	/// button.
	/// </summary>
	[SerializeField] List<GameObject> grounds;

	BaseMoveAbility onEnterWaterMove;
	ChangeMoveTypeAbility changeMoveType;
	float currentFlySpeed;
	int waterLayer;
	int groundLayer;
	/// <summary>
	/// Set by Land; cleared by any non-zero input in Move or by the switch to another move in
	/// CheckItem.
	/// </summary>
	bool landing;

	public override void AbilityAwake()
	{
		base.AbilityAwake();
		grounds = new List<GameObject>();
		passiveFlySpeedAbility = GetAbility<FlightSpeedAbility>();
		passiveManeuverAbility = GetAbility<FlightVectorAbility>();
		if (passiveFlySpeedAbility) SubscribeForLevelUpdate(passiveFlySpeedAbility);
		if (passiveManeuverAbility) SubscribeForLevelUpdate(passiveManeuverAbility);                
	}

	public override void AbilityStart()
	{
		// Keeps only abilities this animal actually has, so deactivators are added to and removed
		// from its own abilities only.
		abilitiesToDeactivate.RemoveAll(a => !animal.abilities.Contains(a));

		changeMoveType = GetAbility<ChangeMoveTypeAbility>();
		base.AbilityStart();
		GetOnEnterWaterMove();
		// Layer indices are resolved by name here; until then they are 0, which CheckItem and
		// CheckWaterCollision compare against.
		groundLayer = LayerMask.NameToLayer("Ground");
		waterLayer = LayerMask.NameToLayer("Water");
		PathFindAbility pathFind = GetAbility<PathFindAbility>();
		if (pathFind != null)
			pathFind.SetTagAvailability("water", true);
	}

	/// <summary>
	/// Fallback order picks the ability to switch to on entering water (or landing with no walk): swim,
	/// then surf, then move, then wall move.
	/// </summary>
	void GetOnEnterWaterMove()
	{
		onEnterWaterMove = GetAbility<SwimAbility>();
		if (onEnterWaterMove == null) onEnterWaterMove = GetAbility<SwimAkaSurfAbility>();
		if (onEnterWaterMove == null) onEnterWaterMove = GetAbility<MoveAbility>();
		if (onEnterWaterMove == null) onEnterWaterMove = GetAbility<WallMoveAbility>();
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		if (trigger != null)
			trigger.AddItemChecker(this);
		animal.useGravity = false;
		foreach (var a in abilitiesToDeactivate)
			a.AddDeactivator(this);

		animal.animators.ForEach((animator) =>
		{
			animator.SetInteger("moveType", 1);
		});

		// A zero vector returns only the lift needed to clear water: with water hit at y 10, the
		// animal at 9.8 and waterGap 0.5, clamp(0, 10-9.8+0.5) gives y 0.7, so the animal is
		// raised to 10.5.
		animal.animalTransform.position += CheckWaterCollision(Vector3.zero);
		CheckLandButtons();
	}

	protected override void Move()
	{
		// Bots stop moving once their path target is reached.
		if (!playerAbility && pathFindAbility.TargetReached) return;

		// With no input while landing, the animal descends straight down at full moveSpeed; any
		// input cancels landing.
		if (moveDirection.Equals(Vector3.zero) && landing)
		{
			moveDirection = new Vector3(0, -1, 0);
		}
		else landing = false;

		// With minFlySpeed 0.3, an input z of 0 or any negative value becomes 0.3, so the animal
		// never stops or flies backward.
		if (minFlySpeed != 0)
			moveDirection.z = Mathf.Clamp(moveDirection.z, minFlySpeed, float.PositiveInfinity);

		// Eases toward the input instead of jumping: with refreshTime 0.02, 8% of the gap closes
		// per step (Lerp clamps t to 0..1).
		currentFlySpeed = Mathf.Lerp(currentFlySpeed, moveDirection.z, refreshTime * 4);
		Vector3 flyVector = animal.animalTransform.forward.XZ().normalized * currentFlySpeed * moveSpeed;
		// Climb and descent come from input y alone; the pitch applied below does not change the
		// movement vector.
		Vector3 verticalVector = Vector3.up * moveDirection.y * moveSpeed;
		if (onEnterWaterMove != null && !fallOnWater)
		{
			// Vertical motion is clamped above water only when a water move exists and diving into
			// water is off.
			verticalVector = CheckWaterCollision(verticalVector);
		}
		Vector3 moveVector = (flyVector + verticalVector) * speedMultiplier;

		// Yaw turns by input x times rotateSpeed in degrees per second.
		animal.animalTransform.eulerAngles += Vector3.up * moveDirection.x * rotateSpeed * refreshTime;
		Vector3 rotation = animal.animalTransform.eulerAngles;

		// eulerAngles come back in 0..360, so 350 becomes -10; otherwise Lerp would sweep the long
		// way round toward small tilts.
		if (rotation.x > 180)
			rotation.x -= 360;
		if (rotation.z > 180)
			rotation.z -= 360;

		// The target keeps the current yaw and tilts by -y*rotateAngles about x and
		// -x*rotateAngles about z; with rotateAngles 30 and a full climb, pitch heads toward -30.
		Vector3 rotationTarget = Vector3.Lerp(rotation, animal.animalTransform.eulerAngles.Y() -
		                                      Vector3.right * moveDirection.y * rotateAngles -
		                                      Vector3.forward * moveDirection.x * rotateAngles, refreshTime * 4);

		animal.animalTransform.eulerAngles = rotationTarget;

		if (animal.cc != null)
		{
			// A CharacterController is used when present, otherwise the Rigidbody is moved by
			// MovePosition.
			animal.cc.Move(moveVector * refreshTime);
		}
		else
		{
			animal.rb.MovePosition(animal.animalTransform.position + moveVector * refreshTime);
		}

	}

	/// <summary>
	/// Casts down from 2 units above the animal, with a length of per-step travel plus 4; for
	/// example moveSpeed 5, multiplier 1 and refreshTime 0.02 give 0.12+4 = 4.12. Triggers are
	/// included so water volumes count. For every water hit, up.y is raised to at least the lift
	/// that keeps the animal waterGap above the surface; with no water hit, up is returned
	/// unchanged.
	/// </summary>
	private Vector3 CheckWaterCollision(Vector3 up)
	{
		Ray ray = new Ray(animal.animalTransform.position + Vector3.up * 2, Vector3.down);

		var hits = Physics.RaycastAll(ray, (moveSpeed * speedMultiplier + 1f) * refreshTime + 4f, Physics.DefaultRaycastLayers,
		                              QueryTriggerInteraction.Collide);

		var waterHits = hits.Where(o => o.collider.gameObject.layer == waterLayer);

		foreach (var hit in waterHits)
			up.y = Mathf.Clamp(up.y, hit.point.y - animal.animalTransform.position.y + waterGap, float.PositiveInfinity);

		return up;
	}

	protected override void UpdateAnimator()
	{
		foreach (var animator in animal.animators)
		{
			// Subtracting 0.3 before the blend and adding it after is the same as blending toward
			// z*speedMultiplier+0.3 while |x| exceeds 0.3: a turn with z 0 drifts moveForward
			// toward 0.3.
			float forward = Mathf.Lerp(animator.GetFloat("moveForward") - (Mathf.Abs(moveDirection.x)>0.3f?0.3f:0), moveDirection.z*speedMultiplier, Time.deltaTime * 12);
			animator.SetFloat("moveForward", forward + (Mathf.Abs(moveDirection.x) > 0.3f ? 0.3f : 0));
			animator.SetFloat("rotate", moveDirection.x);
		}
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		if (trigger != null)
			trigger.RemoveItemChecker(this);
		// Reset so the next flight eases in from zero speed.
		currentFlySpeed = 0;
		foreach (var a in abilitiesToDeactivate)
			a.RemoveDeactivator(this);
		CheckLandButtons();
	}

	protected override void UpdateState()
	{
		base.UpdateState();
		CheckLandButtons();
	}

	void CheckLandButtons()
	{
		if (playerAbility)
		{
			if (controls)
				controls.SetActive(active);
			if (active)
			{
				// While flying, the fly button stays hidden and the land button shows only while
				// ground is inside the trigger.
				if (grounds.Count > 0)
				{
					landButton.SetActive(true);
					flyButton.SetActive(false);
				}
				else
				{
					landButton.SetActive(false);
					flyButton.SetActive(false);
				}
			}
			else
			{
				// With changeMoveType null, any deactivator matches; otherwise any deactivator
				// other than changeMoveType does. So the fly button shows only when the
				// deactivators are empty or hold nothing but changeMoveType.
				var sameMoveType = deactivators.Find(o => o == this || changeMoveType == null || o != changeMoveType);
				if (sameMoveType != null)
				{
					flyButton.SetActive(false);
					landButton.SetActive(false);
				}
				else
				{
					flyButton.SetActive(true);
					landButton.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Ground objects are always recorded. If landing is set, the move switches to walking, or to
	/// onEnterWaterMove when there is no walk. Water switches directly when fallOnWater is set.
	/// </summary>
	public void CheckItem(GameObject item)
	{
		if (item.layer == groundLayer)
		{
			grounds.Add(item);
			if (landing)
			{
				// Requires a ChangeMoveTypeAbility on the animal; changeMoveType is null
				// otherwise. Ground takes the walk when there is one (water's own move takes over on water).
				changeMoveType.ChangeMoveType(GetAbility<MoveAbility>() ?? onEnterWaterMove);
				landing = false;
			}
			else CheckLandButtons();
		}
		else if (item.layer == waterLayer && fallOnWater)
		{
			changeMoveType.ChangeMoveType(onEnterWaterMove);
			landing = false;
		}
	}

	/// <summary>
	/// Only ground exits are tracked; leaving water is ignored.
	/// </summary>
	public void UncheckItem(GameObject item)
	{
		if (item.layer == groundLayer)
		{
			grounds.Remove(item);
			CheckLandButtons();
		}
	}

	protected override void CastPlayerJoystick()
	{
		// Move reads x as turn, y as climb and z as forward.
		moveDirection = Player.Instance.Joystick;
	}

	protected override void CastBotMovement()
	{
		// When path finding is inactive, moveDirection keeps its last value.
		if (pathFindAbility.active)
		{
			moveDirection = pathFindAbility.moveDirection;
		}
		
		// At the target, the bot turns horizontally toward it at a rate scaled by rotateSpeed/90.
		if ((animal as Bot).mustLookOnTarget && pathFindAbility.TargetReached && pathFindAbility.target != null)
		{
			Quaternion lookRotation = Quaternion.LookRotation((pathFindAbility.target.position - transform.position).XZ(), Vector3.up);
			animal.animalTransform.rotation = Quaternion.Lerp(animal.animalTransform.rotation, lookRotation, refreshTime * rotateSpeed / 90);
		}
	}

	/// <summary>
	/// With no ground yet, landing stays set and Move keeps descending until the trigger reports
	/// ground.
	/// </summary>
	public void Land()
	{
		landing = true;
		// The land button shows only while the trigger already holds ground, which will not enter it again: land on it now.
		if (grounds.Count > 0)
		{
			var ground = grounds[0];
			grounds.RemoveAt(0);
			CheckItem(ground);
		}
	}

	/// <summary>
	/// Runs the base update first, so the passives' values override rotateSpeed and moveSpeed
	/// before listeners are notified.
	/// </summary>
	public override void UpdateLevel()
	{
		base.UpdateLevel();
		if (passiveManeuverAbility != null)
			rotateSpeed = passiveManeuverAbility.currentVector;
		if (passiveFlySpeedAbility != null)
			moveSpeed = passiveFlySpeedAbility.currentSpeed;
		if (flyUpdateLevelEvent != null) flyUpdateLevelEvent();
	}
}
