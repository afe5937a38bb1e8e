using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the game screen's widgets: the full-screen fade, the action progress bar, the control
/// buttons, the mission line and the records. Runs on unscaled time, so it works while the game is paused.
/// </summary>
public class UIController : MonoBehaviour
{
    static UIController instance;

    public static UIController Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<UIController>();
            return instance;
        }
    }

    [Header("Fade")]
    public Image fadeImage;
    [Header("Progress")]
    public GameObject progressPanel;
    public Image progressIcon;
    public Image progressFill;
    public Text progressText;
    [Header("Controls")]
    public GameObject controlButtons;
    [Header("Mission")]
    public Text taskNameText;
    public Text taskProgressText;
    [Header("Records")]
    public Text metersText;
    public Text killedText;
    public Text alliesText;

    Color fadeFrom, fadeTarget;
    float fadeStart, fadeTime = -1f;
    float barFrom, barTo, barStart, barTime = -1f;
    bool barHide;
    float progressHideTime;

    void Awake()
    {
        if (instance == null)
            instance = this;
    }

    void Update()
    {
        float now = Time.unscaledTime;
        if (fadeTime >= 0)
        {
            float k = fadeTime > 0 ? Mathf.Clamp01((now - fadeStart) / fadeTime) : 1f;
            fadeImage.color = Color.Lerp(fadeFrom, fadeTarget, k);
            if (k >= 1)
                fadeTime = -1f;
        }

        if (barTime >= 0)
        {
            float k = barTime > 0 ? Mathf.Clamp01((now - barStart) / barTime) : 1f;
            SetFill(Mathf.Lerp(barFrom, barTo, k), true);
            if (k >= 1)
            {
                barTime = -1f;
                progressHideTime = barHide ? now : float.PositiveInfinity;
            }
        }
        else if (progressPanel.activeSelf && now >= progressHideTime)
        {
            progressPanel.SetActive(false);
        }
    }

    /// <summary>Fades the screen image from its current colour to the given one over time seconds.</summary>
    public void FadeTo(Color color, float time)
    {
        fadeFrom = fadeImage.color;
        fadeTarget = color;
        fadeStart = Time.unscaledTime;
        fadeTime = Mathf.Max(0, time);
    }

    public void SetControlButtons(bool active)
    {
        controlButtons.SetActive(active);
    }

    /// <summary>Shows the progress (0..1) with the action's icon; it hides showTime seconds after the last call.</summary>
    public void ShowProgress(Sprite icon, float progress, float showTime = 0.5f, bool showPercent = true)
    {
        barTime = -1f;
        progressIcon.sprite = icon;
        SetFill(progress, showPercent);
        progressHideTime = Time.unscaledTime + showTime;
    }

    /// <summary>Fills the bar from one value to another over time seconds; hide removes it at the end.</summary>
    public void ShowProgressBar(Sprite icon, float from, float to, float time, bool hide)
    {
        progressIcon.sprite = icon;
        barFrom = from;
        barTo = to;
        barStart = Time.unscaledTime;
        barTime = Mathf.Max(0, time);
        barHide = hide;
        SetFill(from, true);
    }

    /// <summary>Stops a running bar and starts the progress again at the given value.</summary>
    public void ResetProgressBar(Sprite icon, float progress)
    {
        ShowProgress(icon, progress);
    }

    void SetFill(float progress, bool showPercent)
    {
        progressPanel.SetActive(true);
        progressFill.fillAmount = progress;
        progressText.text = showPercent ? Mathf.RoundToInt(Mathf.Clamp01(progress) * 100) + "%" : "";
    }

    /// <summary>Shows the current task's name and its progress ("2/5").</summary>
    public void SetProgress(string taskName, string progress)
    {
        taskNameText.text = taskName;
        taskProgressText.text = progress;
    }

    public void UpdateRecords(int meters, int killedAnimals, int allies)
    {
        metersText.text = meters.ToString();
        killedText.text = killedAnimals.ToString();
        alliesText.text = allies.ToString();
    }
}
