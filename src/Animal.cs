using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// An animal: gathers the abilities on its child objects, wakes and starts them, and passes its physics messages on.
/// </summary>
public class Animal : MonoBehaviour
{
    public enum Side { None, Food, Ally, Herbivore, Predator }

    /// <summary>One balance row for one ability, matched by the ability's type name.</summary>
    [Serializable]
    public class CloudAbilitiesData : BaseCloudData
    {
        public float baseLevel, perLevelBonus, regeneration, perLevelRegenerationBonus;
    }

    public Side side;
    public List<Side> animalsToAttack = new List<Side>();
    public List<Animator> animators = new List<Animator>();
    public float size = 1;
    public bool useGravity = true;

    [HideInInspector] public Transform animalTransform;
    [HideInInspector] public CharacterController cc;
    [HideInInspector] public Rigidbody rb;
    [HideInInspector] public GameObject mapMark;
    [HideInInspector] public List<Ability> abilities;
    [HideInInspector] public List<Ability> collisionCheckers;

    public bool currentPlayer => this == Player.Instance;

    float fallSpeed;

    protected virtual void Awake()
    {
        animalTransform = transform;
        cc = GetComponent<CharacterController>();
        rb = GetComponent<Rigidbody>();
        if (animators.Count == 0)
            animators.AddRange(GetComponentsInChildren<Animator>(true));
        abilities = new List<Ability>(GetComponentsInChildren<Ability>(true));
        collisionCheckers = new List<Ability>();
        foreach (var ability in abilities)
            ability.animal = this;
        ApplyCloudData();
        foreach (var ability in abilities)
            ability.AbilityAwake();
    }

    protected virtual void Start()
    {
        // The move switch starts last: every move has started on, so each one it turns off leaves by a paired OnDeactivate.
        foreach (var ability in abilities.OrderBy(a => a is ChangeMoveTypeAbility).ToArray())
            ability.AbilityStart();
    }

    /// <summary>Balance rows come from the sheet named after the animal (without "(Clone)").</summary>
    void ApplyCloudData()
    {
        if (string.IsNullOrEmpty(GameManager.balanceSheetId))
            return;
        var rows = GoogleSheetReader.ReadSheet<CloudAbilitiesData>(GameManager.balanceSheetId, name.Replace("(Clone)", "").Trim());
        if (rows == null)
            return;
        foreach (var ability in abilities)
        {
            var row = Array.Find(rows, r => r != null && r.name == ability.GetType().Name);
            if (row != null)
                ability.ApplyCloudData(row);
        }
    }

    /// <summary>The engine gives a CharacterController no gravity, so the animal applies it while useGravity is set.</summary>
    void FixedUpdate()
    {
        if (rb != null)
            rb.useGravity = useGravity;
        if (cc == null || !cc.enabled || !useGravity)
        {
            fallSpeed = 0;
            return;
        }
        // A grounded controller still moves down a little, so it stays on the ground.
        fallSpeed = (cc.isGrounded ? 0 : fallSpeed) + Physics.gravity.y * Time.fixedDeltaTime;
        cc.Move(Vector3.up * fallSpeed * Time.fixedDeltaTime);
    }

    /// <summary>A map mark kept outside the animal's hierarchy follows it on the map plane.</summary>
    void LateUpdate()
    {
        if (mapMark != null)
            mapMark.transform.position = transform.position.XZ(mapMark.transform.position.y);
    }

    protected virtual void OnDestroy()
    {
        if (mapMark != null)
            Destroy(mapMark);
    }

    public T GetAbility<T>() where T : Ability
    {
        foreach (var ability in abilities)
            if (ability is T found)
                return found;
        return null;
    }

    public Ability GetAbility(Type type)
    {
        return abilities.Find(a => type.IsInstanceOfType(a));
    }

    /// <summary>A fresh list each call, so callers may change it.</summary>
    public List<T> GetAbilities<T>() where T : Ability
    {
        var list = new List<T>();
        foreach (var ability in abilities)
            if (ability is T found)
                list.Add(found);
        return list;
    }

    void OnTriggerEnter(Collider col) { foreach (var c in collisionCheckers.ToArray()) c.AnimalOnTriggerEnter(col); }
    void OnTriggerStay(Collider col) { foreach (var c in collisionCheckers.ToArray()) c.AnimalOnTriggerStay(col); }
    void OnTriggerExit(Collider col) { foreach (var c in collisionCheckers.ToArray()) c.AnimalOnTriggerExit(col); }
    void OnCollisionEnter(Collision col) { foreach (var c in collisionCheckers.ToArray()) c.AnimalOnCollisionEnter(col); }
    void OnCollisionStay(Collision col) { foreach (var c in collisionCheckers.ToArray()) c.AnimalOnCollisionStay(col); }
    void OnCollisionExit(Collision col) { foreach (var c in collisionCheckers.ToArray()) c.AnimalOnCollisionExit(col); }
    void OnControllerColliderHit(ControllerColliderHit hit) { foreach (var c in collisionCheckers.ToArray()) c.AnimalOnControllerColliderHit(hit); }
}
