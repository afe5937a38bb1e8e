using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Something an animal can eat or carry. Eating only advances progress; EatAbility applies the restore values.
/// </summary>
public class Food : MonoBehaviour
{
    public event Action<Food> Destroyed;

    public FoodType foodType;
    public float healthRestore = 15, satietyRestore = 15;
    public bool percentRestore, isSpecial, isBag;
    public float size = 1;
    public Transform grabPosition;
    public List<Animator> animators = new List<Animator>();

    /// <summary>Eaten share, 0 to 1.</summary>
    public float progress { get; private set; }

    /// <summary>The object's Food when it can be eaten, else null.</summary>
    public static Food Check(GameObject item)
    {
        var food = item.GetComponent<Food>();
        return food != null && food.foodType != FoodType.Uneatable ? food : null;
    }

    /// <summary>Eats up to amount of the whole; returns the share eaten this step. The finished food tells the eater and goes.</summary>
    public float Eat(EatAbility eater, float amount)
    {
        if (progress >= 1)
            return 0;
        float before = progress;
        progress = Mathf.Min(1, progress + amount);
        if (progress >= 1)
        {
            eater.Ate(this);
            Destroy(gameObject);
        }
        return progress - before;
    }

    /// <summary>Applies the preset of the food type: special food counts as special, uneatable food restores nothing.</summary>
    public void UpdateStats()
    {
        isSpecial = foodType == FoodType.Spetial;
        if (foodType == FoodType.Uneatable)
            healthRestore = satietyRestore = 0;
    }

    /// <summary>Held food: colliders as triggers and no physics; dropped food: solid and falling.</summary>
    public void SetTrigger(bool isTrigger, bool usePhysics)
    {
        foreach (var col in GetComponents<Collider>())
            if (!(col is CharacterController))
                col.isTrigger = isTrigger;
        var rb = GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.isKinematic = !usePhysics;
            rb.useGravity = usePhysics;
        }
    }

    void OnDestroy()
    {
        Destroyed?.Invoke(this);
    }
}
