/*
 * Builds the map legend for the current interface type and places map marks over tracked objects
 * in the world. Awake picks the MapPanel whose interfaceType matches the InterfaceChanger's, shows
 * only matching panels and fills the chosen panel with one entry per LegendPoint. HasType and
 * CreateMapMark both read that chosen panel, so Awake must have found one before either is called.
 * CreateMapMark styles each new mark from the first LegendPoint of the same type and records it in
 * mapObjectsList. When the target has an animal with Health, it also subscribes DeleteMapMark to
 * that animal's death so the record is dropped then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MapLegendController : MonoBehaviour
{
    static MapLegendController instance;
    /// <summary>
    /// The controller is found with FindObjectOfType on first access and cached. If the scene has
    /// none, this returns null and the search runs again on every access.
    /// </summary>
    public static MapLegendController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<MapLegendController>();
            }
            return instance;
        }
    }

    public InterfaceChanger interfaceChanger;
    public List<MapPanel> LegendPanels;
    InterfaceTypes interfaceType;
    MapPanel currentMapPanel;

    [Serializable]
    public struct LegendPoint
    {
        public LegendPointType pointType;
        public Sprite pointSprite;
        public Color pointColor;
        public string pointDescription;
    }

    [Serializable]
    public class MapPanel
    {
        public GameObject legendPanel;
        public InterfaceTypes interfaceType;
        public LegendPoint[] mapMarks;
        public GameObject templateLegendPoint;
        public GameObject MapMarkTemplate;
    }

    [Serializable]
    public class MapObject
    {
        public Animal objectAnimal;
        public Transform mapMark;
        public Transform mapObjectTransform;
        public LegendPointType objectType;
        public bool isPlayer;
    }

    List<MapObject> mapObjectsList = new List<MapObject>();

    public Transform MapMarksContainer;

    void Awake()
    {
        // The shared InterfaceChanger is used only when none was assigned in the inspector.
        if ((interfaceChanger == null) && (InterfaceChanger.Instance != null))
        {
            interfaceChanger = InterfaceChanger.Instance;
        }

        if ((interfaceChanger != null) && (LegendPanels.Count > 0))
        {
            interfaceType = interfaceChanger.interfaceType;
            foreach (MapPanel panel in LegendPanels)
            {
                // Null entries are skipped. Every panel with a matching type is shown, but if
                // several match, the last one becomes currentMapPanel.
                if (panel == null) continue;

                bool isCurrentPanel = (panel.interfaceType == interfaceType);
                panel.legendPanel.SetActive(isCurrentPanel);
                if (isCurrentPanel)
                {
                    currentMapPanel = panel;
                }
            }
            // With no matching panel, no legend is built and currentMapPanel stays null.
            if (currentMapPanel != null)
            {
                CreateLegend();
            }
        }
    }

    void CreateLegend()
    {
        // The template is cloned once per LegendPoint and then hidden, so only the copies show.
        // With an empty mapMarks, nothing is cloned and the template stays visible.
        if ((currentMapPanel.templateLegendPoint != null) && (currentMapPanel.mapMarks.Length > 0))
        {
            Vector3 legendScale = Vector3.one;
            for (int i = 0; i < (currentMapPanel.mapMarks.Length); i++)
            {
                GameObject newLegendPoint = Instantiate(currentMapPanel.templateLegendPoint);

                Image newPointImage = newLegendPoint.GetComponentInChildren<Image>();
                if (newPointImage)
                {
                    // A sprite takes priority: when one is set, pointColor is not applied and the
                    // image keeps the template's colour.
                    if (currentMapPanel.mapMarks[i].pointSprite != null)
                    {
                        newPointImage.sprite = currentMapPanel.mapMarks[i].pointSprite;
                    }
                    else
                    {
                        newPointImage.color = currentMapPanel.mapMarks[i].pointColor;
                    }
                }

                Text newPointText = newLegendPoint.GetComponentInChildren<Text>();
                if (newPointText)
                {
                    // For example, a description of "Water" gives the text " - Water".
                    newPointText.text = " - " + currentMapPanel.mapMarks[i].pointDescription;
                }

                newLegendPoint.transform.SetParent(currentMapPanel.legendPanel.transform);
                // SetParent keeps the world transform by default, which can change the local scale
                // under a scaled canvas; resetting it to one keeps every entry at the template's
                // own size.
                newLegendPoint.transform.localScale = legendScale;
            }

            currentMapPanel.templateLegendPoint.SetActive(false);
        }
    }

    public bool HasType(LegendPointType pointType)
    {
        // This is a linear scan of the current panel's marks, returning true as soon as any
        // LegendPoint has the requested type.
        for (int pointCounter = 0; pointCounter < (currentMapPanel.mapMarks.Length); pointCounter++)
        {
            if (currentMapPanel.mapMarks[pointCounter].pointType == pointType)
            {
                return true;
            }
        }
        return false;
    }

    public void CreateMapMark(LegendPointType pointType, Transform targetPos, float height = 100)
    {
        if ((currentMapPanel.MapMarkTemplate != null) && (targetPos != null))
        {
            Vector3 mapMarkPos;
            // The target's own y is dropped. For example, a target at (10, 3, -4) with height 100
            // gives a mark at (10, 100, -4).
            mapMarkPos = new Vector3(targetPos.position.x, 0, targetPos.position.z);
            GameObject newMapMark = Instantiate(currentMapPanel.MapMarkTemplate, mapMarkPos + new Vector3(0, height, 0), Quaternion.identity);
            if (MapMarksContainer != null)
            {
                newMapMark.transform.SetParent(MapMarksContainer);
            }

            MapObject newMapObject = new MapObject();
            newMapObject.mapMark = newMapMark.transform;
            newMapObject.mapObjectTransform = targetPos;
            newMapObject.objectType = pointType;

            SpriteRenderer newMarkSprite = newMapMark.GetComponentInChildren<SpriteRenderer>();
            MeshRenderer newMarkMesh = newMapMark.GetComponentInChildren<MeshRenderer>();
            // Only the first LegendPoint with the requested type is used. A SpriteRenderer is
            // preferred over a MeshRenderer, and a mesh only receives the colour. If no type
            // matches, the mark keeps the template's look.
            if ((newMarkSprite != null) || (newMarkMesh != null))
            {
                if (currentMapPanel.mapMarks.Length > 0)
                {
                    for (int pointCounter = 0; pointCounter < (currentMapPanel.mapMarks.Length); pointCounter++)
                    {
                        if (currentMapPanel.mapMarks[pointCounter].pointType == pointType)
                        {
                            if (newMarkSprite != null)
                            {
                                if (currentMapPanel.mapMarks[pointCounter].pointSprite != null)
                                {
                                    newMarkSprite.sprite = currentMapPanel.mapMarks[pointCounter].pointSprite;
                                }
                                else
                                {
                                    newMarkSprite.color = currentMapPanel.mapMarks[pointCounter].pointColor;
                                }
                            }
                            else if (newMarkMesh != null)
                            {
                                // Reading Renderer.material gives this renderer its own material
                                // instance, so recolouring does not affect other marks that share
                                // the template material.
                                newMarkMesh.material.color = currentMapPanel.mapMarks[pointCounter].pointColor;
                            }
                            break;
                        }
                    }
                }
            }

            // Passing true also finds an Animal on inactive children.
            Animal objectAnimal = targetPos.GetComponentInChildren<Animal>(true);
            if (objectAnimal != null)
            {
                // isPlayer is fixed when the mark is created, by comparing against Player.Instance
                // at that moment.
                newMapObject.isPlayer = (objectAnimal == Player.Instance);
                newMapObject.objectAnimal = objectAnimal;
                objectAnimal.mapMark = newMapMark;

                Health animalHealth = objectAnimal.GetAbility<Health>();
                if (animalHealth != null)
                {
                    // DeleteMapMark undoes this subscription when the death fires.
                    animalHealth.Death += DeleteMapMark;
                }
            }

            mapObjectsList.Add(newMapObject);
        }
    }

    public void DeleteMapMark(Health objectAnimalHealth, string source)
    {
        if (objectAnimalHealth != null)
        {
            // Unsubscribing first means a later Death event from the same Health does not run this
            // again.
            objectAnimalHealth.Death -= DeleteMapMark;

            Animal objectAnimal = objectAnimalHealth.animal;
            if (objectAnimal != null)
            {
                // Only the first record for the animal is removed. The break right after Remove
                // ends the foreach before the changed list is enumerated again.
                foreach (MapObject mapObject in mapObjectsList)
                {
                    if ((mapObject.objectAnimal != null)&&(mapObject.objectAnimal.Equals(objectAnimal)))
                    {
                        mapObjectsList.Remove(mapObject);
                        break;
                    }
                }
            }
        }
    }

}
