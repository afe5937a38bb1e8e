/*
 * Copies the player's chosen customization onto the dead-animal shop item's mannequin once the
 * item reports, through its InitializeEvent, that it has one.
 */
using UnityEngine;

public class DeadAnimalChecker : MonoBehaviour
{
    public CustomizeMaterialAbility playerCustomize;
    public ShopItem deadAnimalItem;

    void Awake()
    {
        if (deadAnimalItem != null)
            deadAnimalItem.InitializeEvent += SetSkin;
    }

    void SetSkin(bool hasMannequin)
    {
        // Nothing happens unless the item has a mannequin with a main customize component and a
        // player customization is set.
        if (playerCustomize != null)
            if (hasMannequin && deadAnimalItem.mannequin != null && deadAnimalItem.mannequin.mainCustomize != null)
                deadAnimalItem.mannequin.mainCustomize.SetCustom(playerCustomize.selected);
    }
}
