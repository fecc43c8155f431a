/*
 * Drives one match through the states of a MenuStateMachine on the same object. Its enter and
 * update callbacks start audio, commentary and replay recording, record the winner when a ball
 * hits a target, and run the replay at a speed the players control. From Join until GameComplete,
 * Update spawns an object for each newly active player and moves the join marker. The idle
 * commentary state follows the match states: general a few seconds into Game, none at GameComplete
 * and EndWait, and replay while Replaying.
 */
using UnityEngine;
using System.Collections.Generic;

public class SystemGame : Singleton<SystemGame>
{	
	[SerializeField] private PlayerWelvavel.TeamSetup[] m_teamSetup;
	[SerializeField] private PlayerWelvavel.PlayerSetup[] m_playerSetup;
	
	[SerializeField] private Mech m_mech1;
	[SerializeField] private Mech m_mech2;

	[SerializeField] private Target m_target1;
	[SerializeField] private Target m_target2;

	[SerializeField] private GameObject m_winSpriteMech1;
	[SerializeField] private GameObject m_winSpriteMech2;

	[SerializeField] private GameObject m_textReplaySkip;
	
	[SerializeField] private GameObject m_prefabPlayer;
	[SerializeField] private GameObject m_prefabPlayerJoinEffect;
	[SerializeField] private Transform m_playerJoinFlashingThing;

	[SerializeField] private float m_gameEndWaitTime = 1f;
	[SerializeField] private float m_replayEndWaitTime = 1f;

	/// <summary>
	/// Passed to SystemReplay.Play as the replay's start time from the end.
	/// </summary>
	[SerializeField] private float m_replayStartTimeFromEnd = 60;
	[SerializeField] private float m_replayDefaultSpeed = 5f;
	/// <summary>
	/// Replay speeds reached at full backward or forward input; the default speed applies when
	/// there is no input.
	/// </summary>
	[SerializeField] private float m_replayMinSpeed = -20f;		
	[SerializeField] private float m_replayMaxSpeed = 20f;

	[SerializeField] private MinMaxRange m_wind = new MinMaxRange(-100, 100);

	[SerializeField] private AudioCue m_music;
	[SerializeField] private AudioCue m_musicReplay;
	[SerializeField] private AudioCue m_soundGameStart;
	[SerializeField] private AudioCue m_soundGoal;
	[SerializeField] private AudioCue m_soundAmbient;
	[SerializeField] private AudioCue m_soundControlOn;
	[SerializeField] private AudioCue m_soundControlOff;
	
	/// <summary>
	/// Seconds into Game before general idle commentary is switched on.
	/// </summary>
	[SerializeField] private float m_commentaryTimeBeforeCommentsStart = 5f;
	
	public static AudioCue GetSoundControlOn()
	{
		return Instance.m_soundControlOn;
	}
	
	public static AudioCue GetSoundControlOff()
	{
		return Instance.m_soundControlOff;
	}

	/// <summary>
	/// Finds the scene camera on first use and caches it.
	/// </summary>
	public static CameraGame GetCamera()
	{
		if( m_instance.m_camera == null )
		{
			m_instance.m_camera = FindObjectOfType<CameraGame>();
		}
		
		return m_instance.m_camera;
	}
	
	public static Mech GetMech1()
	{
		return m_instance.m_mech1;
	}

	public static Mech GetMech2()
	{
		return m_instance.m_mech2;
	}
	
	public bool HasStarted()
	{
		return m_started;
	}
	
	/// <summary>
	/// Goals are ignored once GameComplete has been entered. Hitting m_target1 sets the winner
	/// index to 0 and any other target sets it to 1; WinScoreboardIn and WinWait read this index.
	/// </summary>
	public void OnBallHitTarget(Target target)
	{		
		if(!m_gameOver)
		{
			SystemAudio.Play(m_soundGoal);
			
			SystemCommentator.Get.AddCommentToQueue(Comment.eCommentType.CTScore, Comment.eCommentTeamFocus.CTFBoth);
			
			m_winner = (target == m_target1) ? 0 : 1;
			m_states.QueueState("GameComplete");
		}
	}
	
	private void Awake()
	{
		SetSingleton();
	}

	private List<GameObject> m_players = new List<GameObject>();

	private MenuStateMachine m_states;
	private bool m_started;
	private bool m_gameOver;
	
	private CameraGame m_camera;
	private int m_winner;
	
	private AudioSource m_audioSourceAmbient;
	
	private List<Transform> m_clouds;

	private float m_textReplaySkipTimer;
	
	private void Start()
	{
		SystemPlayers.Reset();
		m_started = false;
		m_states = GetComponent<MenuStateMachine>();
		m_states.SetDelegateOnEnterState(OnEnterState);
		m_states.SetDelegateOnExitState(OnExitState);
		m_states.SetDelegateUpdateState(OnUpdateState);
		
		// In the editor, play goes straight to Game.
		if(Application.isEditor)
		{
			m_states.QueueState("Game");
		}
		
		m_textReplaySkip.SetActive(false);
		
		SystemAudio.PlayMusicSynced(m_music, 0.5f);
		
		// The game camera stays off until Game is entered.
		GetCamera().enabled = false;
	}

