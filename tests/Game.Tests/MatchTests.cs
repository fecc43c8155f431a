/*
 * Starts a match and follows a goal through SystemGame's states: GameComplete, the win scoreboard,
 * the replay, the wipe and a fresh SceneGame. Score moves the ball onto Target1 and returns what
 * two lines print. RunUntil runs one line at a time until SystemGame's state machine reports the
 * named state; it fails if the state has not come within the limit, and it returns all output on
 * the way. The other tests skip the replay with a held button or Escape.
 */
using UnityEngine;
using Xunit;

public class MatchTests : GameTest
{
    private readonly Transform m_ball;
    private readonly PlayerWelvavel m_player;

    public MatchTests()
    {
        StartMatch();
        m_ball = GameObject.Find("Ball").transform;
        m_player = Find<PlayerWelvavel>();
    }

    private string Score()
    {
        m_ball.position = GameObject.Find("Target1").transform.position;
        return Run("2");
    }

    private string RunUntil(string state, int frames)
    {
        string output = string.Empty;
        for (int i = 0; i < frames && State("SystemGame") != state; ++i)
        {
            output += Run("1");
        }
        Assert.Equal(state, State("SystemGame"));
        return output;
    }

    [Fact]
    public void AGoalEndsTheMatchThroughTheReplayIntoANewMatch()
    {
        // The first goal plays the goal sound, the score comment and the replay music, and puts
        // SystemGame in GameComplete.
        Run("20 K");
        string output = Score();
        Assert.Contains("sound: SoundGoal", output);
        Assert.Contains("sound: Score_pbp0", output);
        Assert.Equal("GameComplete", State("SystemGame"));
        Assert.Contains("sound: MusicReplay", output);

        // Another goal changes nothing now.
        m_ball.position = Vector3.zero;
        Run("2");
        // Once the match is complete, a second goal plays no goal sound.
        Assert.DoesNotContain("SoundGoal", Score());

        Assert.Contains("sound: GameEnd_", RunUntil("WinScoreboardIn", 300) + Run("1"));
        RunUntil("WinWait", 200);
        Assert.True(GameObject.Find("WinMech1").activeSelf);
        Assert.Null(GameObject.Find("WinMech2"));
        RunUntil("Replaying", 300);
        Assert.True(SystemReplay.GetReplaying());
        // During the replay the player is back left of x -29; once EndWait is reached it is right
        // of that again.
        Assert.True(m_player.transform.position.x < -29.0f);

        RunUntil("EndWait", 600);
        Assert.True(m_player.transform.position.x > -29.0f);
        RunUntil("EndWipe", 600);
        // 61 lines after EndWipe the game level loads again, and two lines later SystemGame is in
        // Init with no active players.
        Assert.Contains("level: SceneGame", Run("61"));
        Run("2");
        Assert.Equal("Init", State("SystemGame"));
        Assert.Equal(0, SystemPlayers.GetNumActivePlayers());
    }

    [Fact]
    public void AHeldButtonSkipsTheReplayAndTheStickSetsItsSpeed()
    {
        Run("600");
        Score();
        RunUntil("Replaying", 900);
        // Pad 1's stick held full left sets the replay's target speed to -20.
        Run("30 pad1.LeftStickX=-1");
        float speed = Get<float>(SystemReplay.Instance, "m_speedTarget");
        Assert.Equal(-20.0f, speed);

        // Holding Action1 shows ReplaySkip; held longer, it jumps to EndWipe, and 130 lines later
        // ReplaySkip is no longer found.
        Run("60 pad1.Action1");
        Assert.True(GameObject.Find("ReplaySkip").activeSelf);
        Run("70 pad1.Action1");
        Assert.Equal("EndWipe", State("SystemGame"));
        Run("130");
        Assert.Null(GameObject.Find("ReplaySkip"));
    }

    [Fact]
    public void EscapeSkipsTheReplayAndOtherwiseLeavesForTheMenu()
    {
        Score();
        RunUntil("Rewinding", 900);
        // Escape during rewinding goes straight to EndWait with replay time stopped, while Escape
        // in a running match loads the main menu.
        Run("1 Escape", "1");
        Assert.Equal("EndWait", State("SystemGame"));
        Assert.Equal(0.0f, SystemReplay.deltaTime);

        StartMatch();
        Assert.Contains("level: SceneMenuMain", Run("1 Escape", "1"));
    }
}
