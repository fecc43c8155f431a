/*
 * Checks how devices join players in SystemGame's Join state and how one pad is split between two
 * players. Pad reads an InControl device by its index in InputManager.Devices. Roster prints the
 * four player slots as controller name plus shared-controller id, or - for an inactive slot, so a
 * whole assignment is compared as one string. The sharing setting is changed through SystemMain,
 * and SystemPlayers.Reset clears the roster between cases.
 */
using InControl;
using UnityEngine;
using Xunit;

public class JoinTests : GameTest
{
    private static InputDevice Pad(int i)
    {
        return InputManager.Devices[i];
    }

    private static string Roster()
    {
        // For example, Keyboard-1,-,-,- is slot 0 held by the keyboard with shared id -1, and the
        // other three slots empty.
        return string.Join(",", SystemPlayers.GetPlayers().ConvertAll(p => p.GetActive() ? p.GetController().Name + p.GetSharedControllerId() : "-"));
    }

    [Fact]
    public void EachTeamJoinsAndTheMatchCountsDownToTheGame()
    {
        ToGame();
        Assert.Equal("Join", State("SystemGame"));
        // Before anyone joins, the join marker is at x -30. The first player appears there on team
        // 0, and the marker then moves to x 30.
        Assert.Equal(new Vector3(-30.0f, 0.0f, 0.0f), GameObject.Find("JoinMarker").transform.position);

        string output = Run("1 U", "1");
        Assert.Contains("Assigned Keyboard to Player 0", output);
        PlayerWelvavel player = Find<PlayerWelvavel>();
        Assert.Equal(new Vector2(-30.0f, 0.0f), (Vector2)player.transform.position);
        Assert.Equal(0, player.GetTeam());
        Assert.Equal("Team0Idle", player.GetComponentInChildren<exSpriteAnimation>().GetCurrentAnimation().name);
        Assert.NotNull(GameObject.Find("JoinEffect(Clone)"));
        Assert.Equal(30.0f, GameObject.Find("JoinMarker").transform.position.x);
        Run("30");
        Assert.Equal("Join", State("SystemGame"));

        // A second player, on pad 1, leads to Countdown1, then CountdownZero with the start sound
        // and replay time running, then Game.
        output = Run("1 pad1.Action1", "70");
        Assert.Contains("Assigned Gamepad 1 to Player 1", output);
        Assert.Equal("Countdown1", State("SystemGame"));
        output = Run("60");
        Assert.Equal("CountdownZero", State("SystemGame"));
        Assert.Contains("sound: SoundGameStart", output);
        Assert.True(SystemReplay.deltaTime > 0.0f);
        Run("60");
        Assert.Equal("Game", State("SystemGame"));
        Assert.True(SystemGame.Instance.HasStarted());
        Run("300");
        Assert.Contains("sound: GameStart_", Output);
    }

    [Fact]
    public void ADeviceThatHasJoinedJoinsOnceAndAFullRosterTakesNoMore()
    {
        ToGame();
        // Repeated keyboard presses still leave a single keyboard player.
        Run("1 U", "1", "1 U", "1", "1 J", "1");
        Assert.Equal("Keyboard-1,-,-,-", Roster());
        SystemPlayers.Get.UnassignPlayer(0);
        Assert.Equal("-,-,-,-", Roster());
        // Unassigning slot 0 empties the roster, and device 0 is then reported as not assigned.
        Assert.False(SystemPlayers.Get.GetInputAssigned(Pad(0)));

        // Two pads split between the teams fill the roster, and the keyboard finds no place.
        SystemMain.SetSharedControllerSetting(eSharedControllerSetting.ForceOppositeTeam);
        // Each bumper press splits a pad into halves on two slots, so two pads fill all four, and
        // the keyboard press that follows adds no one.
        Run("1 pad1.LeftBumper", "1", "1 pad2.LeftBumper", "1", "1 U", "1");
        Assert.Equal("Gamepad 10,Gamepad 11,Gamepad 20,Gamepad 21", Roster());
    }

