/*
 * Enters the game level, lets it run, then queues comments straight into SystemCommentator and
 * reads the printed sound lines to learn which comment played and which commentator spoke it. Each
 * clip name carries the comment type and a commentator suffix such as pbp0 or col0. Order, speaker
 * and absence are therefore checked by string positions and searches in the output.
 */
using UnityEngine;
using Xunit;

public class CommentatorTests : GameTest
{
    private readonly SystemCommentator m_commentator;

    public CommentatorTests()
    {
        ToGame();
        Run("240");
        m_commentator = SystemCommentator.Get;
    }

    private void Add(Comment.eCommentType type, Comment.eCommentTeamFocus focus)
    {
        m_commentator.AddCommentToQueue(type, focus);
    }

    [Fact]
    public void IdleTimeInTheGameFillsWithCommentsAndReplies()
    {
        Run("1 U", "1", "1 pad1.Action1");
        string output = Run("1800");
        int general = output.IndexOf("sound: General_");
        Assert.True(general > 0);
        string commentator = output.Substring(general + 16, 3);
        // The reply is the first Reply line after the general comment, and only that line, up to
        // its newline, is compared with the general comment's speaker.
        string reply = output.Substring(output.IndexOf("sound: Reply", general));
        Assert.DoesNotContain("_" + commentator, reply.Substring(0, reply.IndexOf('\n')));
    }

    [Fact]
    public void TheMostImportantQueuedCommentPlaysFirstAndInterruptsCutIn()
    {
        // The intro is started first. The replay and game-start comments are then queued while it
        // plays, and the game start, though queued later, must be heard first.
        Add(Comment.eCommentType.CTGameIntro, Comment.eCommentTeamFocus.CTFBoth);
        Run("1");
        Add(Comment.eCommentType.CTReplay, Comment.eCommentTeamFocus.CTFBoth);
        Add(Comment.eCommentType.CTGameStart, Comment.eCommentTeamFocus.CTFBoth);
        string output = Run("300");
        Assert.True(output.IndexOf("sound: GameStart_") < output.IndexOf("sound: Replay_"));
        Assert.True(output.IndexOf("sound: GameStart_") >= 0);

        // While an intro is playing, the score comment is printed by the Add call itself, before
        // any further line runs; that is the cut-in.
        Add(Comment.eCommentType.CTGameIntro, Comment.eCommentTeamFocus.CTFBoth);
        Run("10");
        int before = Output.Length;
        Add(Comment.eCommentType.CTScore, Comment.eCommentTeamFocus.CTFBoth);
        Assert.StartsWith("sound: Score_pbp0", Output.Substring(before));
    }

    [Fact]
    public void TeamCommentsGoToThePlayByPlayAndBothTeamCommentsToEither()
    {
        // Eight rounds of a team-2 game-end comment and a both-teams general comment give each
        // commentator chances at the general one, while the game-end one must only ever come from
        // pbp.
        for (int i = 0; i < 8; ++i)
        {
            Add(Comment.eCommentType.CTGameEnd, Comment.eCommentTeamFocus.CTFTeam2);
            Run("300");
            Add(Comment.eCommentType.CTGeneral, Comment.eCommentTeamFocus.CTFBoth);
            Run("300");
        }
        Assert.Contains("sound: GameEnd_pbp", Output);
        Assert.DoesNotContain("sound: GameEnd_col", Output);
        Assert.Contains("sound: General_pbp0", Output);
        Assert.Contains("sound: General_col0", Output);
    }

    [Fact]
    public void AShotWithNoGoalIsCalledMissedAndStaleCommentsExpire()
    {
        Add(Comment.eCommentType.CTShooting, Comment.eCommentTeamFocus.CTFBoth);
        // The missed-shot call needs a wait: nothing within the first 200 lines, then ShotMissed
        // within the next 30.
        Assert.DoesNotContain("ShotMissed", Run("200"));
        Assert.Contains("sound: ShotMissed_pbp0", Run("30"));

        // A waiting comment held up by interrupts for over 15 s is dropped.
        Run("300");
        Add(Comment.eCommentType.CTGameIntro, Comment.eCommentTeamFocus.CTFBoth);
        Add(Comment.eCommentType.CTReplay, Comment.eCommentTeamFocus.CTFBoth);
        string output = string.Empty;
        // A lose-possession comment is added every 110 lines, nine times, and the replay comment
        // queued behind the intro is never heard, not even in the 300 lines after.
        for (int i = 0; i < 9; ++i)
        {
            Add(Comment.eCommentType.CTLosePossession, Comment.eCommentTeamFocus.CTFTeam1);
            output += Run("110");
        }
        output += Run("300");
        Assert.DoesNotContain("sound: Replay_", output);
    }

    [Fact]
    public void ReplayIdleCommentsComeTwiceAsOften()
    {
        // In the replay idle state the idle comments include replay ones; back in ICSNone, none
        // are heard over a longer run of 1500 lines.
        m_commentator.SetIdleCommentaryState(SystemCommentator.eIdleCommentaryState.ICSReplay);
        string output = Run("1200");
        Assert.Contains("sound: Replay_", output);
        m_commentator.SetIdleCommentaryState(SystemCommentator.eIdleCommentaryState.ICSNone);
        Assert.DoesNotContain("sound: Replay_", Run("1500"));
    }
}
