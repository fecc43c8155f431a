/*
 * Drives the main menu with scripted frames of input and checks its states, sounds, camera and
 * settings. The constructor runs 150 frames, so each test opens on Main with Play selected. Each
 * Run argument is a frame count with optional keys or pad inputs held, and it returns the logged
 * output; State reads a named object's state. Pressing K walks the items Play, Info, Website,
 * Quit, and stops on Quit.
 */
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
    public MenuTests()
    {
        // 150 frames carry the menu past its intro, as the first test's opening checks confirm.
        Run("150");
    }

    [Fact]
    public void DirectionMovesTheSelectionAndStopsAtTheEnds()
    {
        Assert.Equal("Main", State("Menu"));
        Assert.Equal("On", State("ItemPlay"));

        // K moves the selection one item on, here from Play to Info; the empty frame after it
        // keeps each press apart from the next.
        string output = Run("1 K", "1");
        Assert.Equal("Off", State("ItemPlay"));
        Assert.Equal("On", State("ItemInfo"));
        Assert.Contains("sound: SoundChangeSelection", output);
        Assert.Equal("TextInfo", GameObject.Find("ItemText").GetComponent<exSpriteAnimation>().GetCurrentAnimation().name);
        Transform ball = GameObject.Find("Balls").transform.FindChild("MenuBall(Clone)");
        Assert.Equal(-30.0f, ball.position.x);

        // After 30 frames the selector has reached Info's slot at x -10.
        Run("30");
        Assert.Equal(-10.0f, GameObject.Find("Selector").transform.position.x);

        // Past the last item nothing changes and nothing sounds.
        Run("1 K", "1", "1 K", "1");
        Assert.Equal("On", State("ItemQuit"));
        Assert.DoesNotContain("SoundChangeSelection", Run("1 K", "1"));
        Assert.Equal("On", State("ItemQuit"));
        Assert.Equal("Off", State("ItemWebsite"));
    }

    [Fact]
    public void PlayLoadsTheGame()
    {
        // Return on Play starts PlayTransition at once, and the game level loads within the next
        // 40 frames.
        string output = Run("1 Return", "30");
        Assert.Equal("PlayTransition", State("Menu"));
        Assert.Contains("sound: SoundSelect", output);
        Assert.Contains("level: SceneGame", Run("40"));
        Assert.NotNull(SystemGame.Instance);
    }

    [Fact]
    public void InfoSlidesItsPanelInAndBackOut()
    {
        // Info is the second item, so one K then Return opens it; 40 frames bring the panel to y
        // 0.
        Run("1 K", "1", "1 Return", "40");
        Transform panel = GameObject.Find("InfoPanel").transform;
        Assert.Equal("Info", State("Menu"));
        Assert.Equal(0.0f, panel.position.y);

        // Backspace starts InfoOut, and after 10 frames the panel is already below -10; 30 more
        // return to Main with the panel gone from the scene.
        Run("1 Backspace", "10");
        Assert.Equal("InfoOut", State("Menu"));
        Assert.True(panel.position.y < -10.0f);
        Run("30");
        Assert.Equal("Main", State("Menu"));
        Assert.Null(GameObject.Find("InfoPanel"));
    }

    [Fact]
    public void WebsiteOpensItsAddressAndQuitEndsTheRun()
    {
        Run("1 K", "1", "1 K", "1");
        Assert.Contains("open url: http", Run("1 Return"));

        // A gamepad's button held down opens it once.
        Assert.Equal(2, Run("5 pad1.Action1").Split("open url:").Length);
        // Quit is the item after Website; Return on it logs quit and sets Engine.quitRequested.
        Run("1", "1 K", "1");
        Assert.Contains("quit", Run("1 Return", "10"));
        Assert.True(Engine.quitRequested);
    }

    [Fact]
    public void EscapeDuringTheIntroGoesToMainWithQuitSelected()
    {
        // After Program.Boot, 10 frames leave the menu still in its intro when Escape arrives.
        Program.Boot();
        Run("10", "1 Escape", "1");
        Assert.Equal("Main", State("Menu"));
        Assert.Equal("On", State("ItemQuit"));
        Assert.Equal("Off", State("ItemPlay"));

        // Past the intro states Escape does nothing.
        Run("1 K", "1", "1 Escape", "1");
        Assert.Equal("On", State("ItemQuit"));
    }

    [Fact]
    public void ControllerSharingCyclesWithC()
    {
        // The first C sets same-team sharing, shows its text and switches the controls sprite; a
        // second C gives opposing teams.
        Run("1 C", "1");
        TextMesh text = GameObject.Find("TextInfo").GetComponent<TextMesh>();
        Assert.Equal("controller sharing: on (same team)", text.text);
        Assert.Equal("ControlsShared", GameObject.Find("Controls").GetComponent<exSpriteAnimation>().GetCurrentAnimation().name);
        Run("1 C", "1");
        Assert.Equal(eSharedControllerSetting.ForceOppositeTeam, SystemMain.GetSharedControllerSetting());
        Assert.Equal("controller sharing: on (opposing teams)", text.text);

        // The text hides after 3 s.
        Run("185");
        Assert.Null(GameObject.Find("TextInfo"));

        // Two presses from opposing teams come back to same team, so C cycles through three
        // settings.
        Run("1 C", "1", "1 C", "1");
        Assert.Equal("controller sharing: on (same team)", text.text);
        Assert.Equal("ControlsShared", GameObject.Find("Controls").GetComponent<exSpriteAnimation>().GetCurrentAnimation().name);

        // Leaving Main hides it at once, and the setting holds into the game.
        Run("1 Return", "1");
        Assert.Null(GameObject.Find("TextInfo"));
        Run("200");
        Assert.Equal(eSharedControllerSetting.ForceSameTeam, SystemMain.GetSharedControllerSetting());

        // A text's colour can be set before it starts, and is taken on its first frame.
        GameObject tinted = new GameObject("Tinted");
        tinted.AddComponent<TextMesh>().font = new Font();
        tinted.AddComponent<Renderer>();
        tinted.AddComponent<FontColor>().Colour = Color.red;
        Run("1");
        Assert.Equal(Color.red, tinted.GetComponent<Renderer>().sharedMaterial.color);
    }

    [Fact]
    public void MenuCameraKeepsTheWidthOf16By9()
    {
        Camera camera = GameObject.Find("Camera").GetComponent<Camera>();
        // At 2560×1080, wider than 16:9, the size is scaled by (16/9)/(2560/1080) = 1.778/2.370 =
        // 0.75, so 30 becomes 22.5 and the visible width stays the same.
        Assert.Equal(30.0f, camera.orthographicSize, 3);
        Screen.SetResolution(2560, 1080, true);
        Run("1");
        Assert.Equal(30.0f * (16.0f / 9.0f) / (2560.0f / 1080.0f), camera.orthographicSize, 3);
    }
}
