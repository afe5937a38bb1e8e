/*
 * Asset of project-wide settings: a project flag, a cloud table id, starting money for one build
 * variant, music clips for the menu and for gameplay, and a multi-line license text.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GameSettings", menuName = "Game Settings")]
public class GameManagerSettings : ScriptableObject
{
    [Prefix("AngryAnimal", "True если проект — AngryAnimal")]
    public bool isAngryAnimal;
    [Prefix("CloudId", "Id таблицы из гугл таблиц. Ткни лида, чтобы выдал тебе такую")]
    public string cloudId;
    [Prefix("Стартовые деньги Amazon", "Стартовые деньги амазон версии")]
    public int amazonStartMoney;
    [Prefix("Музыка в меню")]
    public AudioClip inMenuMusic;
    [Prefix("Музыка в игре")]
    public AudioClip inGameMusic;
    [Prefix("Лицензия на музыку")]
    [TextArea]
    public string licensesText;
}
