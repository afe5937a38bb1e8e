/*
 * Shows one variant by activating only the selected entry and hiding the rest. Skins, when
 * present, take precedence over gameObjects: the object of each skin's first animator is toggled,
 * and the animal's animator list is replaced with the selected skin's animators so animation calls
 * reach the visible model.
 */
using System.Collections.Generic;
using UnityEngine;

[Prefix("Смена модели","Работает с GameObject или Animator")]
public class CustomizeModelAbility:CustomizeAbillity {
    public List<Skin> skins=new List<Skin>();
    public List<GameObject> gameObjects=new List<GameObject>();

    GrabAbility grabAbility;

    public override void AbilityAwake() {
        base.AbilityAwake();

        if (skins.Count>0) {
            totalObjects=skins.Count;
        }
        else if (gameObjects.Count>0) {
            totalObjects=gameObjects.Count;
        }

        grabAbility=GetAbility<GrabAbility>();
    }

    protected override void Set(bool ignoreAnalytics=false) {
        if (skins.Count>0) {
            for (int i=0; i<skins.Count; i++) {
                skins[i].animators[0].gameObject.SetActive(i==selected);
            }
            // A new list is built, so later edits to animal.animators leave the skin's own list
            // unchanged.
            animal.animators=new List<Animator>(
                    skins[selected].animators
            );
        }
        else {
            for (int i=0; i<gameObjects.Count; i++) {
                gameObjects[i].SetActive(i==selected);
            }
        }
    }

    public override void UpdateAnalyticsParams(AnalyticsPack.EventsAnimal events) {
        base.UpdateAnalyticsParams(events);
        events.skin=selected+1;
    }

    [System.Serializable]
    public class Skin {
        public List<Animator> animators;
    }
}
