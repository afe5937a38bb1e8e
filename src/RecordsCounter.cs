/*
 * Counts run statistics in a scene object. Each frame it adds the player's travelled distance to a
 * meter total, then pushes meters, kills and allies to the UI.
 */
using UnityEngine;

public class RecordsCounter : MonoBehaviour
{
    static RecordsCounter instance;
    public static RecordsCounter Instance
    {
        get
        {
            if (instance == null)
            {
                // The found object is cached; FindObjectOfType returns null when none exists in
                // the scene.
                instance = FindObjectOfType<RecordsCounter>();
            }

            return instance;
        }
    }

    public float meters;
    public int killedAnimals;
    public float killedReward;
    public int allies;
    public int spawnedAnimals;
    private Vector3 prevPlayerPos;
    private void Start()
    {
        meters = 0f;
        killedAnimals = 0;
        allies = 0;
        // Seeding the previous position makes the first frame's delta zero.
        prevPlayerPos = Player.Instance.transform.position;
    }
    void Update()
    {
        // This sums path length, not displacement: moving 3 m out and 3 m back adds 6.
        float delta = Vector3.Distance(Player.Instance.transform.position, prevPlayerPos);
        meters += delta;

        prevPlayerPos = Player.Instance.transform.position;
        // The cast truncates, so 12.9 meters shows as 12.
        UIController.Instance.UpdateRecords((int)meters, killedAnimals, allies);
    }
}
