/*
 * Holds one commentator line: the kind of event it covers, which commentator speaks it and which
 * team it focuses on. Each frame Update lowers a countdown until Expired reports the line stale.
 * The static tables are indexed by the enum values, so VerifyAudioCue can match a cue name and
 * GetPriority can look up how the line ranks.
 */
using UnityEngine;


public class Comment
{
	public enum eCommentPriority
	{
		CPDismiss,
		CPWait,
		CPGivePriority,
		CPInterrupt
	}

	public enum eCommentType
	{
		CTNull,
		CTGeneral,
		CTGameIntro,
		CTGameStart,
		CTGameEnd,
		CTReplyAgree,
		CTReplyDisagree,
		CTReplyMisc,
		CTShooting,
		CTScore,
		CTGainPossession,
		CTLosePossession,
		CTReplay,
		CTShotMissed
	}

	/// <summary>
	/// Indexed by (int)eCommentType, so its order and count must match that enum's fourteen
	/// members.
	/// </summary>
	public static string[] CommentTypeNames =
    { 
        "Null",
        "General",
        "GameIntro",
        "GameStart", 
        "GameEnd", 
        "ReplyAgree", 
        "ReplyDisagree", 
        "ReplyMisc", 
        "Shooting", 
        "Score", 
        "GainsPossession", 
        "LosesPossession", 
        "Replay",
		"ShotMissed"
    };
	/// <summary>
	/// Also indexed by (int)eCommentType; for example CTScore, the tenth member, maps to
	/// CPInterrupt and CTReplay maps to CPWait.
	/// </summary>
	public static Comment.eCommentPriority[] CommentTypePriorities =
    {  
        Comment.eCommentPriority.CPDismiss,
        Comment.eCommentPriority.CPDismiss,
        Comment.eCommentPriority.CPGivePriority,
        Comment.eCommentPriority.CPGivePriority,
        Comment.eCommentPriority.CPGivePriority,
        Comment.eCommentPriority.CPDismiss,
        Comment.eCommentPriority.CPDismiss,
        Comment.eCommentPriority.CPDismiss,
        Comment.eCommentPriority.CPInterrupt,
        Comment.eCommentPriority.CPInterrupt,
        Comment.eCommentPriority.CPInterrupt,
        Comment.eCommentPriority.CPInterrupt,
        Comment.eCommentPriority.CPWait,
		Comment.eCommentPriority.CPInterrupt
    };

	// Depends on id ordering in audio cue... (naughty)
	public enum eCommentator
	{
		CPlayByPlay,
		CColour
	}
		public enum eCommentTeamFocus
	{
		CTFBoth,
		CTFTeam1,
		CTFTeam2
	}

	/// <summary>
	/// Indexed by (int)eCommentator: CPlayByPlay gives "pbp" and CColour gives "col".
	/// </summary>
	public static string[] CommentatorNames = { "pbp", "col" };

	public eCommentType CommentType;
	public eCommentTeamFocus TeamFocus;
	public eCommentator Commentator;
	/// <summary>
	/// Countdown in seconds that Update lowers by frame time; Expired turns true once it drops
	/// below zero.
	/// </summary>
	public float TimeLeft = SystemCommentator.m_maxQueueWaitTime;


	public Comment() { }

	public Comment(eCommentType commentType)
	{
		CommentType = commentType;
	}

	public Comment(eCommentType commentType, eCommentator commentator)
	{
		CommentType = commentType;
		Commentator = commentator;
	}

	public Comment(eCommentType commentType, eCommentator commentator, eCommentTeamFocus teamFocus)
	{
		CommentType = commentType;
		Commentator = commentator;
		TeamFocus = teamFocus;
	}

	public bool Expired()
	{
		return TimeLeft < 0.0f;
	}

	// Decrement timeleft
	public void Update()
	{
		TimeLeft -= Time.deltaTime;
	}

	// Check helper strings
	public bool VerifyAudioCue(string name)
	{
		// A cue matches only if it contains both the type name and the commentator name directly
		// followed by the team focus number; for CTScore, CColour and CTFTeam1 the name must
		// contain "Score" and "col1".
		return name.Contains(CommentTypeNames[(int)CommentType])
			&& name.Contains(CommentatorNames[(int)Commentator] + (int)TeamFocus);
	}

	public Comment.eCommentPriority GetPriority()
	{
		return CommentTypePriorities[(int)CommentType];
	}
}