    [Fact]
    public void SharedPadsSplitByTheSharingMode()
    {
        SystemMain.SetSharedControllerSetting(eSharedControllerSetting.ForceSameTeam);
        ToGame();
        Run("1 pad1.LeftBumper", "1");
        // Under ForceSameTeam one bumper press gives the pad's two halves slots 0 and 2, as the
        // roster shows.
        Assert.Equal("Gamepad 10,-,Gamepad 11,-", Roster());

        // The keyboard takes a whole player even when sharing is forced.
        Run("1 U", "1");
        Assert.Equal("Gamepad 10,Keyboard-1,Gamepad 11,-", Roster());

        SystemMain.SetSharedControllerSetting(eSharedControllerSetting.ForceOppositeTeam);
        SystemPlayers.Reset();
        // Under ForceOppositeTeam pad 2's halves take slots 0 and 1.
        Run("1 pad2.RightBumper", "1");
        Assert.Equal("Gamepad 20,Gamepad 21,-,-", Roster());

        // A half already held is not claimed again, and a whole press needs a free device.
        Run("1 pad2.Action1", "1");
        Assert.Equal("Gamepad 20,Gamepad 21,-,-", Roster());

        SystemMain.SetSharedControllerSetting(eSharedControllerSetting.Enabled);
        SystemPlayers.Reset();
        // With sharing Enabled, RightBumper then LeftBumper on pad 1 put id 1 on slot 0 and id 0
        // on slot 1, so each bumper claims one half. UnassignController with id 1 then frees only
        // that half.
        Run("1 pad1.RightBumper", "1", "1 pad1.LeftBumper", "1");
        Assert.Equal("Gamepad 11,Gamepad 10,-,-", Roster());
        SystemPlayers.Get.UnassignController(Pad(1), 1);
        Assert.Equal("-,Gamepad 10,-,-", Roster());
    }

    [Fact]
    public void HalvesOfAPadReadTheirOwnStickAndButtons()
    {
        // Three PlayerData share the device at index 1: halves with ids 0 and 1, and a whole
        // assignment. A fourth, with no controller, reads a flattened direction of 0.
        PlayerData left = new PlayerData(0);
        PlayerData right = new PlayerData(1);
        PlayerData whole = new PlayerData(2);
        left.AssignController(Pad(1), 0);
        right.AssignController(Pad(1), 1);
        whole.AssignController(Pad(1));
        Assert.Equal(0.0f, new PlayerData(3).GetDirectionFlattened());

        // The left stick (0.3, 0.4) has length √(0.09 + 0.16) = 0.5, the id-0 half's flattened
        // direction. The id-1 half reads 0 and the whole pad -1. DPadLeft counts as A on the id-0
        // half and RightBumper as B on the id-1 half, while the whole pad sees neither button.
        Run("1 pad1.LeftStickX=0.3 pad1.LeftStickY=0.4 pad1.RightStickX=-0.03 pad1.RightStickY=0.9 pad1.DPadLeft pad1.RightBumper");
        Assert.Equal(0.5f, left.GetDirectionFlattened(), 4);
        Assert.Equal(0.0f, right.GetDirectionFlattened());
        Assert.Equal(-1.0f, whole.GetDirectionFlattened(), 4);
        Assert.True(left.GetButtonPressedA() && left.GetButtonA() && !left.GetButtonB());
        Assert.True(right.GetButtonPressedB() && right.GetButtonB() && !right.GetButtonA());
        Assert.False(whole.GetButtonA() || whole.GetButtonB());

        // One more line with nothing held releases A on the id-0 half and B on the id-1 half, each
        // only on its own button.
        Run("1");
        Assert.True(left.GetButtonReleasedA() && right.GetButtonReleasedB());
        Assert.False(left.GetButtonReleasedB() || right.GetButtonReleasedA());
    }
}
