/*
 * Tracks an animal's children and saves their state in PlayerPrefs under "childsCount",
 * "grownChildsCount" and "grownChild_<index>", then respawns them on start. Young children come in
 * through MakeChildAbility's ChildBorn event. They leave childs either by dying or through
 * GrowChilds, which ages them, moves them into grownChilds and saves their positions. Grown
 * children leave grownChilds when they become an ally or through RemoveGrownChild, and the list is
 * saved again each time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static MissionsController;
using fXoDm9202VIE8131cXent1659aFunttG;

[Prefix("Родитель", null, PrefixAttribute.PrefixType.Show), RequiredAbility(typeof(MakeChildAbility), typeof(GetAllysAbility))]
public class ParentAbility : Ability {

    public Age growUpAge;
    public List<ChildAbility> childs;
    public List<GrownChild> grownChilds;

    private MakeChildAbility makeChildAbility;
    private GetAllysAbility getAllysAbility;

    public override void AbilityStart()
    {
        base.AbilityStart();
        makeChildAbility = GetAbility<MakeChildAbility>();
        getAllysAbility = GetAbility<GetAllysAbility>();
        childs = new List<ChildAbility>();
        grownChilds = new List<GrownChild>();

        // Young children load first. LoadChilds ends in StartGrowUp, which makes them allies and
        // empties childs.
        LoadChilds();
        LoadGrownsChilds();

        makeChildAbility.ChildBorn += OnChildBorn;
    }

    void LoadChilds()
    {
        // GetInt returns 0 for a missing key, so a first run spawns no children.
        int childsCount = PlayerPrefs.GetInt("childsCount");
        for (int i = 0; i < childsCount; i++)
        {
            ChildAbility child = SpawnChild();
            childs.Add(child);
            // Чтобы дети не появлялись в одной точке
            child.animal.animalTransform.position = child.animal.animalTransform.position.RandomizeXZ(1f);
        }

        // ForceStart runs only after every child has been spawned and placed.
        foreach (ChildAbility child in childs)
        {
            child.ForceStart();
        }

        if (childs.Count > 0)
        {
            StartGrowUp();
        }
    }

    public void LoadGrownsChilds()
    {
        int grownChildsCount = PlayerPrefs.GetInt("grownChildsCount");
        for (int i = 0; i < grownChildsCount; i++)
        {
            string stringPosition = PlayerPrefs.GetString("grownChild_" + i);
            // The text parsed here is what SaveGrownChilds wrote with Vector3.ToString.
            Vector3 position = VectorExtensions.Vector3FromString(stringPosition);

            ChildAbility child = SpawnChild();
            child.ForceStart();
            // The child is aged at once. Its position is set after ForceStart, so the saved point
            // replaces the random spawn offset.
            child.GetAbility<AgeAbility>().Set(growUpAge, false);
            child.animal.animalTransform.position = position;

            GrownChild grownChild = new GrownChild(child, position);
            grownChilds.Add(grownChild);
            child.GetAbility<AllyAbility>().BecameAlly += OnChildBecomeAlly;
        }
    }

    public void OnChildBorn(ChildAbility child)
    {
        childs.Add(child);
        // The count is saved on every birth so that a reload spawns the same number of children.
        PlayerPrefs.SetInt("childsCount", childs.Count);

        Health childHealth = child.GetAbility<Health>();
        childHealth.Death += OnChildDies;
    }

    public void OnChildDies(Health health, string source)
    {
        ChildAbility child = health.GetAbility<ChildAbility>();
        if (child)
        {
            makeChildAbility.RemoveDeactivator(child);
            childs.Remove(child);
            PlayerPrefs.SetInt("childsCount", childs.Count);
        }

        // The message appears only when the last child died and the death source is exactly
        // "starving".
        if ((childs.Count == 0) && (source.Equals("starving")))
        {
            GameManager.Instance.ShowInfo("All your kids starved!");
            makeChildAbility.RemoveDeactivator(makeChildAbility);
        }
    }

    public void GrowChilds()
    {
        // Each GrowChild call removes its child from childs, so the loop always takes index 0.
        // Mission progress counts once per call, whatever the number of children, including none.
        while (childs.Count > 0)
        {
            GrowChild(childs[0]);
        }
        Mission.Progress(TaskType.GrowAChild, 1);

        if (getAllysAbility != null)
        {
            getAllysAbility.triggerCollider.RecheckItems();
        }
        makeChildAbility.RemoveDeactivator(makeChildAbility);
    }

    void GrowChild(ChildAbility grownChild)
    {
        AgeAbility childAge = grownChild.GetAbility<AgeAbility>();
        childAge.Set(growUpAge, false);
        childs.Remove(grownChild);
        PlayerPrefs.SetInt("childsCount", childs.Count);
        grownChild.GetAbility<Health>().Death -= OnChildDies;

        // The position is captured at the moment of growing up, and this snapshot is what gets
        // saved.
        GrownChild newGrownChild = new GrownChild(grownChild, grownChild.animal.animalTransform.position);

        Instantiate(GamePrefabs.Prefabs.childGrowUpParticles, grownChild.transform.position, GamePrefabs.Prefabs.childGrowUpParticles.transform.rotation);

        grownChilds.Add(newGrownChild);

        AllyAbility childAlly = grownChild.GetAbility<AllyAbility>();
        if (childAlly != null)
        {
            childAlly.BecameAlly += OnChildBecomeAlly;
        }
        makeChildAbility.RemoveDeactivator(grownChild);
        SaveGrownChilds();
    }

    public void OnChildBecomeAlly(AllyAbility ally)
    {
        ally.BecameAlly -= OnChildBecomeAlly;
        // Entries are matched by animal, and every entry for that animal is removed.
        grownChilds.RemoveAll(o => o.child.animal == ally.animal);
        SaveGrownChilds();
    }

    void SaveGrownChilds()
    {
        PlayerPrefs.SetInt("grownChildsCount", grownChilds.Count);
        // Keys at indices at or above the new count are left in place, but the loader reads only
        // up to grownChildsCount.
        for (int i = 0; i < grownChilds.Count; i++)
        {
            PlayerPrefs.SetString("grownChild_" + i, grownChilds[i].position.ToString());
        }
    }

    public void RemoveGrownChild(ChildAbility grownChild)
    {
        // Only the first entry for this child is removed.
        for (int i = 0; i < grownChilds.Count; i++)
        {
            if (grownChilds[i].child == grownChild)
            {
                grownChilds.RemoveAt(i);
                break;
            }
        }

        PlayerPrefs.SetInt("grownChildsCount", grownChilds.Count);
        for (int i = 0; i < grownChilds.Count; i++)
        {
            PlayerPrefs.SetString("grownChild_" + i, grownChilds[i].position.ToString());
        }
    }

    public void StartGrowUp()
    {
        foreach (ChildAbility child in childs)
        {
            AllyAbility childAlly = child.GetAbility<AllyAbility>();

            if (childAlly != null)
            {
                // Children already in grownChilds are skipped, so only young ones become allies
                // here.
                if (!grownChilds.Exists(o => o.child == child))
                {
                    childAlly.SetAlly(animal);
                    getAllysAbility.allies.Add(childAlly);
                }
            }
        }

        childs.Clear();
    }

    ChildAbility SpawnChild()
    {
        // Отбираем только детей, чтобы случайно не заспавнить взрослого.
        Bot childBot = GamePrefabs.Prefabs.allies.Where(b => b.GetComponentInChildren<ChildAbility>() != null).ToArray().RandomItem();
        // The child appears near the parent, offset by RandomizeXZ and raised 0.1 units.
        Animal child = (Instantiate(childBot, this.animal.animalTransform.position.RandomizeXZ(1f) + 0.1f * Vector3.up, Quaternion.identity));
        ChildAbility childAbility = child.GetAbility<ChildAbility>();
        // The parent link is set before returning, so callers can ForceStart the child straight
        // away.
        childAbility.parent = this;
        return childAbility;
    }

    public class GrownChild
    {
        public ChildAbility child;
        public Vector3 position;
        public GrownChild(ChildAbility _child, Vector3 _position)
        {
            child = _child;
            position = _position;
        }
    }
}
