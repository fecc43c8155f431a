/*
 * Runs match commentary as a queue of Comment objects that are played one at a time through
 * SystemAudio. Game code calls the public AddCommentToQueue, which picks the commentator and may
 * widen the team focus. The private overload then plays the comment at once, interrupts the
 * current clip, or queues and sorts it. Each frame, Update releases a finished clip, announces
 * missed shots, checks the mechs for possession changes, plays the next queued or idle comment,
 * and drops expired ones. A clip that starts while the queue is empty can prompt a reply from the
 * other commentator.
 */
using UnityEngine;
using System.Collections.Generic;

public class SystemCommentator : Singleton<SystemCommentator>
{
	public static float m_maxQueueWaitTime = 15f;

	/// <summary>
	/// Seconds after the last possession, score or missed-shot reset before Update checks the mechs
	/// for possession changes again.
	/// </summary>
	[SerializeField] private float m_PossessionCommentCooldown = 5f;
	/// <summary>
	/// Seconds a shooting comment may go without a score comment before a missed shot is announced.
	/// </summary>
	[SerializeField] private float m_TimeToDeclareShotMiss = 3.5f;

	/// <summary>
	/// Chooses what Update queues when the idle timer runs out: general chatter during play, replay
	/// commentary during the replay, and nothing for ICSNone.
	/// </summary>
	public enum eIdleCommentaryState
	{
		ICSNone,
		ICSGeneral,
		ICSReplay
	}

	private List<Comment> m_commentQueue = new List<Comment>();

	/// <summary>
	/// True only while the clip of the current comment is still sounding; SystemGame polls this to
	/// wait for commentary to finish before it moves on.
	/// </summary>
	public bool GetIsPlaying()
	{
		if(m_playing != null)
		{
			return m_playing.isPlaying;
		}
		return false;
	}
	
	public void SetIdleCommentaryState(eIdleCommentaryState newState)
	{
		m_idleCommentaryState = newState;
	}
	
	/// <summary>
	/// Comments that interrupt, name one team or introduce the game go to the play-by-play
	/// commentator; the rest go to either commentator by chance. Random.Range with ints excludes
	/// its maximum, so it yields 1 to 9. Game end widens the focus to both teams on 1 to 4, a 4 in
	/// 9 chance, and possession changes on 1 to 3, a 3 in 9 chance.
	/// </summary>
	public void AddCommentToQueue(Comment.eCommentType commentType, Comment.eCommentTeamFocus teamFocus)
	{	
		// pick the commentators
		if(Comment.CommentTypePriorities[(int)commentType] == Comment.eCommentPriority.CPInterrupt
			|| teamFocus != Comment.eCommentTeamFocus.CTFBoth
			|| commentType == Comment.eCommentType.CTGameIntro)
		{
			// always choose a play by play
			Comment.eCommentator replyWith = Comment.eCommentator.CPlayByPlay;
			Comment.eCommentTeamFocus newTeamFocus = teamFocus;
			switch(commentType)
			{
			// Starts the shot clock that Update uses to declare a miss.
			case Comment.eCommentType.CTShooting:
				m_shotTaken = true;
				break;
			case Comment.eCommentType.CTScore:
				// A score settles the pending shot and restarts the possession cooldown, so
				// neither a miss nor a possession comment follows straight after it.
				m_timeSinceShotTaken = 0f;
				m_shotTaken = false;
				m_timeSincePossessionComment = 0f;
				break;
			case Comment.eCommentType.CTGameEnd:
				if( Random.Range(1,10) <= 4 )
				{
					newTeamFocus = Comment.eCommentTeamFocus.CTFBoth;
				}
				break;
			case Comment.eCommentType.CTGainPossession:
				if( Random.Range(1,10) <= 3 )
				{
					newTeamFocus = Comment.eCommentTeamFocus.CTFBoth;
				}
				break;
			case Comment.eCommentType.CTLosePossession:
				if( Random.Range(1,10) <= 3 )
				{
					newTeamFocus = Comment.eCommentTeamFocus.CTFBoth;
				}
				break;
			}

			AddCommentToQueue(commentType, replyWith, newTeamFocus);
		}
		else
		{
			// Play-by-play chance out of the values 1 to 9. The default of 5 passes 1 to 5, a 5 in
			// 9 chance. Replay at 3.5 and general at 3.2 both pass only 1 to 3, a 3 in 9 chance.
			// Game start at 2 gives 2 in 9.
			float percentage = 5f;

			switch(commentType)
			{
			case Comment.eCommentType.CTReplay:
				percentage = 3.5f;
				break;
			case Comment.eCommentType.CTGameStart:
				percentage = 2f;
				break;
			case Comment.eCommentType.CTGeneral:
				percentage = 3.2f;
				break;
			}

			if( Random.Range(1,10) <= percentage )
			{
				AddCommentToQueue(commentType, Comment.eCommentator.CPlayByPlay, Comment.eCommentTeamFocus.CTFBoth);
			}
			else
			{
				AddCommentToQueue(commentType, Comment.eCommentator.CColour, Comment.eCommentTeamFocus.CTFBoth);
			}
		}
	}

