using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
    [Fact]
    public void SystemMainKeepsOneSetOfSystemsAcrossLevels()
    {
        Assert.Contains("sound: MusicMenu", Run("1"));
        SystemMain main = SystemMain.Instance;
        Assert.Equal(main.transform, SystemPlayers.Instance.transform.parent);
        Assert.Equal("SystemAudio", SystemAudio.Instance.name);

        ToGame();
        Assert.Equal(1, Object.FindObjectsOfType(typeof(SystemMain)).Length);
        Assert.Same(main, SystemMain.Instance);
        Assert.Single(Object.FindObjectsOfType(typeof(SystemPlayers)));
        Assert.Contains("sound: MusicGame", Output);
    }
}
