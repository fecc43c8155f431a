/// <summary>
/// Whether one controller can be split between two players. Disabled is the default.
/// </summary>
public enum eSharedControllerSetting
{
    Disabled,
    Enabled,
    ForceSameTeam,
    ForceOppositeTeam,
}
