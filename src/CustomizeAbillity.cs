/*
 * Chooses which of totalObjects variants to show and passes the choice to a subclass's Set.
 * Non-player animals with a negative selection get a random one at start, and SetCustom repeats
 * that check while active.
 */
using UnityEngine;

public abstract class CustomizeAbillity:Ability {
    [Header("Customize")]
    public int selected=-1;
    public int totalObjects;

    public override void AbilityStart() {
        if (selected<0 && !playerAbility) {
            // The integer Random.Range excludes the upper bound, so 4 variants give an index from
            // 0 to 3.
            selected=Random.Range(0,totalObjects);
        }
        base.AbilityStart();
    }

    protected override void OnActivate() {
        base.OnActivate();
        SetCustom(true);
    }

    public void SetCustom(int set) {
        selected=set;
        SetCustom(false);
    }

    /// <summary>
    /// set = -1, if (char activated) - random customize or 
    /// exist customize 
    /// </summary>
    /// <param name="ignoreAnalytics"></param>
    public void SetCustom(bool ignoreAnalytics=false) {
        if (active) {
            if (selected>=totalObjects) {
                selected=0;
            }
            else if (selected<0) {
                selected=Random.Range(0,totalObjects);
            }
            Set(ignoreAnalytics);
        }
    }

    protected virtual void Set(bool ignoreAnalytics=false) {
    }
}