	private void Awake()
	{
		SetSingleton();

		m_timeTillIdleComment = Random.Range(m_minIdleTime, m_maxIdleTime);
	}

	private void Update()
	{
		// The idle timer keeps falling even while a clip plays and is reset only when PlayClip
		// starts a clip. If an idle comment fails to play, the timer stays negative and the idle
		// comment is tried again on the next free frame.
		m_timeTillIdleComment -= Time.deltaTime;

		if(m_playing != null)
		{
			// Releasing the finished source is what lets the queue advance later in this same
			// frame.
			if(m_playing.isPlaying == false)
			{
				m_playing = null; 
			}
		}

		m_timeSincePossessionComment += Time.deltaTime;

		// While a shot is pending, possession is not evaluated at all.
		if(m_shotTaken)
		{
			m_timeSinceShotTaken += Time.deltaTime;

			if( m_timeSinceShotTaken > m_TimeToDeclareShotMiss )
			{
				AddCommentToQueue(Comment.eCommentType.CTShotMissed, Comment.eCommentTeamFocus.CTFBoth);
				m_shotTaken = false;
				m_timeSinceShotTaken = 0f;
				
				m_timeSincePossessionComment = 0f;
			}
		}
		else if(m_timeSincePossessionComment > m_PossessionCommentCooldown)
		{
			// Both mechs are checked in the same frame, so each can queue a possession comment
			// before the cooldown reset takes effect.
			EvaluateMechBallPossession(SystemGame.GetMech1(), Comment.eCommentTeamFocus.CTFTeam1);
			EvaluateMechBallPossession(SystemGame.GetMech2(), Comment.eCommentTeamFocus.CTFTeam2);
		}

		if(m_playing == null)
		{
			if(m_commentQueue.Count > 0)
			{
				// After the sort, the last entry holds the highest priority with the least time left.
				Comment comment = m_commentQueue[m_commentQueue.Count - 1];
				m_commentQueue.Remove(comment);
				PlayClip(comment);
			}
			else if(m_timeTillIdleComment < 0f)
			{
				// ICSNone queues nothing, and the timer then stays below zero until some clip
				// plays.
				switch(m_idleCommentaryState)
				{
				case eIdleCommentaryState.ICSGeneral:
					AddCommentToQueue(Comment.eCommentType.CTGeneral, Comment.eCommentTeamFocus.CTFBoth);
					break;
				case eIdleCommentaryState.ICSReplay:
					AddCommentToQueue(Comment.eCommentType.CTReplay, Comment.eCommentTeamFocus.CTFBoth);
					break;
				}
			}
		}
		
		// Each waiting comment is updated every frame, and those reporting Expired are removed
		// before the next frame can pick them.
		if(m_commentQueue.Count > 0)
		{
			foreach(Comment comment in m_commentQueue)
			{
				comment.Update();
			}
		
			m_commentQueue.RemoveAll( comment => comment.Expired() );
		}
	}

