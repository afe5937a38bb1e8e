/*
 * Applies a skin by assigning its material array to every mesh renderer under RootForFind or the
 * animal, and restoring each renderer's layer recorded at awake. SetTempMaterial swaps in one
 * material and a layer, and SetSelectedMaterial returns to the chosen skin. With no skins
 * configured, the first renderer's current materials become the only skin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Prefix("Замена скина")]
public class CustomizeMaterialAbility:CustomizeAbillity {
    public Transform RootForFind;

    [HideInInspector] public Renderer[] renderers;
    public Skin[] skins;

    List<int> renderersLayers;

    public override void AbilityAwake() {
        base.AbilityAwake();

        if (RootForFind) {
            // Only skinned and plain mesh renderers are kept, and the true argument also collects
            // inactive children.
            renderers=RootForFind.GetComponentsInChildren<Renderer>(true)
                .Where(o=>o as SkinnedMeshRenderer || o as MeshRenderer).ToArray();
        }
        else {

            renderers=animal.GetComponentsInChildren<Renderer>(true)
                .Where(o=>o as SkinnedMeshRenderer || o as MeshRenderer).ToArray();
        }

        totalObjects=skins.Length;
        CheckSkins();

        // Original layers are recorded here so Set can undo the layer changed by SetTempMaterial.
        renderersLayers=new List<int>();
        foreach (var r in renderers) {
            if (r) {
                renderersLayers.Add(r.gameObject.layer);
            }
        }
    }

    protected override void Set(bool ignoreAnalytics=false) {
        // When renderers have not been collected yet, awake runs first to build them and the layer
        // list.
        if (renderers==null) {
            AbilityAwake();
        }
        for (int i=0; i<renderers.Length; i++) {
            if (renderers[i]) {
                renderers[i].sharedMaterials=skins[selected].materials;
                renderers[i].gameObject.layer=renderersLayers[i];
            }
        }
    }

    public void SetSelectedMaterial() {
        Set();
    }

    public void SetTempMaterial(Material material,LayerMask layerMask) {

        var materials=new[]{material};

        CheckSkins();

        foreach (var r in renderers) {
            if (r) {
                r.sharedMaterials=materials;
                // Mathf.Log with base 2 gives the bit index of a mask with one bit set, e.g. mask
                // 256 gives layer 8.
                r.gameObject.layer=(int) Mathf.Log(layerMask,2); // convert LayerMask to layer
            }
        }
    }

    void CheckSkins() {
        if (skins==null || skins.Length==0) {
            if (renderers!=null && renderers.Length>0 && renderers[0]!=null)
                skins=new[]{
                new Skin { materials=renderers[0].sharedMaterials}
            };
        }
    }

    [Serializable]
    public class Skin {
        public Material[] materials;
    }
    public override void UpdateAnalyticsParams(AnalyticsPack.EventsAnimal events) {
        base.UpdateAnalyticsParams(events);
        events.skin=selected+1;
    }
}
