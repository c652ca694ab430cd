/// <summary>
/// Plain int-backed enumerations. Members without an explicit value are numbered from zero in
/// declaration order. Inserting or reordering members therefore shifts the number of every later
/// member and changes what any stored or transmitted number means.
/// </summary>
public enum AudioGroup : int
{
    Effect,
    Background,
    Ambiance
}

public enum BackgroundMusicType : int
{
    None,
    Lobby,
    Gameplay,
    Loading,
    CharacterBackground,
    DungeonViewBackground
}

public enum CombatServerEnum : int
{
    NotSelected,
    Stage,
    Localhost,
    Prod,
    CustomServer
}

public enum EffectType : int
{
    None,
    Bless,
    Stealth,
    Taunt,
    Deflect,
    Stun,
    Curse,
    Heal,
    Damage,
    Spawn,
    Buff,
    Debuff,
    Shield,
    Burn,
    HealOverTime,
    DamageOverTime,
    Reflect,
    BlockShield
}

public enum EffectValueType : int
{
    Value,
    PercentageOfTarget,
    PercentageOfInvoker
}

public enum ItemType : int
{
    PrimaryCurrency,
    SecondaryCurrency,
    Energy,
    ZeeEgg,
    Experience,
    TemporaryCurrency,
    /// <summary>
    /// Given an explicit value, so it stays 999 however the implicitly numbered members before it
    /// (0 to 5) change.
    /// </summary>
    Unknown = 999
}

public enum JobTargetCamera : int
{
    UI,
    Main,
    Gameplay
}

public enum LeanProp : int
{
    position,
    localPosition,
    x,
    y,
    z,
    localX,
    localY,
    localZ,
    scale,
    color
}

public enum TargetType : int
{
    Self,
    Target,
    All
}

public enum Team : int
{
    Same,
    Other
}

[System.Serializable]
public enum TeamType : int
{
    TeamA,
    TeamB
}
