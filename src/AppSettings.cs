using UnityEngine;

/// <summary>Application-wide settings set by the scene or its data, such as the privacy policy address.</summary>
public class AppSettings : MonoBehaviour
{
    [System.Serializable]
    public struct SettingsStruct
    {
        public string policy;
    }

    static AppSettings instance;

    public static AppSettings Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<AppSettings>();
                if (instance == null)
                    instance = new GameObject("AppSettings").AddComponent<AppSettings>();
            }
            return instance;
        }
    }

    public SettingsStruct Struct = new SettingsStruct { policy = "about:blank" };
}
