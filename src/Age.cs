/*
 * A Unity ScriptableObject asset, created from the asset menu, that holds the settings for one age
 * of an animal. These settings are the ability type names to switch off and on, optional
 * replacement materials, an optional water position, an optional capsule collider shape, a uniform
 * scale and a stats multiplier. Read-only properties expose each setting. Both ability lists are
 * handed out as fresh copies, so callers cannot change the asset's own lists.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Age", menuName = "Create new age", order = 1000)]
public class Age : ScriptableObject {
    [SerializeField]
    List<string> abilitiesTypesToDeactivate;
    [SerializeField]
    List<string> abilitiesTypesToActivate = new List<string>();

    [SerializeField]
    Material[] uniqueMaterials;
    [SerializeField]
    bool changeSeaLevel;
    [SerializeField, ConditionalHide("changeSeaLevel", true)]
    Vector3 seaLevel;
    [SerializeField]
    bool changeCapsuleCollider;
    [SerializeField, ConditionalHide("changeCapsuleCollider", true)]
    Vector3 center;
    [SerializeField, ConditionalHide("changeCapsuleCollider", true)]
    float radius;
    [SerializeField, ConditionalHide("changeCapsuleCollider", true)]
    float height;
    [SerializeField, ConditionalHide("changeCapsuleCollider", true)]
    Axes direction;

    /// <summary>
    /// Applied uniformly, so a scale of 1.5 sets the animal's localScale to (1.5, 1.5, 1.5).
    /// </summary>
    [SerializeField]
    float scale = 1;
    [Header("Множитель статов настраивается для каждого проекта отдельно! См. код")]
    [SerializeField]
    float statsMultiplier = 1;

    public float Scale {
        get { return scale; }
    }

    public List<string> AbilitiesTypesToDeactivate {
        //nobody needs to .Add() o.O
        get { return new List<string>(abilitiesTypesToDeactivate); }
    }

    /// <summary>
    /// A fresh copy of the activate list, as AbilitiesTypesToDeactivate is of its own.
    /// </summary>
    public List<string> AbilitiesTypesToActivate {
        get { return new List<string>(abilitiesTypesToActivate); }
    }

    public float StatsMultiplier {
        get { return statsMultiplier; }
    }

    /// <summary>
    /// Returned as the asset's own array. A null or empty array means the animal keeps its
    /// customizable materials.
    /// </summary>
    public Material[] UniqueMaterials {
        get { return uniqueMaterials; }
    }

    public bool ChangeSeaLevel {
        get { return changeSeaLevel; }
    }

    public Vector3 SeaLevel {
        get { return seaLevel; }
    }

    public bool ChangeCapsuleCollider {
        get { return changeCapsuleCollider; }
    }

    public Vector3 Center {
        get { return center; }
    }

    public float Radius {
        get { return radius; }
    }

    public float Height {
        get { return height; }
    }

    public Axes Direction {
        get { return direction; }
    }
}