	/// <summary>
	/// Scans every cue object and keeps the last one whose name the comment accepts, or null if
	/// none match.
	/// </summary>
	private AudioCue GetAudioCue(Comment comment)
	{
		AudioCue audioCue = null;
	
		foreach(GameObject obj in m_audioCues)
		{
			if(comment.VerifyAudioCue(obj.name))
			{
				audioCue = obj.GetComponent<AudioCue>();
			}
		}
	
		return audioCue;
	}

	[SerializeField] private List<GameObject> m_audioCues = new List<GameObject>();

	/// <summary>
	/// Plays the comment's cue if it has sounds and logs otherwise. Starting a clip draws a new
	/// idle delay between m_minIdleTime and m_maxIdleTime, which is scaled in replay state: with
	/// the defaults, 10 to 20 seconds becomes 5 to 10.
	/// </summary>
	private void PlayClip(Comment comment)
	{
		AudioCue cue = GetAudioCue(comment);
	
		if(cue != null && cue.m_sounds.Count > 0)
		{
			m_playing = SystemAudio.Play(cue);
			
			m_timeTillIdleComment = Random.Range(m_minIdleTime, m_maxIdleTime);

			if(m_idleCommentaryState == eIdleCommentaryState.ICSReplay)
			{
				m_timeTillIdleComment *= m_replayTimeIntervalMultiplier;
			}
			
			// A reply is generated only when nothing else is waiting, so queued comments are not
			// pushed back. The reply is later played through PlayClip too, so it can prompt a
			// reply of its own.
			if(m_commentQueue.Count == 0 && m_playing != null)
			{
				if(comment.Commentator == Comment.eCommentator.CPlayByPlay)
				{
					GenerateReply(Comment.eCommentator.CColour);
				}
				else
				{
					GenerateReply(Comment.eCommentator.CPlayByPlay);
				}		
			}
		}			
		else
		{
			Debug.Log("comment not played: " + comment.CommentType + ", " + comment.Commentator + ", " + comment.TeamFocus );
		}
	}

	/// <summary>
	/// Comments of dismiss priority are never queued here, and any new comment clears queued
	/// dismiss ones; those can reach the queue only through the direct Add when it is empty.
	/// Sorting with CommentComparer keeps the next comment to play at the end of the list.
	/// </summary>
	private void AddCommentAndSortQueue(Comment comment)
	{
		if(comment.GetPriority() != Comment.eCommentPriority.CPDismiss)
		{
			m_commentQueue.RemoveAll( item => item.GetPriority() == Comment.eCommentPriority.CPDismiss );
		
			m_commentQueue.Add(comment);

			m_commentQueue.Sort(new CommentComparer());
		}
	}

	private void AddCommentToQueue(Comment.eCommentType commentType, Comment.eCommentator commentator, Comment.eCommentTeamFocus teamFocus)
	{
		Comment com = new Comment(commentType, commentator, teamFocus);
	
		if(commentType == Comment.eCommentType.CTGainPossession
			|| commentType == Comment.eCommentType.CTLosePossession)
		{
			m_timeSincePossessionComment = 0f; // was interrupted anyway
		}

		if(m_playing == null) // nothing is playing, just play
		{
			if( m_commentQueue.Count == 0)
			{
				PlayClip(com);
			}
			else // queue has comments in it, sort it
			{
				AddCommentAndSortQueue(com);
			}
		}
		else if(Comment.CommentTypePriorities[(int)commentType] == Comment.eCommentPriority.CPInterrupt)
		{
			m_playing.Stop();
			PlayClip( com );
		}
		else if( m_commentQueue.Count == 0 )
		{
			// A single waiting comment needs no sort, so it also skips the dismiss filter.
			m_commentQueue.Add(com);
		}
		else
		{				
			AddCommentAndSortQueue(com);
		}
	}

