using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a level out of MaxValue as the fill of an image.
/// </summary>
public class LevelBar : MonoBehaviour
{
    public Image fillImage;
    private int fill, maxValue;

    public int Fill
    {
        get { return fill; }
        set { fill = value; Redraw(); }
    }

    public int MaxValue
    {
        get { return maxValue; }
        set { maxValue = value; Redraw(); }
    }

    private void Redraw()
    {
        if (fillImage != null)
            fillImage.fillAmount = maxValue > 0 ? (float)fill / maxValue : 0f;
    }
}
