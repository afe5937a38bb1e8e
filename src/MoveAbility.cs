/*
 * Ground movement for walking animals. The joystick or path finding sets moveDirection, and Move
 * turns its z into speed along the flattened forward and its x into yaw, using a
 * CharacterController if there is one and a Rigidbody otherwise. FixedUpdate tilts the body to the
 * ground normal when rotateToGround is set. Contacts with other animals are gathered in
 * AnimalOnCollisionStay and used once per Move to trim the velocity into trimmedVelocity, then
 * cleared. Activating the ability enables gravity, sets the animators to moveType 0 and registers
 * the ability for collision callbacks; deactivating it resets the model's banking.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

[UsesAnimation("", "", tag = "surfaceMove")]
[Prefix("Классическое перемещение", "Move", PrefixAttribute.PrefixType.Show)]
public class MoveAbility : BaseMoveAbility
{
	[Header("Move")]
	public bool rotateToGround;
	public float zRotateAngle = 30, zRotateOffset = 2;
	public LayerMask layerMask;
	/// <summary>
	/// Factor on backward input; with 0.3, full backward input becomes -0.3.
	/// </summary>
	public float maxMoveBackSpeed = 0.3f;
	/// <summary>
	/// Upper limit on the upward part of the tilted forward vector, which limits how far the body
	/// pitches up a slope.
	/// </summary>
	public float maxUpCoefficient = 0.6f;
	/// <summary>
	/// Extra downward speed added to the Rigidbody on every Move.
	/// </summary>
	public float gravityAddition = 0.1f;
	public bool rotateZ, canWalk = true;

	/// <summary>
	/// totalVelocity is the intended ground velocity; trimmedVelocity is that velocity after
	/// removing the parts that push into touching animals.
	/// </summary>
	internal Vector3 totalVelocity, trimmedVelocity;
	/// <summary>
	/// Filled during physics callbacks and cleared at the end of each Move.
	/// </summary>
	internal List<ContactPoint> animalsContacts;

	protected virtual void FixedUpdate()
	{
		if (rotateToGround)
		{
			RaycastHit hit;
			// Casts from 0.2 units above the feet along the body's down axis, up to 10 units,
			// ignoring triggers; if that misses, it tries straight down.
			Ray ray = new Ray(animal.animalTransform.position + Vector3.up * 0.2f, -animal.animalTransform.up);
			if (Physics.Raycast(ray, out hit, 10, layerMask, QueryTriggerInteraction.Ignore))
			{
				// The forward that lies on the ground plane is right × normal; blending toward it
				// at 8 × deltaTime makes the tilt follow the slope smoothly.
				Vector3 t = Vector3.Lerp(animal.animalTransform.forward, Vector3.Cross(animal.animalTransform.right, hit.normal).normalized, Time.deltaTime * 8);
				t.y = Mathf.Min(t.y, maxUpCoefficient);
				animal.animalTransform.LookAt(animal.animalTransform.position + t, Vector3.up);
			}
			else
			{
				ray.direction = Vector3.down;
				if (Physics.Raycast(ray, out hit, 10, layerMask, QueryTriggerInteraction.Ignore))
				{
					Vector3 t = Vector3.Lerp(animal.animalTransform.forward, Vector3.Cross(animal.animalTransform.right, hit.normal), Time.deltaTime * 8);
					t.y = Mathf.Min(t.y, maxUpCoefficient);
					animal.animalTransform.LookAt(animal.animalTransform.position + t, Vector3.up);
				}
			}
		}
	}

	protected override void CastPlayerJoystick()
	{
		var joy = Player.Instance.Joystick;
		// Joystick x turns the animal and joystick y moves it forward.
		moveDirection = new Vector3(joy.x, 0, joy.y);
	}
    
	protected override void CastBotMovement()
	{
		// A bot stands still once its path target is reached or path finding is inactive.
		if (pathFindAbility.active && !pathFindAbility.TargetReached)
		{
			moveDirection = pathFindAbility.moveDirection.XZ();
		}
		else
			moveDirection = Vector3.zero;

        // Only bots reach this method, since the player uses the joystick branch in Act.
        var bot = animal as Bot;
		if (bot.mustLookOnTarget && pathFindAbility.TargetReached && pathFindAbility.target != null)
		{
			Vector3 direction = (pathFindAbility.target.position - transform.position).XZ();
			if (direction.magnitude > 0)
			{
				Quaternion newRotation = Quaternion.LookRotation(direction, Vector3.up);
				// Blend factor per step is refreshTime × rotateSpeed / 90. Example: 0.02 s steps
				// with rotateSpeed 90 turn 2% of the remaining angle each step.
				animal.animalTransform.rotation = Quaternion.Lerp(animal.animalTransform.rotation, newRotation, refreshTime * rotateSpeed / 90);
			}
		}
	}

	protected override void UpdateAnimator()
	{
		base.UpdateAnimator();
		// Recomputes a forward value scaled by speedMultiplier, used only to bank the model; the
		// base method has already written the animator.
		float forward = Mathf.Lerp(animal.animators[0].GetFloat("moveForward") - (Mathf.Abs(moveDirection.x) > 0.3f ? 0.3f : 0), moveDirection.z * speedMultiplier, Time.deltaTime * 12);
		RotateModel(forward);
	}

	protected override void Move()
	{
		// Backward input is slowed before the length clamp. Example: (0, 0, -1) becomes (0, 0,
		// -0.3).
		if (moveDirection.z < 0)
			moveDirection.z *= maxMoveBackSpeed;
		// Stops diagonal input from moving faster: (1, 0, 1) becomes about (0.707, 0, 0.707).
		if (moveDirection.magnitude > 1)
			moveDirection.Normalize();
		if (canWalk)
		{
			float multiplier = 1;

			var forward = animal.animalTransform.forward;
			// Uphill, speed drops with the body's tilt: a 30° tilt gives 1 - 30/90 ≈ 0.67, and 90°
			// would stop the animal.
			if (forward.y > 0)
			{
				multiplier = 1 - Vector3.Angle(Vector3.up, animal.animalTransform.up) / 90;
			}
			// Only z drives speed; x only turns the body, below.
			totalVelocity = animal.animalTransform.forward.XZ().normalized * moveDirection.z * moveSpeed * speedMultiplier * multiplier;

			// The CharacterController takes a displacement for this step; the Rigidbody keeps its
			// vertical speed and gets gravityAddition on top.
			if (animal.cc != null)
			{
				animal.cc.Move(totalVelocity * refreshTime);
			}
			else
				animal.rb.velocity = totalVelocity + animal.rb.velocity.Y() + Vector3.down * gravityAddition;
		}

		// Yaw per step is x × rotateSpeed × refreshTime, e.g. 1 × 90 × 0.02 = 1.8°, and it happens
		// even when canWalk is false.
		animal.animalTransform.eulerAngles += Vector3.up * moveDirection.x * rotateSpeed * refreshTime;
		trimmedVelocity = CheckContactedAnimals();
	}

	Vector3 CheckContactedAnimals()
	{
		Vector3 targetVelocity = totalVelocity;
		foreach (var contactPoint in animalsContacts)
		{
			// Stops projecting once the speed is below about 0.32 (squared 0.1).
			if (targetVelocity.sqrMagnitude < 0.1f)
				break;

			// Keeps only the part of the velocity along the direction away from each contact
			// surface, one contact after another.
			targetVelocity = Vector3.Project(targetVelocity, -contactPoint.normal);
		}
		// Contacts are used once, so the next step only sees fresh collisions.
		animalsContacts.Clear();
		return targetVelocity;
	}

	void RotateModel(float forward)
	{
		if (animal.animators[0] != null && forward > 0 && rotateZ)
		{
			var trans = animal.animators[0].transform;
			// Bank angle grows with forward speed and turn input. Example: zRotateAngle 30,
			// forward 1, x 1 gives -30°.
			var angle = -zRotateAngle * forward * moveDirection.x;

			// Euler z is read in 0 to 360, so a stored angle above 180 shifts the target by 360 to
			// keep the Lerp on the short side.
			if (trans.eulerAngles.z > 180)
				angle += 360;

			trans.eulerAngles = Vector3.Lerp(trans.eulerAngles, trans.eulerAngles.XY(angle), Time.deltaTime * 4);

			var z = trans.eulerAngles.z;
			if (z > 180)
				z -= 360;

			// Converts the signed bank angle into an offset: a full zRotateAngle maps to
			// zRotateOffset, e.g. -30° with defaults gives -2.
			z *= zRotateOffset / zRotateAngle;

			trans.localPosition = trans.localPosition.YZ(z);
		}
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		animal.useGravity = true;
		foreach (var animator in animal.animators)
		{
			if (animator != null)
				animator.SetInteger("moveType", 0);
		}
		animal.animalTransform.eulerAngles = animal.animalTransform.eulerAngles.Y();

		// Paired with the removal in OnDeactivate, so collision callbacks only arrive while the
		// ability is active.
		animal.collisionCheckers.Add(this);
	}

	protected override void OnDeactivate()
	{
		animal.collisionCheckers.Remove(this);
		base.OnDeactivate();

		foreach (var animator in animal.animators)
		{
			if (animator != null)
			{
				// Undoes the banking and offset that RotateModel applied to each model.
				var transf = animator.transform;
				transf.localRotation = Quaternion.identity;
				transf.localPosition = Vector3.zero;
			}
		}
	}

    /// <summary>
    /// The cloud data's base level is used directly as move speed.
    /// </summary>
    public override void ApplyCloudData(Animal.CloudAbilitiesData data)
    {
        moveSpeed = data.baseLevel;
    }

    public override void AbilityAwake()
    {
        animalsContacts = new List<ContactPoint>();
        // Set before the base AbilityAwake so the refresh type is FixedUpdate by the time the
        // ability activates.
        type = RefreshType.FixedUpdate;
        base.AbilityAwake();
    }

    public override void AnimalOnCollisionStay(Collision col)
	{
		var otherAnimal = col.collider.GetComponent<Animal>();
		if (otherAnimal != null)
		{
			// Only the first contact point of each collision with another animal is kept.
			animalsContacts.Add(col.contacts[0]);
		}
	}
}
