/// <summary>Named by `using static` in ParentAbility and PoisonAttack; nothing of it is called there.</summary>
public static class MissionsController
{
}