	/// <summary>
	/// Acts only during general commentary. A gain or loss between 1 and 3 seconds ago queues a
	/// play-by-play comment for that team, with gain checked first. Calling the private overload
	/// skips the chance of widening the focus to both teams.
	/// </summary>
	private void EvaluateMechBallPossession(Mech mech, Comment.eCommentTeamFocus teamFocus)
	{
		if (m_idleCommentaryState == eIdleCommentaryState.ICSGeneral)
		{
			if(mech.GetTimeSinceBallGained() > 1.0f && mech.GetTimeSinceBallGained() < 3.0f )
			{
				AddCommentToQueue(Comment.eCommentType.CTGainPossession, Comment.eCommentator.CPlayByPlay, teamFocus);
			}
			else if(mech.GetTimeSinceBallLost() > 1.0f && mech.GetTimeSinceBallLost() < 3.0f)
			{
				AddCommentToQueue(Comment.eCommentType.CTLosePossession, Comment.eCommentator.CPlayByPlay, teamFocus);
			}
		}
	}
	
	/// <summary>
	/// Picks a reply type from the digit at the end of the playing source's name. Random.Range(0,6)
	/// yields 0 to 5. For 3 and 5, values 0 to 3 give misc, a 4 in 6 chance. For 7, values 0 to 2
	/// give misc, 3 and 4 give disagree, and 5 gives agree. A name that does not end in a digit
	/// from 1 to 7 gets no reply.
	/// </summary>
	private void GenerateReply(Comment.eCommentator replyingCommentator)
	{
		string number = m_playing.name.Substring( m_playing.name.Length-1 );
		int val = 0;
		
		if(int.TryParse(number, out val))
		{
			Comment.eCommentType replyCommentType = Comment.eCommentType.CTNull;
			int randomVal = Mathf.CeilToInt(Random.Range(0,6));

			switch(val)
			{
			case 1:
				replyCommentType = Comment.eCommentType.CTReplyMisc;
				break;
			case 2:
				replyCommentType = Comment.eCommentType.CTReplyDisagree;
				break;
			case 3:
				if(randomVal <= 3)
				{
					replyCommentType = Comment.eCommentType.CTReplyMisc;
				}
				else
				{
					replyCommentType = Comment.eCommentType.CTReplyDisagree;
				}
				break;
			case 4:
				replyCommentType = Comment.eCommentType.CTReplyAgree;
				break;
			case 5:
				if(randomVal <= 3)
				{
					replyCommentType = Comment.eCommentType.CTReplyMisc;
				}
				else
				{
					replyCommentType = Comment.eCommentType.CTReplyAgree;
				}
				break;
			case 6:
				if(randomVal <= 3)
				{
					replyCommentType = Comment.eCommentType.CTReplyDisagree;
				}
				else
				{
					replyCommentType = Comment.eCommentType.CTReplyAgree;
				}
				break;
			case 7:
				if(randomVal <= 2)
				{
					replyCommentType = Comment.eCommentType.CTReplyMisc;
				}
				else if(randomVal <= 4)
				{
					replyCommentType = Comment.eCommentType.CTReplyDisagree;
				}
				else
				{
					replyCommentType = Comment.eCommentType.CTReplyAgree;
				}
				break;					
			}
		
			if(replyCommentType != Comment.eCommentType.CTNull)
			{
				if(Random.Range(0,10) > 9)
				{
					replyCommentType = Comment.eCommentType.CTReplyDisagree;
				}
				
				// A clip is playing at this point, so the reply queues behind it unless its type
				// interrupts.
				AddCommentToQueue(replyCommentType, replyingCommentator, Comment.eCommentTeamFocus.CTFBoth);
			}
		}
	}
	
	/// <summary>
	/// Bounds, in seconds, of the random delay between idle comments.
	/// </summary>
	[SerializeField] private float m_minIdleTime = 10f;
	[SerializeField] private float m_maxIdleTime = 20f;
	/// <summary>
	/// Scales the idle delay while the idle state is ICSReplay.
	/// </summary>
	[SerializeField] private float m_replayTimeIntervalMultiplier = 0.5f;

	private float m_timeSincePossessionComment = 0f;
	private float m_timeSinceShotTaken = 0.0f;
	private bool m_shotTaken = false;
	
	private eIdleCommentaryState m_idleCommentaryState = eIdleCommentaryState.ICSNone;
	/// <summary>
	/// Source of the comment being heard; null when nothing is playing.
	/// </summary>
	private AudioSource m_playing = null;
	private float m_timeTillIdleComment = 0.0f;
}