	private bool m_hasSetCommentatorIdle = false;

	/// <summary>
	/// Switches on the name of the state just entered; the arguments describe the previous state
	/// and are not used.
	/// </summary>
	private void OnEnterState(int oldStateId, string oldState)
	{
		switch(m_states.GetStateName())
		{
		case "Intro":
			if(m_soundAmbient != null)
			{
				m_audioSourceAmbient = SystemAudio.Play(m_soundAmbient);
			}
			break;
		case "Join":
			SystemCommentator.Get.AddCommentToQueue(Comment.eCommentType.CTGameIntro, Comment.eCommentTeamFocus.CTFBoth);
			break;
		case "CountdownZero":
			SystemAudio.Play(m_soundGameStart);
			SystemReplay.Record();
			SystemCommentator.Get.AddCommentToQueue(Comment.eCommentType.CTGameStart, Comment.eCommentTeamFocus.CTFBoth);
			break;
		case "Game":
			m_started = true;
			GetCamera().enabled = true;
			// Rearms the one-time switch to general commentary that OnUpdateState checks.
			m_hasSetCommentatorIdle = false;
			break;
		case "GameComplete":
			SystemCommentator.Get.SetIdleCommentaryState(SystemCommentator.eIdleCommentaryState.ICSNone);
			m_gameOver = true;
			SystemAudio.PlayMusicSynced(m_musicReplay, 0.5f);
			break;
		case "WinScoreboardIn":
			if( m_winner == 0 )
			{
				SystemCommentator.Get.AddCommentToQueue(Comment.eCommentType.CTGameEnd, Comment.eCommentTeamFocus.CTFTeam1 );
			}
			else
			{
				SystemCommentator.Get.AddCommentToQueue(Comment.eCommentType.CTGameEnd, Comment.eCommentTeamFocus.CTFTeam2 );
			}
			break;
		case "WinTeamsIn":
			break;
		case "WinWait":
			if( m_winner == 0 )
			{
				m_winSpriteMech1.SetActive(true);
			}
			else
			{
				m_winSpriteMech2.SetActive(true);
			}
			// Prepares the replay with the default speed and start offset, then pauses it and
			// sends it to its start, so it stays still while the win sprite shows.
			SystemReplay.Play(m_replayDefaultSpeed, m_replayStartTimeFromEnd);
			SystemReplay.Pause();
			SystemReplay.RewindToStart();

			m_mech1.OnGameComplete();
			m_mech2.OnGameComplete();

			break;
		case "Rewinding":
			SystemAudio.StopFade(m_audioSourceAmbient, 0.1f);
			SystemReplay.Rewind();
			break;
		case "Replaying":
			SystemCommentator.Get.SetIdleCommentaryState(SystemCommentator.eIdleCommentaryState.ICSReplay);
			SystemAudio.StopFade(m_audioSourceAmbient, 0.1f);
			SystemReplay.Play(m_replayDefaultSpeed, m_replayStartTimeFromEnd);
			break;
		case "EndWait":
			SystemCommentator.Get.SetIdleCommentaryState(SystemCommentator.eIdleCommentaryState.ICSNone);
			break;
		case "End":
			SystemMain.LoadLevel("SceneGame");
			break;
		}
	}
	
	private void OnExitState(int stateId, string state)
	{		
	}

	private float m_buttonHeldTimer;

