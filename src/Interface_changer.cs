/*
 * Switches the UI between layouts. A single InterfaceChanger instance turns on the start objects
 * of the entry whose interfaceName matches interfaceType, turns off the start objects of all other
 * entries, and points each ability of the chosen layout at that layout's stat bar. In the editor
 * the same switch is shown on every validation unless the type is Any.
 */
using System.Collections.Generic;
using UnityEngine;

public class InterfaceChanger : MonoBehaviour
{
    public InterfaceTypes interfaceType;
    public InterfaceElements[] interfaces;

    private void OnValidate()
    {
        for (int i = 0; i < interfaces.Length; i++)
        {
            // Gives each array entry a readable label in the inspector.
            interfaces[i].name = interfaces[i].interfaceName.ToString();
        }

        if (interfaceType != InterfaceTypes.Any)
            Init();
    }

    private void Awake()
    {
        // The first instance becomes the shared one; any later copy destroys its whole GameObject.
        if (Instance == null)
        {
            Instance = this;

            // Any is not a real layout, so it falls back to Classic before Init.
            if (interfaceType == InterfaceTypes.Any)
                interfaceType = InterfaceTypes.Classic;
            Init();
        }
        else
            Destroy(gameObject);
    }

    public static InterfaceChanger Instance { get; private set; }

    void Init()
    {
        // Entries are matched by interfaceName, so two entries with the same type would both be
        // turned on.
        for (int i = 0; i < interfaces.Length; i++)
        {
            if (interfaces[i].interfaceName == interfaceType)
                interfaces[i].SetElementsActive(true);
            else
                interfaces[i].SetElementsActive(false);
        }
    }
}
[System.Serializable]
public class InterfaceElements
{
    [HideInInspector]
    public string name;
    public InterfaceTypes interfaceName;
    [Header("Game objects:")]
    public List<GameObject> GameElements;
    public List<GameObject> StartGameObjects;
    public List<BarAbility> abilities;

    /// <summary>
    /// Only StartGameObjects are toggled here; null entries are skipped.
    /// </summary>
    public void SetElementsActive(bool isActive)
    {
        foreach (var item in StartGameObjects)
        {
            if (item)
                item.SetActive(isActive);
        }

        // Bars are rebound only when the layout turns on, so stat updates go to the bars of the
        // visible layout.
        if (isActive && abilities.Count > 0)
        {
            foreach (var item in abilities)
            {
                if (item.bar != null && item.ability != null)
                    item.ability.statBar = item.bar;
            }
        }
    }
}
