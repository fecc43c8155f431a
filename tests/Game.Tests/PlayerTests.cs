/*
 * Tests one player character in a started match: running, turning, jumping, wall jumps, moving
 * platforms, teleporting into a mech and working its switches. The constructor starts a match and
 * takes the first two PlayerWelvavel objects found as the player the keys move and its opponent. H
 * and K run left and right, U jumps and J uses. PlayerState reads the name of the current
 * animation state.
 */
using UnityEngine;
using Xunit;

public class PlayerTests : GameTest
{
    private readonly PlayerWelvavel m_player;
    private readonly PlayerWelvavel m_enemy;

    public PlayerTests()
    {
        StartMatch();
        PlayerWelvavel[] players = (PlayerWelvavel[])Object.FindObjectsOfType(typeof(PlayerWelvavel));
        m_player = players[0];
        m_enemy = players[1];
    }

    private string PlayerState()
    {
        // Takes the first AnimStateMachine on the player or its children.
        return m_player.GetComponentInChildren<AnimStateMachine>().GetStateName();
    }

    /// <summary>
    /// The highest the player gets over the frames, holding the keys in the first ones.
    /// </summary>
    private float Apex(int heldFrames, string keys)
    {
        float apex = 0.0f;
        // Ninety frames cover the whole jump, and apex starts at 0, so a jump that never leaves
        // the ground returns 0.
        for (int i = 0; i < 90; ++i)
        {
            Run((i < heldFrames) ? "1 " + keys : "1");
            apex = Mathf.Max(apex, m_player.transform.position.y);
        }
        return apex;
    }

    [Fact]
    public void RunsTurnsStopsAndJumps()
    {
        Run("20 K");
        Assert.True(m_player.transform.position.x > -27.0f);
        Assert.Equal("Run", PlayerState());
        // The show command names the clip and state and adds hflip only when the sprite is
        // mirrored, which it is after turning left.
        Assert.DoesNotContain("hflip", Run("show"));

        float x = m_player.transform.position.x;
        Run("30 H");
        Assert.True(m_player.transform.position.x < x);
        Assert.Contains("clip=Team0Run state=Run hflip", Run("show"));
        // Twenty frames with no keys bring Idle, and x then holds still over 10 more frames.
        Run("20");
        Assert.Equal("Idle", PlayerState());
        x = m_player.transform.position.x;
        Run("10");
        Assert.Equal(x, m_player.transform.position.x);

        // A one-frame U lifts the player above 0.5 within 5 frames, and 30 more frames land it
        // back at y 0 in Idle.
        Run("1 U", "5");
        Assert.Equal("Jump", PlayerState());
        Assert.True(m_player.transform.position.y > 0.5f);
        Run("30");
        Assert.Equal(0.0f, m_player.transform.position.y, 3);
        Assert.Equal("Idle", PlayerState());
    }

    [Fact]
    public void HoldingJumpGoesHigherAndAMidAirPressJumpsOnLanding()
    {
        float tap = Apex(1, "U");
        float held = Apex(40, "U");
        // A jump held for 40 frames has to clear a one-frame tap by more than 2 units of height.
        Assert.True(held > tap + 2.0f);

        // Pressed on the way down and held: the player jumps again as it lands.
        Run("1 U", "20", "25 U");
        Assert.True(m_player.transform.position.y > 0.5f);
        Run("60");

        // Only held through a landing, without a fresh press, it stays down.
        Run("1 U", "5", "60 U");
        Assert.Equal(0.0f, m_player.transform.position.y, 3);
    }

    [Fact]
    public void JumpsOffAWallAndRidesMovingGround()
    {
        GameObject wall = new GameObject("Wall");
        wall.layer = 12;
        wall.AddComponent<BoxCollider>().size = new Vector3(1.0f, 20.0f, 1.0f);
        // The wall's 20-high box is centred at y 11, so it spans y 1 to 21, and it stands 0.8 to
        // the player's right.
        wall.transform.position = new Vector3(m_player.transform.position.x + 0.8f, 11.0f, 0.0f);

        // After 25 frames in the air beside the wall, a fresh U starts a new Jump and lifts the
        // player more than 0.5 within 3 frames.
        Run("1 U", "25");
        float y = m_player.transform.position.y;
        Run("1 U", "3");
        Assert.Equal("Jump", PlayerState());
        Assert.True(m_player.transform.position.y > y + 0.5f);

        // Standing on the moving platform, the player goes where it goes.
        Object.Destroy(wall);
        Transform platform = GameObject.Find("Platform").transform;
        // Dropped from 6.2 onto the platform, the player settles over 10 frames; its x offset from
        // the platform is then taken and must hold to one decimal while it stands at 6.0.
        m_player.transform.position = new Vector3(platform.position.x, 6.2f, 0.0f);
        Run("10");
        float offset = m_player.transform.position.x - platform.position.x;
        Run("60");
        Assert.Equal(6.0f, m_player.transform.position.y, 3);
        Assert.Equal(offset, m_player.transform.position.x - platform.position.x, 1);
    }

