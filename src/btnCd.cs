using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A cooldown on an ability button: the button is not interactable and the image's fill runs down
/// from 1 to 0 until the time is over.
/// </summary>
public class btnCd : MonoBehaviour
{
    /// <summary>Scales every cooldown started on this button.</summary>
    public float CD_multiplier = 1f;
    /// <summary>Cooldown started by each press of the button (0: only SetTimer starts one).</summary>
    public float clickCooldown;
    public Button button;
    public Image cdImage;

    float endTime, length;

    void Awake()
    {
        FindWidgets();
        if (clickCooldown > 0)
            button.onClick.AddListener(() => SetTimer(clickCooldown));
    }

    void FindWidgets()
    {
        if (button == null)
            button = GetComponentInParent<Button>();
        if (cdImage == null)
            cdImage = GetComponent<Image>();
    }

    public void SetTimer(float time)
    {
        FindWidgets();
        length = time * CD_multiplier;
        endTime = Time.time + length;
        Update();
    }

    void Update()
    {
        if (length <= 0)
            return;

        float left = endTime - Time.time;
        if (left > 0)
        {
            button.interactable = false;
            cdImage.fillAmount = left / length;
        }
        else
        {
            length = 0;
            cdImage.fillAmount = 0;
            button.interactable = true;
        }
    }
}
