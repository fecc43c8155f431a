/*
 * Boots the game and checks the systems that must last across levels. After the first line the
 * menu music plays, SystemPlayers hangs under SystemMain's transform and the audio object is named
 * SystemAudio. After ToGame there is still exactly one SystemMain, the same instance, and one
 * SystemPlayers, and the game music has started. SystemAudioTests follows the change from menu to
 * game music by finding each sound's AudioSource as a named child of SystemAudio.
 */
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
        Assert.Single(Object.FindObjectsOfType(typeof(SystemMain)));
        Assert.Same(main, SystemMain.Instance);
        Assert.Single(Object.FindObjectsOfType(typeof(SystemPlayers)));
        Assert.Contains("sound: MusicGame", Output);
    }
}

public class SystemAudioTests : GameTest
{
    /// <summary>
    /// Gives null when SystemAudio has no child of that name, which is how the test sees that a
    /// finished source has been removed.
    /// </summary>
    private static AudioSource Source(string name)
    {
        Transform t = SystemAudio.Instance.transform.FindChild(name);
        return (t != null) ? t.GetComponent<AudioSource>() : null;
    }

    [Fact]
    public void MusicCrossFadesInStepAndFinishedSourcesGo()
    {
        Run("150", "1 Return");
        AudioSource menu = Source("MusicMenu");
        // Runs one line at a time, up to 300, until the game music's source appears, so the
        // cross-fade is checked at its first moment: both sources at the same playback time to 3
        // places, the menu still above 0.9 and the game music below 0.1.
        for (int i = 0; i < 300 && Source("MusicGame") == null; ++i)
        {
            Run("1");
        }
        AudioSource game = Source("MusicGame");
        Assert.Equal(menu.time, game.time, 3);
        Assert.True(menu.volume > 0.9f && game.volume < 0.1f);
        // After 31 more lines the menu music has stopped and the game music is at full volume; one
        // line later the menu source's object is gone.
        Run("31");
        Assert.False(menu.isPlaying);
        Assert.Equal(1.0f, game.volume);
        Run("1");
        Assert.Null(Source("MusicMenu"));

        // The same music again changes nothing; fading out twice or a missing source is harmless.
        SystemAudio.PlayMusicSynced(Get<AudioCue>(SystemGame.Instance, "m_music"), 0.5f);
        Assert.Equal(1.0f, game.volume);
        Assert.Null(SystemAudio.Play(null));
        SystemAudio.StopFade(null, 0.1f);
        SystemAudio.StopFade(game, 0.1f);
        SystemAudio.StopFade(game, 0.1f);
        Run("10");
        Assert.False(game.isPlaying);
    }
}