    [Fact]
    public void TeleportSwitchSendsThePlayerIntoItsMechAndSwitchesToggle()
    {
        // Sixteen frames right and 20 to stop bring the player to the teleport switch, and J uses
        // it: the player's sprite hides and the switch goes Off.
        Run("16 K", "20");
        string output = Run("1 J", "1");
        Assert.Contains("sound: SoundControlOn", output);
        Assert.NotNull(GameObject.Find("TeleportOut(Clone)"));
        Assert.NotNull(GameObject.Find("TeleportBall0(Clone)"));
        Assert.False(m_player.GetComponentInChildren<exSprite>().enabled);
        Assert.Equal("Off", State("Teleport1"));

        // Fifty frames later the player is at mech 1's teleport x at height 8.8, visible again and
        // counted as inside its own mech.
        Run("50");
        Mech mech1 = SystemGame.GetMech1();
        Assert.Equal(mech1.GetTeleportPos().x, m_player.transform.position.x, 3);
        Assert.Equal(8.8f, m_player.transform.position.y, 3);
        Assert.True(m_player.GetComponentInChildren<exSprite>().enabled);
        Assert.NotNull(GameObject.Find("TeleportIn(Clone)"));
        Assert.Same(mech1, m_player.GetInMech());
        Assert.True(m_player.GetInFriendlyMech());

        // Along the floor to the first switch, on and off again.
        Run("14 K", "20");
        Control wheels = mech1.transform.FindChild("Switches").FindChild("WheelsRight").GetComponent<Control>();
        Assert.Contains("sound: SoundControlOn", Run("1 J", "1"));
        Assert.True(wheels.GetOn());
        Assert.Equal("On", State("WheelsRight"));
        Assert.Same(mech1, m_player.GetInMech());
        // A second J on the same switch turns it off again, with the off sound.
        Assert.Contains("sound: SoundControlOff", Run("1 J", "1"));
        Assert.False(wheels.GetOn());

        // Stepping off a switch keeps the player aboard.
        m_player.transform.position += Vector3.right * 2.0f;
        // The check runs on each of the three frames, so a single frame that dropped the player
        // out of the mech would fail.
        for (int i = 0; i < 3; ++i)
        {
            Run("1");
            Assert.Same(mech1, m_player.GetInMech());
        }
    }

    [Fact]
    public void APlayerInItsOwnMechThrowsAnIntruderBack()
    {
        Mech mech1 = SystemGame.GetMech1();
        // The enemy is placed 6 to the right of mech 1's teleport point at height 8.8, and after 5
        // frames it counts as inside a hostile mech.
        m_player.transform.position = mech1.GetTeleportPos();
        m_enemy.transform.position = new Vector3(mech1.GetTeleportPos().x + 6.0f, 8.8f, 0.0f);
        Run("5");
        Assert.True(m_enemy.GetInHostileMech());

        // The enemy's team has no teleport ball: it is sent back all the same.
        Get<PlayerWelvavel.TeamSetup>(m_enemy, "m_team").m_teleportEffectBall = null;
        // Within 0.5 of the player, the enemy is thrown out within 10 frames; 110 frames later it
        // is inside mech 2 at its teleport x, while the player stays in mech 1.
        m_enemy.transform.position = m_player.transform.position + Vector3.right * 0.5f;
        Run("10");
        Assert.NotNull(GameObject.Find("TeleportEnemyOut(Clone)"));
        Run("110");
        Assert.Equal(SystemGame.GetMech2().GetTeleportPos().x, m_enemy.transform.position.x, 3);
        Assert.Same(SystemGame.GetMech2(), m_enemy.GetInMech());
        Assert.True(m_enemy.GetInFriendlyMech());
        Assert.Same(mech1, m_player.GetInMech());
    }
}
