using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the player's money (saved in PlayerPrefs), shows it, the info line and the win/lose panels.
/// </summary>
public class GameManager : MonoBehaviour
{
    const string MoneyKey = "Money";
    static GameManager instance;

    public static GameManager Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<GameManager>();
            return instance;
        }
    }

    /// <summary>Id of the balance book, from the settings asset of the scene's GameManager.</summary>
    public static string balanceSheetId => Instance != null && Instance.settings != null ? Instance.settings.cloudId : null;

    public GameManagerSettings settings;
    public Text moneyText;
    public Text levelReward;
    public Text infoText;
    public float infoTime = 3f;
    public GameObject winPanel;
    public GameObject losePanel;
    public Transform mapMarksContainer;

    float infoHideTime;

    public bool IsAngryAnimal => settings.isAngryAnimal;

    public int Money
    {
        get => PlayerPrefs.GetInt(MoneyKey);
        private set
        {
            PlayerPrefs.SetInt(MoneyKey, value);
            ShowMoney();
        }
    }

    void Awake()
    {
        if (instance == null)
            instance = this;
    }

    void Start()
    {
        ShowMoney();
    }

    void Update()
    {
        if (infoText != null && infoText.gameObject.activeSelf && Time.unscaledTime >= infoHideTime)
            infoText.gameObject.SetActive(false);
    }

    void ShowMoney()
    {
        if (moneyText != null)
            moneyText.text = Money.ToString();
    }

    public void AddMoney(int value)
    {
        Money += value;
    }

    /// <summary>Spends the price when there is enough money; returns false and spends nothing otherwise.</summary>
    public bool Buy(int price)
    {
        if (Money < price)
            return false;
        Money -= price;
        return true;
    }

    public void Win()
    {
        winPanel.SetActive(true);
    }

    public void Lose()
    {
        losePanel.SetActive(true);
    }

    /// <summary>Shows the message on the info line for infoTime seconds.</summary>
    public void ShowInfo(string message)
    {
        infoText.text = message;
        infoText.gameObject.SetActive(true);
        infoHideTime = Time.unscaledTime + infoTime;
    }
}
