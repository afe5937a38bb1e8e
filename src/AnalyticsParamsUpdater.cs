/*
 * One-shot setup: on the player's object it subscribes every player ability to
 * EventsAnimal.UpdateAllParams and then removes itself. On any other object it removes itself at
 * once.
 */
using UnityEngine;
using AnalyticsPack;

public class AnalyticsParamsUpdater : MonoBehaviour
{
    void Start()
    {
        if (Player.Instance != null && Player.Instance != GetComponent<Player>())
        {
            Destroy(this);
            return;
        }

        foreach (var ability in GetComponent<Player>().abilities)
        {
            EventsAnimal.UpdateAllParams += ability.UpdateAnalyticsParams;
        }
        Debug.Log(gameObject.name + " подписался на обновление параметров аналитики. " + gameObject.transform.GetInstanceID());
        Destroy(this);
    }
}
