/*
 * Opens the policy URL, read from shared app settings, when called.
 */
using UnityEngine;

public class BtnPrivacyPolicy : MonoBehaviour {

 
	public void OpenPolicy() {
		 
		string link = AppSettings.Instance.Struct.policy;
		Application.OpenURL(link);
	}
}
