/*
 * Starts a match in the constructor and checks the game camera's framing and shake and the ball's
 * impact sounds. The camera's x and size are read back from the text that the show line prints.
 * They are parsed with the invariant culture, so a decimal point parses the same on any locale.
 * Hit sets the ball's velocity directly and returns what the next three lines print, which is
 * where impact sounds appear as sound lines. Private fields such as m_shakeIntensity are read by
 * reflection through GameTest.Get.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class CameraAndSoundTests : GameTest
{
    private readonly Camera m_camera;
    private readonly CameraGame m_cameraGame;
    private readonly Rigidbody m_ball;

    public CameraAndSoundTests()
    {
        StartMatch();
        m_cameraGame = Find<CameraGame>();
        m_camera = m_cameraGame.GetComponent<Camera>();
        m_ball = GameObject.Find("Ball").GetComponent<Rigidbody>();
    }

    /// <summary>
    /// The ball's speed changes at once, then it runs on, and what sounds is returned.
    /// </summary>
    private string Hit(float speed)
    {
        m_ball.velocity = new Vector3(speed, 0.0f, 0.0f);
        return Run("3");
    }

    /// <summary>
    /// The camera's x and size, as `show` prints them.
    /// </summary>
    private Vector2 ShownCamera()
    {
        // Multiline lets ^ and $ match the Camera line anywhere in the printed text; group 1 is
        // the x, the second coordinate is skipped, and group 2 is the size.
        Match line = Regex.Match(Run("show"), @"^Camera \((\S+), \S+\) size=(\S+)$", RegexOptions.Multiline);
        Assert.True(line.Success);
        return new Vector2(float.Parse(line.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(line.Groups[2].Value, CultureInfo.InvariantCulture));
    }

    [Fact]
    public void TheCameraFramesPlayersAndNearbyMechsAndZooms()
    {
        Run("60");
        // Early on the camera sits at x 0 with a size above 33; after the 600-line run the size
        // has settled between 39 and 41.
        Assert.Equal(0.0f, ShownCamera().x);
        Assert.True(ShownCamera().y > 33.0f);
        Run("600");
        float framed = ShownCamera().y;
        Assert.InRange(framed, 39.0f, 41.0f);

        // The players together in the middle, away from the mechs: the view narrows on them.
        PlayerWelvavel[] players = (PlayerWelvavel[])Object.FindObjectsOfType(typeof(PlayerWelvavel));
        // Both players at x 5 and 15 have their midpoint at x 10, so the view is expected to
        // shrink by more than 5 and to move right of x 5.
        players[0].transform.position = new Vector3(5.0f, 0.0f, 0.0f);
        players[1].transform.position = new Vector3(15.0f, 0.0f, 0.0f);
        Run("120");
        Assert.True(ShownCamera().y < framed - 5.0f);
        Assert.True(ShownCamera().x > 5.0f);
    }

    [Fact]
    public void AShakeMovesTheViewAndSettles()
    {
        Run("600");
        Vector3 still = m_camera.transform.position;
        m_cameraGame.Shake(1.0f);
        // The second, weaker shake does not lower the running intensity, which stays at 1 from the
        // first call.
        m_cameraGame.Shake(0.5f, 0.1f);
        Assert.Equal(1.0f, Get<float>(m_cameraGame, "m_shakeIntensity"));
        Run("3");
        Assert.NotEqual(still.x, m_camera.transform.position.x, 2);
        Run("60");
        Assert.Equal(still.x, m_camera.transform.position.x, 2);
        Assert.Equal(still.y, m_camera.transform.position.y, 2);
    }

    [Fact]
    public void ImpactsSoundByHowHardWithinRepeatLimits()
    {
        Run("10");
        Assert.Contains("sound: SoundBallSoft", Hit(2.0f));
        AudioSource soft = SystemAudio.Instance.transform.FindChild("SoundBallSoft").GetComponent<AudioSource>();
        // The expected values use t = 50/450 ≈ 0.111: volume 0.2 + 0.8 × 0.111 ≈ 0.289 and pitch
        // 0.8 + 0.4 × 0.111 ≈ 0.844, compared to 3 places.
        Assert.Equal(Mathf.Lerp(0.2f, 1.0f, 50.0f / 450.0f), soft.volume, 3);
        Assert.Equal(Mathf.Lerp(0.8f, 1.2f, 50.0f / 450.0f), soft.pitch, 3);

        // The same sound again within its 0.2 s is held back.
        Run("6");
        Assert.DoesNotContain("sound:", Hit(0.0f));
        Run("10");
        Assert.Contains("sound: SoundBallSoft", Hit(2.0f));

        Run("10");
        // At speed 30 only the hard sound plays, and the camera shake is started as well.
        string output = Hit(30.0f);
        Assert.Contains("sound: SoundBallHard", output);
        Assert.DoesNotContain("SoundBallSoft", output);
        Assert.True(Get<float>(m_cameraGame, "m_shakeIntensity") > 0.0f);
    }

    [Fact]
    public void NoImpactSoundsDuringTheReplay()
    {
        // With the replay paused, even a hit at speed 30 prints no sound line.
        SystemReplay.Pause();
        Assert.DoesNotContain("sound:", Hit(30.0f));
    }
}
