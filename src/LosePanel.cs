/*
 * Hides the reward button at Start when missions mode is on and hideInMissionmode is set.
 */
using UnityEngine;

public class LosePanel : MonoBehaviour {
    public GameObject rewardButton;
    public bool hideInMissionmode = true;
    
    void Start () {
	    if (PlayerPrefs.GetInt("MissionsMode") == 1 && hideInMissionmode) {
		    this.rewardButton.SetActive(false);
	    }
	}
}
