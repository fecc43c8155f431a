/*
 * Starts a match and drives SystemGame's first mech through its switches. Toggle moves the player
 * onto a named child of the mech's Switches object, lets two lines pass, then presses J and
 * returns what that press prints, so each call flips one switch. The tests then read the mech's
 * body, wheels, thruster and arm and the ball's state. They check driving, ride height, the
 * thruster, the magnet, possession, the shutdown with no one aboard and the ball being pushed out
 * of the ground.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MechTests : GameTest
{
    private readonly PlayerWelvavel m_player;
    private readonly Mech m_mech;
    private readonly Rigidbody m_body;
    private readonly Transform m_ball;

    public MechTests()
    {
        StartMatch();
        m_player = Find<PlayerWelvavel>();
        m_mech = SystemGame.GetMech1();
        m_body = m_mech.GetComponent<Rigidbody>();
        m_ball = GameObject.Find("Ball").transform;
    }

    /// <summary>
    /// The player steps onto the switch and uses it.
    /// </summary>
    private string Toggle(string name)
    {
        m_player.transform.position = m_mech.transform.FindChild("Switches").FindChild(name).position;
        Run("2");
        return Run("1 J", "1");
    }

    [Fact]
    public void SwitchesDriveWheelsBodyAndThruster()
    {
        // Wheels on for 60 lines give a rightward speed above 5, no brake torque and turning
        // wheels; switched off, the mech is stopped 60 lines later.
        Toggle("WheelsRight");
        Run("60");
        Assert.True(m_body.velocity.x > 5.0f);
        Assert.Equal(0.0f, m_mech.m_wheels[0].brakeTorque);
        Assert.True(m_mech.m_wheels[0].rpm > 0.0f);
        Toggle("WheelsRight");
        Run("60");
        Assert.Equal(0.0f, m_body.velocity.x);

        // The body rises on its wheels by the height curve's range, and comes back down.
        Assert.Equal(8.3f, m_mech.transform.position.y, 3);
        // The height starts at 8.3; BodyUp lifts it to 11 and turns its own switch off, and
        // BodyDown settles it at 8, a range of 11 - 8 = 3.
        Toggle("BodyUp");
        Run("360");
        Assert.Equal(11.0f, m_mech.transform.position.y, 3);
        Assert.False(m_mech.transform.FindChild("Switches").FindChild("BodyUp").GetComponent<Control>().GetOn());
        Toggle("BodyDown");
        Run("360");
        Assert.Equal(8.0f, m_mech.transform.position.y, 3);

        // ThrusterOn plays the start and loop sounds, shows the jet effects, spawns puffs and
        // lifts the mech; ThrusterLeft then turns the thruster so its z angle grows.
        string output = Toggle("ThrusterOn");
        Assert.Contains("sound: SoundJetStart", output);
        Assert.Contains("sound: SoundJetLoop", output);
        Run("30");
        Assert.True(m_mech.m_jetEffects.activeSelf);
        Assert.NotNull(GameObject.Find("JetPuff(Clone)"));
        Assert.True(m_body.velocity.y > 1.0f);
        Toggle("ThrusterLeft");
        float angle = m_mech.m_thrusterObject.eulerAngles.z;
        Run("30");
        Assert.True(m_mech.m_thrusterObject.eulerAngles.z > angle);

        // A second ThrusterOn press plays the end sound and hides the jet effects.
        Assert.Contains("sound: SoundJetEnd", Toggle("ThrusterOn"));
        Assert.False(m_mech.m_jetEffects.activeSelf);

        // It falls back onto its wheels.
        Assert.True(m_mech.transform.position.y > 10.0f);
        Run("300");
        Assert.Equal(8.0f, m_mech.transform.position.y, 3);
        Assert.Equal(0.0f, m_body.velocity.y);
    }

    [Fact]
    public void TheMagnetPullsTheBallAndThrowsItOnRelease()
    {
        Rigidbody ball = m_ball.GetComponent<Rigidbody>();
        // The ball starts 2 units right of the hand, so the pull toward the hand shows at once as
        // a negative x velocity.
        m_ball.position = m_mech.m_handObject.position + Vector3.right * 2.0f;
        Toggle("WeaponOn");
        Assert.True(ball.velocity.x < 0.0f);
        Run("60");
        // A held ball has its VelocitySound turned off.
        Assert.False(m_ball.GetComponent<VelocitySound>().enabled);

        // Held over a second: thrown away from the hand, and called a shot.
        string output = Toggle("WeaponOn");
        Vector2 away = m_ball.position - m_mech.m_handObject.position;
        // The throw must point within 10 degrees of the hand-to-ball direction, at a speed above
        // 10.
        Assert.True(Vector2.Angle(away, ball.velocity) < 10.0f && ((Vector2)ball.velocity).magnitude > 10.0f);
        Assert.Contains("sound: Shooting_pbp0", output);

        // The arm turns while its switch is on, and stops soon after.
        Toggle("WeaponLeft");
        Run("120");
        Assert.True(m_mech.m_armObject.eulerAngles.z > 30.0f);
        Toggle("WeaponLeft");
        Run("30");
        // 30 lines after switching off, the arm's angle is taken, and it must hold to whole
        // degrees for 30 more lines.
        float angle = m_mech.m_armObject.eulerAngles.z;
        Run("30");
        Assert.Equal(angle, m_mech.m_armObject.eulerAngles.z, 0);
    }

    [Fact]
    public void AMechWithNobodyAboardShutsDownAfterTenSeconds()
    {
        // Far enough left that ten seconds at full speed end on the ground.
        m_mech.transform.position += Vector3.left * 100.0f;
        Toggle("WheelsRight");
        // The player is sent to x -30, away from the mech. After 550 lines the switch is still on,
        // and within 100 more it turns off with the control-off sound.
        m_player.transform.position = new Vector3(-30.0f, 0.0f, 0.0f);
        Run("550");
        Control wheels = m_mech.transform.FindChild("Switches").FindChild("WheelsRight").GetComponent<Control>();
        Assert.True(wheels.GetOn());
        Assert.Contains("sound: SoundControlOff", Run("100"));
        Assert.False(wheels.GetOn());
        Run("60");
        Assert.Equal(0.0f, m_body.velocity.x);

        // The switch a player turns on is turned off again at once.
        wheels.ToggleSwitch();
        // Switching directly stands in for a player's press; with no one aboard, the switch is off
        // again one line later.
        Run("1");
        Assert.False(wheels.GetOn());
    }

    [Fact]
    public void TheBallInAMechsDetectorIsItsPossession()
    {
        Run("300");
        // The ball placed on the BallDetector loses its VelocitySound, and the possession comment
        // follows within 120 lines.
        m_ball.position = m_mech.GetComponentInChildren<BallDetector>().transform.position;
        Run("2");
        Assert.False(m_ball.GetComponent<VelocitySound>().enabled);
        Assert.Contains("sound: GainsPossession_pbp", Run("120"));
        Assert.True(m_mech.GetTimeSinceBallGained() > 1.0f);

        // A change is announced once the last announcement is 5 s old.
        Run("300");
        // Lifting the ball to y 30, out of the detector, turns its sound back on, and the loss
        // comment follows within 200 lines.
        m_ball.position = new Vector3(0.0f, 30.0f, 0.0f);
        Run("2");
        Assert.True(m_ball.GetComponent<VelocitySound>().enabled);
        Assert.Contains("sound: LosesPossession_pbp", Run("200"));
    }

    [Fact]
    public void TheBallIsPushedOutOfTheGroundFurtherEachStep()
    {
        // The ball starts at (0, -9.5, 1); only heights that differ from the last one are
        // recorded, so each entry is one push.
        m_ball.position = new Vector3(0.0f, -9.5f, 1.0f);
        List<float> heights = new List<float> { -9.5f };
        for (int i = 0; i < 6; ++i)
        {
            Run("1");
            if (m_ball.position.y != heights[heights.Count - 1])
            {
                heights.Add(m_ball.position.y);
            }
        }
        // The first push lifts the ball by exactly 5, to -4.5, and the next by more than 5.05,
        // while x and z stay put: each push is straight up.
        Assert.Equal(-4.5f, heights[1], 3);
        Assert.True(heights[2] - heights[1] > 5.05f);
        Assert.Equal(0.0f, m_ball.position.x, 3);
        Assert.Equal(1.0f, m_ball.position.z);

        // From (20, -1) the push sends the ball up above y 3 and toward lower x.
        m_ball.position = new Vector3(20.0f, -1.0f, 0.0f);
        Run("2");
        Assert.True(m_ball.position.x < 20.0f && m_ball.position.y > 3.0f);
    }
}
