using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A trigger on a child of the animal: keeps the objects inside it and tells its item checkers when they come and go.
/// </summary>
public class PlayerTriggerCollider : MonoBehaviour
{
    [HideInInspector] public List<GameObject> collidedObjects = new List<GameObject>();
    readonly List<IItemChecker> checkers = new List<IItemChecker>();

    public void AddItemChecker(IItemChecker checker)
    {
        if (checkers.Contains(checker))
            return;
        checkers.Add(checker);
        // A new checker is told of the objects already inside, as of those that come in later.
        DropGone();
        foreach (var item in collidedObjects.ToArray())
            checker.CheckItem(item);
    }

    public void RemoveItemChecker(IItemChecker checker)
    {
        checkers.Remove(checker);
    }

    public void OnTriggerEnter(Collider other)
    {
        var item = other.gameObject;
        if (collidedObjects.Contains(item))
            return;
        collidedObjects.Add(item);
        foreach (var checker in checkers.ToArray())
            checker.CheckItem(item);
    }

    public void OnTriggerExit(Collider other)
    {
        var item = other.gameObject;
        if (!collidedObjects.Remove(item))
            return;
        foreach (var checker in checkers.ToArray())
            checker.UncheckItem(item);
    }

    /// <summary>Checks every object inside again, for checkers whose verdict may have changed.</summary>
    public void RecheckItems()
    {
        DropGone();
        foreach (var item in collidedObjects.ToArray())
            foreach (var checker in checkers.ToArray())
                checker.CheckItem(item);
    }

    void Update()
    {
        DropGone();
    }

    /// <summary>Destroyed objects are dropped; deactivated ones leave as if they went out.</summary>
    void DropGone()
    {
        for (int i = collidedObjects.Count - 1; i >= 0; i--)
        {
            var item = collidedObjects[i];
            if (item != null && item.activeInHierarchy)
                continue;
            collidedObjects.RemoveAt(i);
            if (item != null)
                foreach (var checker in checkers.ToArray())
                    checker.UncheckItem(item);
        }
    }
}
