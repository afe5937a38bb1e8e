using System;

// Inspector-only attributes: the editor draws fields and abilities with them; at run time they do nothing.

/// <summary>Inspector label and tooltip for a field or an ability.</summary>
public class PrefixAttribute : Attribute
{
    public enum PrefixType { None, Show }

    public string label;
    public string tooltip;
    public PrefixType type;

    public PrefixAttribute(string label, string tooltip = null, PrefixType type = PrefixType.None)
    {
        this.label = label;
        this.tooltip = tooltip;
        this.type = type;
    }
}

/// <summary>Lets class attributes write PrefixType.Show bare.</summary>
public static class PrefixType
{
    public const PrefixAttribute.PrefixType Show = PrefixAttribute.PrefixType.Show;
}

/// <summary>Abilities that must sit on the same animal.</summary>
public class RequiredAbilityAttribute : Attribute
{
    public Type[] abilities;

    public RequiredAbilityAttribute(params Type[] abilities)
    {
        this.abilities = abilities;
    }
}

/// <summary>Background colour of a field in the inspector.</summary>
public class ColorBackground : Attribute
{
    public enum ColorType { DebugOnly, GUI, ModelDependent }

    public ColorType type;

    public ColorBackground(ColorType type)
    {
        this.type = type;
    }
}

/// <summary>Animator parameter (or tag) an ability drives, for the model checker.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class UsesAnimationAttribute : Attribute
{
    public enum MoveType { All }

    public string name;
    public string layer;
    public MoveType moveType;
    public string tag;

    public UsesAnimationAttribute(string name = "", string layer = "", MoveType moveType = MoveType.All)
    {
        this.name = name;
        this.layer = layer;
        this.moveType = moveType;
    }
}

/// <summary>Refresh settings the inspector offers for a passive ability.</summary>
public class TargetRefreshAttribute : Attribute
{
    public RefreshMask refreshType;
    public float refreshMin;
    public float refreshMax;
    public float refreshTime;
    public PassiveAbility.RefreshType preferredRefresh;
}

/// <summary>Hides or greys out a field unless the named bool field is set.</summary>
public class ConditionalHideAttribute : Attribute
{
    public string conditionalSourceField;
    public bool hideInInspector;
    public bool inverse;

    public ConditionalHideAttribute(string conditionalSourceField, bool hideInInspector = false, bool inverse = false)
    {
        this.conditionalSourceField = conditionalSourceField;
        this.hideInInspector = hideInInspector;
        this.inverse = inverse;
    }
}

/// <summary>Shown in the inspector but not editable.</summary>
public class ReadOnlyAttribute : Attribute
{
}
