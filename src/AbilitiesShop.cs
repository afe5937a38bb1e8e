/*
 * Applies saved per-skin ability levels and booster purchases to the child UpgradableAbility and
 * BuyableAbility components, sells upgrades and writes the results back to PlayerPrefs. Initialize
 * runs once: it collects the children, can replace their names and prices with rows from a sheet
 * named after this gameObject, hooks each UpgradeEvent to Upgrade, and then loads the selected
 * skin's values. OnOpen, Select and UpdateStats reload those values for the current skin. Stored
 * levels leave out the skin bonus, which is added on load and subtracted on save, and Update
 * redraws bars and prices every frame once initialized.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class UpgradableCloudData
{
	public string name;
	public int level1, level2, level3, level4, level5, level6, level7, level8, level9, level10;
	
	/// <summary>
	/// Collects the prices in order up to the first level that is zero or negative. For example,
	/// level1=100, level2=250, level3=0 and level4=500 give [100, 250], and 500 is dropped; a zero
	/// level1 gives an empty array.
	/// </summary>
	public int[] Prices()
	{
		List<int> prices = new List<int>();
		
		if(level1 <= 0)
			return prices.ToArray();
		else
			prices.Add(level1);
		
		if(level2 <= 0)
			return prices.ToArray();
		else
			prices.Add(level2);
		
		if(level3 <= 0)
			return prices.ToArray();
		else
			prices.Add(level3);
		
		if(level4 <= 0)
			return prices.ToArray();
		else
			prices.Add(level4);
		
		if(level5 <= 0)
			return prices.ToArray();
		else
			prices.Add(level5);
		
		if(level6 <= 0)
			return prices.ToArray();
		else
			prices.Add(level6);
		
		if(level7 <= 0)
			return prices.ToArray();
		else
			prices.Add(level7);
		
		if(level8 <= 0)
			return prices.ToArray();
		else
			prices.Add(level8);
		
		if(level9 <= 0)
			return prices.ToArray();
		else
			prices.Add(level9);
		
		if(level10 <= 0)
			return prices.ToArray();
		else
			prices.Add(level10);
		
		return prices.ToArray();
	}
}

public class AbilitiesShop : ShopPanel {
	
	/// <summary>
	/// When true, skin.minValue is added to every loaded level, and skin.maxValue caps buying and
	/// sets the bar length.
	/// </summary>
	[Header("Учитывать бонус скина")]
	[Prefix("Учитывать бонус скина", null, PrefixAttribute.PrefixType.Show)]
	public bool baseUpgrade = false;

	[Header("Подгружать значения из облака (лист по имени gameObject'а")]
	[Prefix("Подгружать значения из облака", "Подгружается лист с именем gameObject", PrefixAttribute.PrefixType.Show)]
	public bool useCloudData = false;
	
	private BuyableAbility[] buyableAbilities;
	/// <summary>
	/// Public because Upgrade in other shops reads its Length through ShopController to offset
	/// analytics indices.
	/// </summary>
	public UpgradableAbility[] upgradableAbilities;
	
	/// <summary>
	/// Cached selected skin and its index, used to build every PlayerPrefs key and to read the
	/// bonus and cap.
	/// </summary>
	private Skin skin;
	private int selectedSkin;
	
	public override void OnOpen ()
	{
		// Does nothing until Initialize has run, because the component arrays are still empty
		// before that.
		if(!initialized) return;
		
		SkinsShop ss = SkinsShop.Instance;
		
		if(ss == null)
		{			
			Debug.LogError("Магазин скинов не инициализировался!", this);
			ss = ShopController.Instance.skinsShop;
		}
		
		// The skin comes from the skins shop's current selection and not from any argument, so
		// every reload follows that shop.
		selectedSkin = ss.selectedSkin;
		skin = ss.skins[selectedSkin];
		
		LoadPlayerPrefs();
		
		UpdateScreen ();
	}

	public override void Initialize ()
	{
		if(!initialized)
		{
			initialized = true;
			
			upgradableAbilities = GetComponentsInChildren<UpgradableAbility>(true);
			
			// A null or empty sheet id turns cloud loading off, whatever the inspector says.
			if(GameManager.balanceSheetId == null || GameManager.balanceSheetId.Equals(string.Empty))
				useCloudData = false;
			
			UpgradableCloudData[] cloudData = null;
			if(useCloudData)
			{
				cloudData = Sheet.ReadSheet<UpgradableCloudData>(GameManager.balanceSheetId, name);
			}
			
			// Cloud row i is paired with the i-th child found by GetComponentsInChildren. If there
			// are fewer rows, the error is logged and that ability keeps its inspector name and
			// prices.
			for (int i = 0; i < upgradableAbilities.Length; i++) 
			{
				if(cloudData != null)	
				{
					if(cloudData.Length > i)
					{
						upgradableAbilities[i].nameText.text = cloudData[i].name;
						upgradableAbilities[i].levelsPrices = cloudData[i].Prices();
					}
					else
						Debug.LogError("Не хватает цен в облаке! Магазин " + name + " абилка " + upgradableAbilities[i].abilityTypeName, upgradableAbilities[i]);
				}
				
				upgradableAbilities[i].UpgradeEvent += Upgrade;
				upgradableAbilities[i].index = i;
				
				// Awake is called here, after the prices and index are set.
				upgradableAbilities[i].Awake();
			}
			
			buyableAbilities = GetComponentsInChildren<BuyableAbility>(true);
			
			SkinsShop ss = SkinsShop.Instance;
			
			if(ss == null)
				ss = ShopController.Instance.skinsShop;
			
			selectedSkin = ss.selectedSkin;
			skin = ss.skins[selectedSkin];
			
			LoadPlayerPrefs();

			// Repeats the load done by LoadPlayerPrefs, and also wakes abilities that have no
			// ability yet. For example, with baseUpgrade, minValue 2 and a saved level of 3, the
			// ability gets level 5.
			int skinLevelsBonus = baseUpgrade? skin.minValue : 0;

			foreach (var ability in upgradableAbilities) 
			{
				try
				{
					if(ability.ability == null)
						ability.Awake();
					
					string abilityName = AbilityName(ability, selectedSkin);
					
					// PlayerPrefs.GetInt returns 0 for a missing key, so a skin with no saved data
					// starts at the bonus level.
					int level = PlayerPrefs.GetInt(abilityName + "_level");                                                                           
					ability.ability.level = level + skinLevelsBonus;	
					ability.ability.UpdateLevel();
					
					StatAbility a = ability.ability as StatAbility;
					// Stat abilities with a positive value are refilled to their new maximum after
					// the level is applied.
					if(a != null && a.Value > 0)
						a.UpdateToMaxValue();
				}
				catch(System.Exception e)
				{
					Debug.LogError(e);
				}
			}
		}
	}
	
	/// <summary>
	/// Builds the key "Ability_&lt;full type name&gt;_skin&lt;index&gt;", so each skin keeps its
	/// own progress. It throws when the entry has no ability, and LoadPlayerPrefs and Initialize
	/// catch this per entry.
	/// </summary>
	private string AbilityName(UpgradableAbility upgradable, int skin)
	{		
		if(upgradable.ability == null)
		{			
			throw new System.Exception("В магазине " + gameObject.name + " лишняя абилка " + upgradable.abilityTypeName + "!");
		}
		
		string abilityName = "Ability_" + upgradable.ability.GetType().FullName + "_skin" + skin;
		
		return abilityName;
	}
	
	private string AbilityName(BuyableAbility buyable, int skin)
	{		
		if(buyable.ability == null)
		{			
			throw new System.Exception("В магазине " + gameObject.name + " лишняя абилка " + buyable.abilityTypeName + "!");
		}
		
		string abilityName = "Ability_" + buyable.ability.GetType().FullName + "_skin" + skin;
		
		return abilityName;
	}
	
	private void LoadPlayerPrefs()
	{
		// Each entry is wrapped on its own, so one failing ability is logged and the rest still
		// load.
		int skinLevelsBonus = baseUpgrade? skin.minValue : 0;
		
		foreach (var ability in upgradableAbilities) 
		{
			try
			{
				string abilityName = AbilityName(ability, selectedSkin);
				
				int level = PlayerPrefs.GetInt(abilityName + "_level");
				ability.ability.level = level + skinLevelsBonus;
				ability.ability.UpdateLevel();

			}
			catch(System.Exception e)
			{
				Debug.LogError(e);
			}
		}
		
		foreach (var booster in buyableAbilities) 
		{
			try
			{
				string abilityName = AbilityName(booster, selectedSkin);
				
				// Any nonzero stored value counts as bought.
				booster.bought = PlayerPrefs.GetInt(abilityName + "_bought") != 0;
				
				// An unbought booster is deactivated by this shop; a bought one is released, as the
				// skin loaded before may not have owned it.
				if(!booster.bought)
					booster.ability.AddDeactivator(this);
				else
					booster.ability.RemoveDeactivator(this);
				
			}
			catch(System.Exception e)
			{
				Debug.LogError(e);
			}
		}
	}
	
	private void SavePlayerPrefs()
	{
		int skinLevelsBonus = baseUpgrade? skin.minValue : 0;
		
		foreach (var upgradable in upgradableAbilities) 
		{
			// The bonus is subtracted before saving, so the next load, which adds it back,
			// restores the same level.
			PlayerPrefs.SetInt(AbilityName(upgradable, selectedSkin) + "_level", upgradable.ability.level - skinLevelsBonus);
		}
		
		foreach (var booster in buyableAbilities) 
		{
			PlayerPrefs.SetInt(AbilityName(booster, selectedSkin) + "_bought", booster.bought? 1 : 0);
		}
	}
	
	/// <summary>
	/// Runs only for a bought skin; otherwise even the screen is not refreshed.
	/// </summary>
	public void Upgrade (int index)
	{
		if(skin.bought)
		{
			UpgradableAbility upgradable = upgradableAbilities[index];
			Ability a = upgradable.ability;
			
			// The cap is skin.maxValue with baseUpgrade, but never past the number of prices. The
			// current level indexes the next price, so level 2 costs levelsPrices[2].
			if(a.level < (baseUpgrade? Mathf.Min(skin.maxValue, upgradable.levelsPrices.Length) : upgradable.levelsPrices.Length))
			{
				int newLevel = a.level;
				// The price is taken before the level rises, and the level changes only if Buy
				// returns true.
				if(GameManager.Instance.Buy (upgradable.levelsPrices[newLevel]))
				{
					if(AdsController.Instance)
					{
						AdsController.Instance.Show("upgrade");
					}
					
					a.level ++;
					a.UpdateLevel();
					
					int oldAbilities = 0;
					StatAbility s = a as StatAbility;
					// Shops other than the stats and abilities shops number their upgrades after
					// the other shop's list. For example, a StatAbility at index 1 with 4 upgrades
					// in the stats shop is reported as 6.
					if(ShopController.statsShop != this && ShopController.abilitiesShop != this)
					{
						
						if(s != null)
							oldAbilities = ShopController.statsShop.upgradableAbilities.Length;
						else
							oldAbilities = ShopController.abilitiesShop.upgradableAbilities.Length;
					}
					
					// Stat upgrades are reported as category 1 with level/10, and the others as
					// category 2 with level/5.
					if(s)
						AnalyticsPack.Analytics.Instance.events.main.BuyUpgrade(1, index + 1 + oldAbilities, (float)a.level/10);
					else
						AnalyticsPack.Analytics.Instance.events.main.BuyUpgrade(2, index + 1 + oldAbilities, (float)a.level/5);
					if(s != null)
						s.UpdateToMaxValue();

					SavePlayerPrefs();
				}
			}
			
			UpdateScreen();
		}
	}
	
	private void Update()
	{
		if(initialized)
			UpdateScreen();
	}
	
	private void UpdateScreen () 
	{
		foreach (var upgradable in upgradableAbilities) 
		{
			Ability ability = upgradable.ability;
			
			upgradable.bar.Fill = ability.level;
			// The bar length and the buying cap can differ. With prices of length 5, skin.maxValue
			// 7 and level 5, the button hides while the bar shows 5 of 7.
			upgradable.bar.MaxValue = baseUpgrade? skin.maxValue : upgradable.levelsPrices.Length;
			
			if(ability.level >= (baseUpgrade? Mathf.Min(skin.maxValue, upgradable.levelsPrices.Length) : upgradable.levelsPrices.Length))
			{
				upgradable.buyButton.SetActive(false);
				upgradable.priceText.gameObject.SetActive(false);
			}
			else
			{
				upgradable.buyButton.SetActive(true);
				upgradable.priceText.gameObject.SetActive(true);
				// The current level indexes the next price, as in Upgrade.
				upgradable.priceText.text = upgradable.levelsPrices[ability.level].ToString();
			}
		}
	}
	
	public override void Select (int index)
	{
		// Reloads only when the index differs from the cached skin; OnOpen then reads the
		// selection again itself.
		if(index != selectedSkin)
		{
			OnOpen ();
		}
	}
	
	public void UpdateStats(){
		// Reloads the levels without redrawing, because Update redraws on the next frame.
		if(initialized)
		{
			SkinsShop ss = SkinsShop.Instance;
			
			selectedSkin = ss.selectedSkin;
			skin = ss.skins[selectedSkin];

			LoadPlayerPrefs();
		}
	}	
}
