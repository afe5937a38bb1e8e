/// <summary>
/// Food kinds: Spetial makes food special, while Uneatable fails Food.Check and restores nothing.
/// </summary>
public enum FoodType { None, Spetial, Uneatable }