	private void OnUpdateState(int stateId, string state)
	{
		switch(state)
		{
		case "Init":
			break;
		case "Join":
			// Countdown is queued once one active player has an even id and another has an odd
			// one, for example ids 0 and 3; two even ids alone do not start it.
			if( SystemPlayers.GetPlayers().Exists( (plr) => plr.GetActive() && plr.GetPlayerId()%2 == 0 ) )
			{
				if( SystemPlayers.GetPlayers().Exists( (plr) => plr.GetActive() && plr.GetPlayerId()%2 == 1 ) )
				{
					m_states.QueueState("Countdown");
				}
			}
			break;
		case "Game":
			if(m_states.GetStateTime() > m_commentaryTimeBeforeCommentsStart && !m_hasSetCommentatorIdle )
			{
				m_hasSetCommentatorIdle = true;
				SystemCommentator.Get.SetIdleCommentaryState(SystemCommentator.eIdleCommentaryState.ICSGeneral);
			}
			break;
		case "GameComplete":
			// Waits until commentary falls silent and m_gameEndWaitTime has passed.
			if(!SystemCommentator.Get.GetIsPlaying() && m_states.GetStateTime() > m_gameEndWaitTime)
			{
				m_states.QueueState("WinScoreboardIn");
			}
			break;
		case "Replaying":
			float replaySpeed = 0f;
			bool buttonPressed = false;

			// Every player's flattened direction is summed, and any player's A or B button counts
			// as a press.
			foreach(var plr in SystemPlayers.GetPlayers())
			{
				if(!buttonPressed)
				{
					buttonPressed = plr.GetButtonA() || plr.GetButtonB();
				}
				replaySpeed += plr.GetDirectionFlattened();
			}

			float animationSpeed = 5f;
			// The summed input is clamped to -1 to 1 and blends from the default speed toward the
			// minimum or the maximum. With the defaults, -0.5 gives 5 + (-20 - 5) * 0.5 = -7.5 and
			// 0.5 gives 12.5. The animation speed is the size of that direction's limit, which is
			// 20 either way.
			replaySpeed = Mathf.Clamp(replaySpeed, -1f, 1f);

			if(replaySpeed < 0f)
			{
				animationSpeed = -m_replayMinSpeed;
				replaySpeed = Mathf.Lerp(m_replayDefaultSpeed, m_replayMinSpeed, -replaySpeed);
			}
			else
			{
				animationSpeed = m_replayMaxSpeed;
				replaySpeed = Mathf.Lerp(m_replayDefaultSpeed, m_replayMaxSpeed, replaySpeed);
			}

			SystemReplay.SetPlaybackSpeed(replaySpeed, animationSpeed);

			if(buttonPressed)
			{
				m_textReplaySkip.SetActive(true);
				m_textReplaySkipTimer = 2f;
				// The hold timer adds up only on frames with a button down, and starts again when
				// every button is up, so separate presses do not add together.
				m_buttonHeldTimer += Time.deltaTime;
			}
			else
			{
				m_buttonHeldTimer = 0f;
			}
			
			// The skip hint stays up for 2 seconds after the last frame a button was down.
			m_textReplaySkipTimer -= Time.deltaTime;
			if(m_textReplaySkipTimer <= 0f)
			{
				m_textReplaySkip.SetActive(false);
			}

			// Reaching the end of the replay queues EndWait. Holding a button past 2 seconds
			// pauses the replay and queues EndWipe, and past 3 seconds EndWait is queued as well,
			// ahead of EndWipe in the same frame.
			if(SystemReplay.GetReplayAtEnd() || m_buttonHeldTimer > 3f)
			{
				m_states.QueueState("EndWait");
			}
			if( m_buttonHeldTimer > 2f)
			{
				SystemReplay.Pause();
				m_states.QueueState("EndWipe");
			}

			break;
		case "EndWait":
			// Waits until commentary is silent and m_replayEndWaitTime has passed.
			if(!SystemCommentator.Get.GetIsPlaying() && m_states.GetStateTime() > m_replayEndWaitTime)
			{
				m_states.QueueState("EndWipe");
			}
			break;
		}
	}

	void Update()
	{
		// Relies on the state ids being ordered, so that every state from Join up to but not
		// including GameComplete falls in this range.
		if(m_states.GetState() >= m_states.GetStateId("Join") && m_states.GetState() < m_states.GetStateId("GameComplete"))
		{
			SystemPlayers.Get.CheckForAssignment();

			for(int i = 0; i < SystemPlayers.GetPlayers().Count; ++i)
			{
				// Players at list indexes beyond the number of setups are skipped.
				if(i < m_playerSetup.Length)
				{
					PlayerData plr = SystemPlayers.GetPlayers()[i];

					if(plr.GetActive() && plr.GetGameObject() == null)
					{
						// The setup is looked up by player id, while Initialise receives the list
						// index i.
						PlayerWelvavel.PlayerSetup pl = m_playerSetup[plr.GetPlayerId()];

						GameObject obj= Instantiate(m_prefabPlayer, pl.m_spawnPos.WithZ(0f), Quaternion.identity) as GameObject;
						obj.GetComponent<PlayerWelvavel>().Initialise(i, pl, m_teamSetup[pl.m_team]);

						plr.SetGameObject(obj);
						m_players.Add(obj);

						Instantiate(m_prefabPlayerJoinEffect, pl.m_spawnPos.WithZ(0f), Quaternion.identity);
					}
				}
			}
			
			PlayerData plr_unassigned = SystemPlayers.Get.FindUnassignedPlayer();
			// The join marker moves to the spawn point of the next unassigned player, but only
			// while the marker is shown and that id has a setup.
			if(plr_unassigned != null && m_playerJoinFlashingThing.gameObject.activeSelf)
			{
				if(plr_unassigned.GetPlayerId() < m_playerSetup.Length)
				{
					m_playerJoinFlashingThing.position = m_playerSetup[plr_unassigned.GetPlayerId()].m_spawnPos.WithZ(0f);
				}
			}
		}

		// Escape during the replay or rewind skips to EndWait; in any other state it loads the
		// main menu scene.
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			if(m_states.GetStateName() == "Replaying" || m_states.GetStateName() == "Rewinding")
			{
				SystemReplay.Pause();
				m_states.QueueState("EndWait");
			}
			else
			{
				SystemMain.LoadLevel("SceneMenuMain");
			}
		}
	}
}
