using System;

/// <summary>Mission task kinds; analytics reports (int)type + 1, so the order matters.</summary>
public enum TaskType
{
    None,
    Eat,
    KillPeacefulAnimal,
    KillPredator,
    KillBoss,
    GrowUp,
    FindFemale,
    GetChildToAGroup,
    GetAllyToAGroup,
    MoveFemaleToHome,
    MakeAChild,
    GrowAChild
}

/// <summary>What a map mark stands for; the legend matches marks to sprites by it.</summary>
public enum LegendPointType
{
    Animal,
    AllayAnimal,
    Boss,
    Home
}

/// <summary>Interface layouts; Any is not a layout and falls back to Classic at run time.</summary>
public enum InterfaceTypes
{
    Any,
    Classic
}

/// <summary>Capsule axis; the values are CapsuleCollider.direction's (0 = X, 1 = Y, 2 = Z).</summary>
public enum Axes
{
    X = 0,
    Y = 1,
    Z = 2
}

/// <summary>Refresh kinds an ability supports (TargetRefresh); single bits, combined as flags.</summary>
[Flags]
public enum RefreshMask
{
    Update = 1,
    FixedUpdate = 1 << 1,
    Timer = 1 << 2,
    UpdateOrTimer = Update | Timer,
    All = Update | FixedUpdate | Timer
}
