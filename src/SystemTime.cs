/// <summary>
/// The game's own pause, apart from Time.timeScale. Objects on layer 5 ignore it (see
/// ExtentionsPause).
/// </summary>
public static class SystemTime
{
    public static bool Paused = false;
}
