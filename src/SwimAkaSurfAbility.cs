/*
 * A surface-swimming move type driven by a downward raycast repeated every waterCheckRate seconds
 * instead of by triggers. When water is found near the animal, it asks ChangeMoveTypeAbility to
 * switch to this move, and when none is found, it asks to switch back to the fallback move. At the
 * surface, Move limits pitch and roll and stops upward motion. Activation raises waterYOffset by
 * 0.1, turns gravity off and deactivates the listed abilities, and deactivation reverses each of
 * these.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class SwimAkaSurfAbility : BaseMoveAbility{
	
	[Header("Swim")]
	[ColorBackground(ColorBackground.ColorType.GUI)]
	public GameObject controls;
	public LayerMask waterLayerMask;

	public float waterYOffset = 0.1f;
	public float waterCheckRate = 0.25f;

	[ReadOnly]
	public float distanceToTargetXZ;

	public List<Ability> abilitiesToDeactivate;
	public float maxDepth = 15f;
	
	BaseMoveAbility move;

	int waterLayer;
	int groundLayer;
	
	[SerializeField]
	List<GameObject> waterObjects;
	FlyAbility fly;
	ChangeMoveTypeAbility changeMoveTypeAbility;
	
	float currentSwimSpeed = 0.0f;
	bool countMoves = true;
	float lastCheckTime = 0f;

	public override void AbilityAwake ()
	{
		base.AbilityAwake();
		
		waterObjects = new List<GameObject>();
		waterLayer = LayerMask.NameToLayer("Water");
		groundLayer = LayerMask.NameToLayer("Ground");
	}
	
	public override void AbilityStart ()
	{
		abilitiesToDeactivate.RemoveAll (a => !animal.abilities.Contains(a));

		 // For the player, collisions between the Player and Water layers are ignored for the
		 // whole physics scene, and the raycast below still finds the water.
		 if (gameObject.activeSelf && playerAbility)
		   {
		       Debug.Log("Ignore");
		       Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Water"));
		   }    
		
		base.AbilityStart();
		
		changeMoveTypeAbility = GetAbility<ChangeMoveTypeAbility>();
		fly = GetAbility<FlyAbility>();
		
		if(changeMoveTypeAbility != null)
		{
			move = GetAbility<MoveAbility>();
			if(move == null)
			{
				move = GetAbility<WallMoveAbility>();
				if(move == null)
				{
					move = GetAbility<FlyAbility>();
				}
			}
		}
		else
		{
			// Without ChangeMoveTypeAbility, the object is disabled and pathfinding is never set
			// up.
			Debug.LogError("Нет ChangeMoveTypeAbility у " + animal.name + " /SwimAkaSurfAbility");
			gameObject.SetActive(false);
			return;
		}
		
		PathFindAbility pathFindAbility = GetAbility<PathFindAbility>();
		
		if(pathFindAbility != null)
			pathFindAbility.SetTagAvailability("water", true);
		
	}
	
	protected override void OnActivate(){
		base.OnActivate();
		
		foreach(var a in abilitiesToDeactivate)
		{
			if(a != null)
				a.AddDeactivator(this);
		}
		
		// Raised here and lowered in OnDeactivate, so the two calls must stay paired for the
		// offset to return to its starting value. For example, 0.1 becomes 0.2 while swimming.
		waterYOffset += 0.1f;
		
		animal.useGravity = false;
		
		foreach (var animator in animal.animators) 
		{
			animator.SetInteger("moveType", -1);
		}
		
		CheckButtons();
	}

	protected override void Update ()
	{
		base.Update ();

		if (Time.time >= lastCheckTime + waterCheckRate) {
			// The ray starts maxDepth above the animal and ends offset + 0.05 below it. With
			// maxDepth 15 and offset 0.1, it runs from y+15 down to y-0.15, and trigger colliders
			// are included.
			var waterHits = new List<RaycastHit>( Physics.RaycastAll (transform.position + Vector3.up*maxDepth, Vector3.down, maxDepth+ waterYOffset + 0.05f, waterLayerMask, QueryTriggerInteraction.Collide));
			var hasWater = waterHits.Exists (o => o.collider.gameObject.layer == waterLayer);
			if (hasWater)
			{
				countMoves = true;

				waterHit = waterHits.Find (o => o.collider.gameObject.layer == waterLayer);

				// Swimming applies only when the animal is no more than waterYOffset above the
				// water surface.
				if (waterHit.point.y + waterYOffset >= transform.position.y)
				{


					// While ChangeMoveTypeAbility is among the deactivators, this swimming is not the
					// current move type. Unless the dive (SwimAbility) is, which keeps the water until
					// it leaves it, the switch happens; its release runs OnActivate once.
					if (deactivators.Contains (changeMoveTypeAbility) && !(changeMoveTypeAbility.currentMove is SwimAbility))
					{
						waterObjects.Add (waterHit.collider.gameObject);

						changeMoveTypeAbility.ChangeMoveType(this);
					}

					// Within the offset band around the surface, the animal counts as surfaced.
					// With the surface at 10 and an offset of 0.2, any y from 9.8 to 10.2
					// qualifies.
					if(transform.position.y >= waterHit.point.y - waterYOffset)
					{
						countMoves = false;
					}
				}
			}
			else
			{
				// With no water below, the animal returns to the fallback move type. It does so
				// only if swimming was the current type; the switch runs OnDeactivate once.
				if (!deactivators.Contains (changeMoveTypeAbility))
				{
					waterObjects.Clear ();

					changeMoveTypeAbility.ChangeMoveType(move);
				}
			}

			lastCheckTime = Time.time;
		}
	}
	
	protected override void Move ()
	{
		currentSwimSpeed = Mathf.Lerp(currentSwimSpeed, moveSpeed * moveDirection.z, Time.deltaTime*4) ;
		
		Vector3 forwardVelocity = animal.animalTransform.forward.XZ ().normalized * currentSwimSpeed;
		Vector3 verticalVelocity = Vector3.up * (moveDirection.y) * moveSpeed;

		totalVelocity = (forwardVelocity + verticalVelocity)*speedMultiplier;
		
		animal.animalTransform.eulerAngles += Vector3.up * moveDirection.x * rotateSpeed * refreshTime;
		
		Vector3 euler = animal.animalTransform.eulerAngles;
		if(euler.x > 180)
			euler.x -= 360;
		if(euler.z > 180)
			euler.z -= 360;
		
		// Turn input also rolls the body. The blend factor is refreshTime, slower than the
		// refreshTime*4 used for underwater swimming.
		euler = Vector3.Lerp(euler, (animal.animalTransform.eulerAngles.Y () - Vector3.right * moveDirection.y * rotateSpeed - Vector3.forward * moveDirection.x * rotateSpeed), refreshTime);

		// At the surface, pitch is held between -5 and 25 and roll between -60 and 60.
		if(!countMoves)
		{
			if(euler.x < -5)
			{
				euler.x = -5;
			}
			if(euler.x > 25)
			{
				euler.x = 25;
			}

			if(euler.z > 60)
			{
				euler.z = 60;
			}
			if(euler.z < -60)
			{
				euler.z = -60;
			}

			// Upward velocity at the surface is replaced through XZ(-0.01f), so the animal cannot
			// climb out of the water.
			if(totalVelocity.y > 0)
			{
				totalVelocity = totalVelocity.XZ (-0.01f);
			}
		}

		animal.animalTransform.eulerAngles = euler;
		
		if(animal.cc != null)
		{
			animal.cc.Move(totalVelocity * refreshTime);
		}
		else
		{
			animal.rb.velocity = totalVelocity;
		}
	}

	Vector3 totalVelocity;
	Vector3 euler;
	RaycastHit waterHit;
	
	protected override void OnDeactivate(){
		base.OnDeactivate();
		
		currentSwimSpeed = 0;
		
		waterYOffset -= 0.1f;

		foreach(var a in abilitiesToDeactivate)
		{
			if(a != null)
				a.RemoveDeactivator(this);
		}
		
		foreach (var animator in animal.animators) 
		{
			// On leaving the water, each animator is placed waterYOffset below the animal
			// transform, using the offset already lowered above.
			animator.transform.position = animal.animalTransform.position - Vector3.up * waterYOffset;
		}
		
		CheckButtons();
	}
	
	void CheckButtons(){
		if(playerAbility)
		{
			if(active)
			{
				if(controls)
					controls.SetActive(true);
			}
			else
			{
				if(controls)
					controls.SetActive(false);
			}
		}
	}
	
	protected override void CastPlayerJoystick()
	{
		moveDirection = Player.Instance.Joystick;
		
	}
	
	protected override void UpdateAnimator()
	{
		foreach (var animator in animal.animators) 
		{
			// During vertical input, 0.3 is removed before smoothing and added back after it, so
			// the blend runs on the base forward value. For example, a stored 0.8 blends from 0.5
			// toward the forward input and then has 0.3 added.
			float additive = Mathf.Abs(moveDirection.y) > 0.3f? 0.3f : 0f;
			
			float value = Mathf.Lerp(animator.GetFloat("moveForward") - additive, moveDirection.z, Time.deltaTime * 12f);
			
			value += additive;
			
			// Values within 0.05 of zero snap to 0, and any nonzero value clears the eating flag.
			if(value > -0.05 && value < 0.05)
				value = 0;
			
			animator.SetFloat("moveForward", value);
			
			animator.SetFloat("rotate", moveDirection.x);
			
			if(value != 0)
				animator.SetBool("eating", false);
		}
	}
	
	protected override void CastBotMovement ()
	{		
		if(pathFindAbility.target != null)
			distanceToTargetXZ = (transform.position.XZ () - pathFindAbility.target.position.XZ ()).magnitude;
		else
			distanceToTargetXZ = 0;

		if(pathFindAbility.active && !pathFindAbility.TargetReached)
		{
			
			// When the target is the animal's own transform, the target is marked reached inside
			// endReachedDistance and the bot stops.
			if(pathFindAbility.target == animal.animalTransform && distanceToTargetXZ < pathFindAbility.endReachedDistance)
			{
				pathFindAbility.targetReached = true;
				moveDirection = Vector3.zero;
				return;
			}
			
			Vector3 moveDir = pathFindAbility.moveDirection;
			
			moveDirection = (pathFindAbility.target != Player.Instance.animalTransform) ? moveDir.XZ () : moveDir;
		}
		
		// Works like the dive version, except that the distance threshold is endReachedDistance
		// and not 1.
		if(pathFindAbility.target != null && ((animal as Bot).mustLookOnTarget && pathFindAbility.TargetReached || distanceToTargetXZ < pathFindAbility.endReachedDistance))
		{
			Vector3 dir = pathFindAbility.target.position - animal.animalTransform.position;
			
			if(dir.magnitude > 0)
			{
				Quaternion rotation = Quaternion.LookRotation(dir, Vector3.up);
				
				animal.animalTransform.rotation = Quaternion.Lerp(animal.animalTransform.rotation, rotation, refreshTime * rotateSpeed/90);
			}
		}
	}
}
