using UnityEngine;

/// <summary>Told by a PlayerTriggerCollider when an object enters or leaves it.</summary>
public interface IItemChecker
{
    void CheckItem(GameObject item);
    void UncheckItem(GameObject item);
}
