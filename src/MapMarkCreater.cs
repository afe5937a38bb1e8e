/*
 * On Start, registers this object with the legend controller so that its mark sits 5 units below
 * the map camera height. When either controller instance is missing, it instead spawns a local
 * mark from the shared prefab and colours it magenta.
 */
using UnityEngine;

public class MapMarkCreater : MonoBehaviour
{
    public LegendPointType ObjectType;
    void Start()
    {
        if ((MapLegendController.Instance != null)&&(MapController.Instance != null))
        {
            MapLegendController.Instance.CreateMapMark(ObjectType, this.transform, MapController.Instance.cameraHeight - 5);
        }
        else
        {
            GameObject mapMark = GamePrefabs.Prefabs.mapMark;
            // This branch also runs when MapController.Instance is null; the mark then stays at
            // this object's own height.
            GameObject localMapMark = Instantiate(mapMark, MapController.Instance != null ? transform.position.XZ(MapController.Instance.cameraHeight) : transform.position, mapMark.transform.rotation);
            // Parenting the mark to this object makes it follow the object as it moves.
            localMapMark.transform.SetParent(this.transform);

            Renderer mapMarkMesh = localMapMark.GetComponentInChildren<Renderer>();
            Material mapMarkMat = mapMarkMesh.material;
            mapMarkMat.color = Color.magenta;
        }
    }
}
