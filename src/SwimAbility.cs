/*
 * An underwater move type that becomes available while the trigger collider touches objects on the
 * Water layer. As the trigger's item checker, it keeps the list of water objects it touches and
 * removes its own deactivator on contact. When the last water object leaves, it adds the
 * deactivator back and returns the animal to a fallback move, or to gravity. While active it
 * deactivates the listed abilities, turns gravity off, sets the animator moveType to -1, and for
 * the player swaps the dive button for the swim controls.
 */
using UnityEngine;
using System.Collections.Generic;

#pragma warning disable 0108

[Prefix("Плаванье под водой", "Swim/Dive", PrefixAttribute.PrefixType.Show)]
[UsesAnimation("", "", UsesAnimationAttribute.MoveType.All, tag = "swimMove")]
public class SwimAbility : BaseMoveAbility, IItemChecker {

	[Header("Swim")]
	public PlayerTriggerCollider trigger;
	[ColorBackground(ColorBackground.ColorType.GUI)]
	public GameObject diveButton;
	[ColorBackground(ColorBackground.ColorType.GUI)]
	public GameObject controls;
	
	public List<Ability> abilitiesToDeactivate;

	BaseMoveAbility move;

	int waterLayer;

	[SerializeField]
	List<GameObject> waterObjects;
	FlyAbility fly;
	ChangeMoveTypeAbility changeMoveTypeAbility;

	float currentSwimSpeed = 0.0f;
	
	bool listenJoistic = true;
	
	public override void AbilityAwake ()
	{
		base.AbilityAwake();
		
		waterObjects = new List<GameObject>();
		waterLayer = LayerMask.NameToLayer("Water");
	}

	public override void AbilityStart ()
	{
		// Listed abilities that this animal does not own are dropped before the base start runs.
		abilitiesToDeactivate.RemoveAll (a => !animal.abilities.Contains(a));
		
		base.AbilityStart();
		
		trigger.AddItemChecker(this);
		
		changeMoveTypeAbility = GetAbility<ChangeMoveTypeAbility>();
		fly = GetAbility<FlyAbility>();
		
		// A fallback move is looked up only when ChangeMoveTypeAbility exists, in the order
		// MoveAbility, WallMoveAbility, FlyAbility.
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
		
		animal.useGravity = false;
		
		foreach (var animator in animal.animators) 
		{
			animator.SetInteger("moveType", -1);
		}

		CheckButtons();
	}

	protected override void Move ()
	{
		// The swim speed eases toward moveSpeed × forward input at a rate of deltaTime × 4, so it
		// already includes moveSpeed.
		currentSwimSpeed = Mathf.Lerp(currentSwimSpeed, moveSpeed * moveDirection.z, Time.deltaTime*4) ;

		// currentSwimSpeed already includes moveSpeed. At moveSpeed 3 and full stick, it approaches 3.
		Vector3 forwardVelocity = animal.animalTransform.forward.XZ ().normalized * currentSwimSpeed;
		Vector3 verticalVelocity = Vector3.up * (moveDirection.y) * moveSpeed;
		Vector3 newMoveDirection = (forwardVelocity + verticalVelocity) * speedMultiplier;

		animal.animalTransform.eulerAngles += Vector3.up * moveDirection.x * rotateSpeed * refreshTime;
		
		Vector3 euler = animal.animalTransform.eulerAngles;
		// Angles above 180 are made negative so the blend takes the short way. For example, 350
		// becomes -10 and blends toward 0 without swinging through 180.
		if(euler.x > 180)
			euler.x -= 360;
		if(euler.z > 180)
			euler.z -= 360;

		// The target pitch is set by the vertical input times rotateSpeed.
		euler = Vector3.Lerp(euler, (animal.animalTransform.eulerAngles.Y () - Vector3.right * moveDirection.y * rotateSpeed), refreshTime * 4);
		animal.animalTransform.eulerAngles = euler;
		
		if(animal.cc != null)
		{
			// A CharacterController gets a displacement for this step; otherwise the rigidbody
			// velocity is set directly.
			animal.cc.Move(newMoveDirection * refreshTime);
		}
		else
		{
			animal.rb.velocity = newMoveDirection;
		}
	}

	protected override void OnDeactivate(){
		base.OnDeactivate();
		
		currentSwimSpeed = 0;

		foreach(var a in abilitiesToDeactivate)
		{
			if(a != null)
				a.RemoveDeactivator(this);
		}
		CheckButtons();
	}

	void CheckButtons(){
		if(playerAbility)
		{
			if(active)
			{
				if(diveButton)
					diveButton.SetActive(false);
				if(controls)
					controls.SetActive(true);
			}
			else 
			{
				if(controls)
					controls.SetActive(false);

				if(diveButton)
					diveButton.SetActive(waterObjects.Count>0);
			}
		}
	}

	public void CheckItem (GameObject item)
	{
		if(item.layer == waterLayer)
		{
			RemoveDeactivator(this);
			waterObjects.Add(item);
			
			CheckButtons();
		}
	}

	public void UncheckItem (GameObject item)
	{
		if(item.layer == waterLayer)
		{
			waterObjects.Remove(item);
			
			if(waterObjects.Count == 0)
			{
				AddDeactivator(this);
				
				// The move changes back only if this ability is now its own sole deactivator. If
				// anything else also deactivates it, the count is 2 and nothing is switched.
				if(deactivators.Count == 1)
				{
					if(changeMoveTypeAbility != null)
					{
						changeMoveTypeAbility.ChangeMoveType(move);
					}
					else
					{
						animal.useGravity = true;
					}
				}
			}

			CheckButtons();
		}
	}
	
	public void ListenJoisticZ(bool listen)
	{
		listenJoistic = listen;
	}
	
	protected override void CastPlayerJoystick()
	{
		Vector3 moveDir = Player.Instance.Joystick;
		
		// With forward listening off, forward input is fixed at 1 and only the turn and vertical
		// input come from the stick.
		if(!listenJoistic)
			moveDirection = new Vector3(moveDir.x, moveDir.y, 1);
		else
			moveDirection = moveDir;
	}


	protected override void CastBotMovement ()
	{
		if(pathFindAbility.active)
		{
			Vector3 moveDir = pathFindAbility.moveDirection;
			
			// The raw path direction, vertical part included, is used only when the target is the
			// player.
			moveDirection = (pathFindAbility.target != Player.Instance.animalTransform) ? moveDir.XZ () : moveDir;
		}
		
		// The bot turns toward the target once it has reached a target it must look at, or once it
		// is within 1 unit horizontally. The blend per step is refreshTime × rotateSpeed / 90.
		if(pathFindAbility.target != null && ((animal as Bot).mustLookOnTarget && pathFindAbility.TargetReached || (transform.position.XZ () - pathFindAbility.target.position.XZ ()).magnitude<1))
		{
			Vector3 dir = pathFindAbility.target.position - transform.position;
			
			if(dir.magnitude > 0)
			{
				Quaternion rotation = Quaternion.LookRotation(dir, Vector3.up);
				
				animal.animalTransform.rotation = Quaternion.Lerp(animal.animalTransform.rotation, rotation, refreshTime * rotateSpeed/90);
			}
		}
	}
}
