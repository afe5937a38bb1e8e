using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A stat's bar on the screen: setting fillAmount moves the image's fill there smoothly, FillRaw sets it at once.
/// </summary>
public class StatBar : MonoBehaviour
{
    public Image image;
    /// <summary>Fill change per second while moving to the set amount.</summary>
    public float speed = 2f;

    float target = 1f;

    public float fillAmount
    {
        get => target;
        set => target = Mathf.Clamp01(value);
    }

    void Awake()
    {
        if (image == null)
            image = GetComponent<Image>();
    }

    void Update()
    {
        image.fillAmount = Mathf.MoveTowards(image.fillAmount, target, speed * Time.deltaTime);
    }

    public void FillRaw(float amount)
    {
        target = Mathf.Clamp01(amount);
        image.fillAmount = target;
    }
}
