/*
 * Runs a menu as an ordered list of named states, moving between them on timers, on the end of a
 * sprite animation, on confirm or back input, or on calls from other code. Every switch goes
 * through SetState, which calls the exit callback with the new state, swaps the index, then in
 * OnEnterState shows, animates and hides objects, plays a sound and calls the enter callback with
 * the old state. Start must run before any transition, since it resolves next and back state names
 * to indices and registers clips on animated objects. Without an explicit next or back state,
 * transitions step to the neighbouring index in m_states.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using InControl;

/// <summary>
/// One animation step run when a state is entered: a sprite clip to play on m_object, a transition
/// index for its TransitionLerpPos, and a state name sent to it as MsgSetState.
/// </summary>
[Serializable]
public class MenuStateActionAnimate
{
	public GameObject m_object = null;
	[HideInInspector] public exSpriteAnimation 	m_animatedObject = null;		// Cache: Animation on object

	[HideInInspector] public TransitionLerpPos 	m_transitionObject = null;
	/// <summary>
	/// Only values of zero or more make Start look up the TransitionLerpPos on m_object.
	/// </summary>
	public int									m_transitionId = -1;

	public exSpriteAnimClip 		m_animation = null;
	public string 					m_state = null;
};

/// <summary>
/// One menu state as edited in the inspector; its position in m_states also sets the default
/// forward and back order.
/// </summary>
[Serializable]
public class MenuState
{
	public string 	m_name = string.Empty;
	public string	m_nextState = string.Empty;
	public string 	m_backState = string.Empty;

	public exSpriteAnimation	m_transitionOnAnimFinishObject = null;
	public bool		m_transitionOnInput = false;
	/// <summary>
	/// This and m_backTransitionOnTime are seconds of state time; zero or less disables the timer.
	/// </summary>
	public float 	m_transitionOnTime = 0;	

	public bool		m_backTransitionOnInput = false;
	public float 	m_backTransitionOnTime = 0;	
	/// <summary>
	/// When set, entering this state from a higher index immediately moves on to its back target,
	/// so the state is passed over while going backwards.
	/// </summary>
	public bool		m_backTransitionInstant = false;

	public AudioCue m_sound = null;

	public List<GameObject> m_turnOn = null;
	public List<GameObject> m_turnOff = null;
	public List<MenuStateActionAnimate> m_animate = null;

	// Cache
	[HideInInspector] public int m_nextStateId = -1;
	/// <summary>
	/// Filled by Start from m_nextState and m_backState; -1 means no explicit target, so the
	/// neighbouring index is used.
	/// </summary>
	[HideInInspector] public int m_backStateId = -1;
};

public class MenuStateMachine : MonoBehaviour
{
	public List<MenuState> m_states = new List<MenuState> ();

	// old state, old state name
	public delegate void DelegateOnEnterState( int oldStateId, string oldStateName );

	// new state, new state name
	public delegate void DelegateOnExitState( int newStateId, string newStateName );	

	// state, stateName
	public delegate void DelegateUpdateState( int stateId, string stateName );	

	// state, stateName
	private DelegateUpdateState 			m_delegateUpdateState = null;

	private DelegateOnEnterState 			m_delegateOnEnterState = null;
	private DelegateOnExitState 			m_delegateOnExitState = null;

	/// <summary>
	/// Seconds spent in the current state; reset to zero at the end of each SetState.
	/// </summary>
	private float m_stateTime = 0;

	/// <summary>
	/// -1 until Start enters state 0.
	/// </summary>
	private int m_state = -1;
	/// <summary>
	/// Index applied at the end of the next Update; -1 means nothing is queued.
	/// </summary>
	private int m_stateQueued = -1;

	// Transition on animate end
	private exSpriteAnimState m_stateTransitionOnAnimEndAnimation = null;

	private static readonly string STR_MSGSETSTATE	= "MsgSetState";
	private static readonly string STR_KEYBOARD		= "Keyboard";

	/// <summary>
	/// -1 means no player is assigned, so input is read from the active InControl device.
	/// </summary>
	int m_playerId = -1;



	/////////////////////////////////////////
	// Public

	public void SetPlayerId( int playerId ) 			{ m_playerId = playerId; }

	public void SetDelegateUpdateState( DelegateUpdateState delegateUpdateState ) 	{ m_delegateUpdateState = delegateUpdateState; }
	public void SetDelegateOnEnterState( DelegateOnEnterState delegateOnEnterState ) { m_delegateOnEnterState = delegateOnEnterState; }
	public void SetDelegateOnExitState( DelegateOnExitState delegateOnExitState ) 	{ m_delegateOnExitState = delegateOnExitState; }

	public int GetState() 								{ return m_state; }
	public string GetStateName() 						{ return m_state == -1 ? string.Empty : m_states[ m_state ].m_name; }
	public float GetStateTime() 						{ return m_stateTime; }

	// Return -1 if not found
	public int GetStateId( string stateName ) 			
	{ 
		// Linear search by name; with duplicate names the first match wins.
		for( int s=0; s < m_states.Count; s++ ) {			
			if( stateName == m_states[ s ].m_name ) {
				return s;
			}
		}

		return -1;
	}

	public void SetStateIfFound( string stateName )
	{
		int newState = GetStateId( stateName );
		if( newState != -1 ) {
			SetState( newState );
		}
	}

	/// <summary>
	/// Unlike SetStateIfFound, an unknown name is logged as an error rather than ignored.
	/// </summary>
	public void SetState( string stateName ) 			
	{ 
		int newState = GetStateId( stateName );
		if( newState != -1 ) {
			SetState( newState );
		} 
		else {
			Debug.LogError( "Tried to set invalid state name: " + stateName );
		}
	}

	public void TraverseToState( string state )
	{
		// Steps one index at a time, so each state in between is entered and exited with its
		// callbacks and effects; going from 1 to 4 calls SetState with 2, 3 and then 4.
		int stateToTraverseToId = GetStateId( state );
		if( stateToTraverseToId != -1 ) {

			while( m_state < stateToTraverseToId ) {
				SetState( m_state+1 );
			}
			while( m_state > stateToTraverseToId ) {
				SetState( m_state-1 );
			}
		}
	}

	public void TraverseBackToState( string state )
	{
		int stateToTraverseToId = GetStateId( state );
		// Caps the walk at 15 steps so back links that form a cycle cannot loop forever.
		int limiter = 15;

		if( stateToTraverseToId != -1 ) {
			
			// Each step follows the current state's back link when it is a valid index, otherwise
			// moves to the previous index, and gives up at index 0.
			while( m_state != stateToTraverseToId && limiter > 0 ) { 
				limiter--;

				// Go backwards to other state
				if( m_states.IsIndexValid( m_states[ m_state ].m_backStateId )) {					
					SetState( m_states[ m_state ].m_backStateId );
				}
				
				// Already at the next index, is best chance to go back again
				else if( m_state > 0 ) {
					SetState( m_state - 1 );
				}

				// Looks like, the current state is invalid, no more chances.
				else {
					break;
				}
			}

			// Lazy sanity check.
			if( Debug.isDebugBuild ) {
				if( stateToTraverseToId != m_state ) {
					Debug.LogWarning( "Couldn't traverse to state " + state );
					if( limiter <= 0 ) {
						Debug.LogWarning( "...Due to infinite state traverse back loop" );
					}
				}
			}
		}

	}


	/// <summary>
	/// Target for SendMessage, the same way OnEnterState sends MsgSetState to other objects.
	/// </summary>
	public void MsgSetState( string stateName )			{ SetState( stateName ); }
	public void MsgQueueState( string stateName ) 		{ QueueState( GetStateId( stateName )); }



	/// <summary>
	/// Passing -1, as the string overload does for an unknown name, clears any pending entry.
	/// </summary>
	public void QueueState( int state ) 				{ m_stateQueued = state; }
	public void QueueState( string stateName )			{ QueueState( GetStateId( stateName )); }

	
	/////////////////////////////////////////
	// Private

	// Use this for initialization
	void Start() 
	{
		// Cache id's to speed up transitions, and validate animation is in animated object
		foreach( MenuState state in m_states )
		{
			// Look in animation object trough animation manager
			foreach( MenuStateActionAnimate action in state.m_animate )
			{
				if( action.m_object != null && action.m_animation != null ) {
					// The clip is added to the object's exSpriteAnimation here so OnEnterState can
					// later play it by name.
					action.m_animatedObject = action.m_object.GetComponent<exSpriteAnimation>();

					if( action.m_animatedObject != null ) {
						action.m_animatedObject.AddAnimation( action.m_animation );
					} 
				}

				if( action.m_object != null && action.m_transitionId >= 0 ) {
					action.m_transitionObject = action.m_object.GetComponent<TransitionLerpPos>();
				}
			}

			// Skip cache on inspector since we have to update it anyway in case of name changes.
			state.m_nextStateId = 	!string.IsNullOrEmpty( state.m_nextState ) ? GetStateId( state.m_nextState ) : -1;
			// Names are resolved on every Start so renamed states still link; an unknown name
			// gives -1 and falls back to the neighbouring index.
			state.m_backStateId = 	!string.IsNullOrEmpty( state.m_backState ) ? GetStateId( state.m_backState ) : -1;
		}

		if( m_states.Count > 0 ) {
			// Enters the first state with an old state of -1, so the enter callback is not called
			// for this first entry.
			SetState( 0 );
		}
	}
	
	// Update is called once per frame
	void Update() 
	{
		m_stateTime += Time.deltaTime;

		// Update callback, before transitions
		if( m_delegateUpdateState != null && m_state >= 0 ) {
			// Runs before the transition checks, so it sees the state that was current at the
			// start of the frame.
			m_delegateUpdateState( m_state, m_states[ m_state ].m_name );				
		}

		// Transition
		if( m_state >= 0 ) {

			MenuState state = m_states[m_state];

			bool transition = false;
			bool transitionBack = false;

			// Transition check
			if( state.m_transitionOnAnimFinishObject != null ) {

				// Cache, didn't figure out how to get notified if animation is finished.
				if( m_stateTransitionOnAnimEndAnimation == null ) {
					// Remembers which animation was playing when watching began, because the end
					// is detected by polling rather than by a notification.
					m_stateTransitionOnAnimEndAnimation = state.m_transitionOnAnimFinishObject.GetCurrentAnimation();
				}

				// We changed animation
				if( state.m_transitionOnAnimFinishObject.GetCurrentAnimation() != m_stateTransitionOnAnimEndAnimation ) {
					// A different animation now playing counts as the end of the watched one.
					transition = true;
					m_stateTransitionOnAnimEndAnimation = null;
				}

				// Animation has stopped
				transition |= state.m_transitionOnAnimFinishObject.IsPlaying() == false;
			}
			else { 
				// Cleared so the next state that watches an animation starts from its own current
				// clip.
				m_stateTransitionOnAnimEndAnimation = null;
			}

			// With m_transitionOnTime 2, the transition fires on the first frame where more than 2
			// seconds have passed in this state.
			transition |= state.m_transitionOnTime > 0 && m_stateTime > state.m_transitionOnTime;
			transitionBack |= state.m_backTransitionOnTime > 0 && m_stateTime > state.m_backTransitionOnTime;

			if( state.m_transitionOnInput ) {
				if( m_playerId >= 0 ) {
					// An assigned player uses its own A and B buttons; without one, GetButtonDown1
					// and GetButtonDown2 read the active device.
					transition |= SystemPlayers.GetPlayer( m_playerId ).GetButtonPressedA();
				} else {
					transition |= GetButtonDown1();
				}
			}
			if( state.m_backTransitionOnInput ) {
				if( m_playerId >= 0 ) {
					transitionBack |= SystemPlayers.GetPlayer( m_playerId ).GetButtonPressedB();
				} else {
					transitionBack |= GetButtonDown2();
				}
			}

			// Forward wins when a forward and a back trigger happen in the same frame.
			if( transition ) {

				int newState;

				if( state.m_nextStateId >= 0 ) {
					newState = state.m_nextStateId;
				} else {
					newState = m_state+1;
				}

				// An index past the end is ignored, so the last state without a next link stays
				// put.
				if( newState < m_states.Count ) {
					SetState( newState );
				}				
			}
			else if( transitionBack ) {

				int newState;
				
				if( state.m_backStateId >= 0 ) {
					newState = state.m_backStateId;
				} else { 
					newState = m_state-1;
				}

				// Likewise, going back from index 0 without a back link does nothing.
				if( newState >= 0 ) {
					SetState( newState );
				}
			}
		}

		// Queued state change.
		if( m_stateQueued != -1 ) {
			// SetState clears m_stateQueued, so a transition made earlier in this frame discards
			// the queued state.
			SetState( m_stateQueued );
		}
	}

	// These two are used when no player is assigned
	bool GetButtonDown1()
	{
		// Matches the device name of the keyboard profile; there Space or Return confirm instead
		// of the profile's Action1 key.
		if( InControl.InputManager.ActiveDevice.Name == STR_KEYBOARD ) {
			return Input.GetKeyDown( KeyCode.Space ) || Input.GetKeyDown( KeyCode.Return );
		} else {
			return InControl.InputManager.ActiveDevice.Action1.WasPressed;
		}
	}

	bool GetButtonDown2()
	{
		if( InControl.InputManager.ActiveDevice.Name == STR_KEYBOARD ) {
			return Input.GetKeyDown( KeyCode.Backspace ) || Input.GetKeyDown( KeyCode.Escape );
		} else {
			return InControl.InputManager.ActiveDevice.Action2.WasPressed;
		}
	}
	
	/// <summary>
	/// Assumes m_state already holds the new index; SetState sets it just before calling this.
	/// </summary>
	private void OnEnterState( int oldState )			
	{ 
		// Prep for transition on animate end
		MenuState state = m_states[m_state];

		if( state.m_backTransitionInstant && m_state < oldState) {
			// The nested SetState runs a full exit and enter for the back target, and this state's
			// objects, sound and callback are skipped.
			SetState( state.m_backStateId >= 0 ? state.m_backStateId : m_state - 1 );
			return;
		}

		// Show
		int length = state.m_turnOn.Count;
		for( int t=0; t < length; t++ ) {
			GameObject obj = state.m_turnOn[ t ];
			
			if( obj != null ) {
				obj.SetActive( true );
			}
		}

		length = state.m_animate.Count;
		for( int a=0; a < length; a++ ) {

			MenuStateActionAnimate action = state.m_animate[ a ];

			if( !string.IsNullOrEmpty( action.m_state ) && action.m_object != null ) {
				// DontRequireReceiver lets the target lack a MsgSetState handler without an error.
				action.m_object.SendMessage( STR_MSGSETSTATE, action.m_state, SendMessageOptions.DontRequireReceiver );
			}

			if( action.m_animatedObject != null && action.m_animation != null ) {
				action.m_animatedObject.gameObject.SetActive( true );

				// Already playing
				if( action.m_animatedObject.IsPlaying( action.m_animation.name ) == false ) {
					// A clip that is already playing is not restarted, so re-entering a state
					// keeps a running animation going.
					action.m_animatedObject.Play( action.m_animation.name );
				}
			}

			if( action.m_transitionObject != null ) {
				action.m_transitionObject.gameObject.SetActive( true );
				action.m_transitionObject.StartTransition( action.m_transitionId );
			}
		}

		// Hide
		length = state.m_turnOff.Count;
		// Hiding runs after showing, so an object listed in both ends up inactive.
		for( int t=0; t < length; t++ ) {
			GameObject obj = state.m_turnOff[ t ];

			if( obj != null ) {
				obj.SetActive( false );
			}
		}

		// Sound
		if( state.m_sound != null ) {
			SystemAudio.Play( state.m_sound, transform );
		}

		// Callback
		if( m_delegateOnEnterState != null && oldState >= 0 ) { 
			// The enter callback receives the previous state, not the one just entered; GetState
			// gives the new one.
			m_delegateOnEnterState( oldState, m_states[ oldState ].m_name );
		}

		m_stateTransitionOnAnimEndAnimation = null;
	}

	private void OnExitState( int newState )			
	{ 
		if( m_delegateOnExitState != null && newState >= 0 ) { 
			// Runs before m_state changes, so GetState inside the callback still returns the state
			// being left.
			m_delegateOnExitState( newState, m_states[ newState ].m_name );
		}
	}

	public void SetState( int state ) 					
	{ 
		// Clear queing
		m_stateQueued = -1;
		OnExitState( state );

		int oldState = m_state;
		
		m_state = state;
		OnEnterState( oldState );
		
		// Reset after OnEnterState; when OnEnterState redirected through an instant back
		// transition, the nested call has already reset it as well.
		m_stateTime = 0;
	}
}
