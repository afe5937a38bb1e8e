/*
 * Asset of shared prefab, effect, camera, UI and layer references, which GamePrefabs hands out
 * through its static Prefabs property; it holds data only.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GamePrefabs", menuName = "Game prefabs")]
public class GamePrefabsSO : ScriptableObject
{
    /// <summary>
    /// Bot prefabs; the attribute lists the abilities tied to this field.
    /// </summary>
    [Prefix("Префабы союзников")]
    [RequiredAbility(typeof(GetAllysAbility), typeof(SpawnAlliesAbility), typeof(MakeChildAbility))]
    public Bot[] allies;
    [Prefix("Партиклы создания детей")]
    [RequiredAbility(typeof(MakeChildAbility))]
    public GameObject makeChildParticles;
    [Prefix("Префаб яйца")]
    [RequiredAbility(typeof(MakeChildAbility))]
    public GameObject egg;
    [Prefix("Партиклы роста детей")]
    public GameObject childGrowUpParticles;
    [Prefix("Использовать кровь")]
    public bool useBlood;
    [Prefix("Партиклы крови")]
    public GameObject[] bloodParticles;
    [Prefix("Метка карты")]
    public GameObject mapMark;
    [Prefix("Камера для магазина")]
    public GameObject mannequinCamera;
    [Prefix("Бар здоровья противников")]
    public Canvas canvasHealthBar;
    [Prefix("Маска для падений объектов")]
    public LayerMask onDeathFallLayerMask;
    public GameObject FoodBag;
}
