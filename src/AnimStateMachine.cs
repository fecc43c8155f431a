/*
 * Runs an animation state machine over m_states, where a state's index is its position in the
 * list. Start registers every clip with the sprite animators, enters the first state and resolves
 * each m_nextState name to an index. Update then advances on elapsed time or clip end and applies
 * any queued state. SetState(int) does the switch: it checks the current state's transition mask,
 * calls the exit delegates, changes m_state, runs the entry actions and enter delegates, then
 * resets the timer. Index -1 means no state, and name lookups return -1 when nothing matches.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimStateMachine
:
    MonoBehaviour
{
    public delegate void DelegateOnEnterState(int oldStateId, string oldStateName);
    public delegate void DelegateOnExitState(int newStateId, string newStateName);
    public delegate void DelegateUpdateState(int stateId, string stateName);
    
    public List<AnimState> m_states = new List<AnimState>();

    /// <summary>
    /// Matches MsgSetState below, so another object carrying this component switches state when
    /// OnEnterState sends it this message.
    /// </summary>
    public static readonly string STR_MSGSETSTATE = "MsgSetState";

    private exSpriteAnimation m_animComponent = null;

    private int m_state = -1;
    private float m_stateTime = 0.0f;
	/// <summary>
	/// -1 means nothing is queued. Update applies any other value every frame until a successful
	/// SetState clears it.
	/// </summary>
	private int m_stateQueued = -1;
	
    private List<DelegateUpdateState> m_delegateUpdateState = new List<DelegateUpdateState>();
    private List<DelegateOnEnterState> m_delegateOnEnterState = new List<DelegateOnEnterState>();
    private List<DelegateOnExitState> m_delegateOnExitState = new List<DelegateOnExitState>();

    public void SetDelegateUpdateState(DelegateUpdateState delegateUpdateState)
    {
        m_delegateUpdateState.Add(delegateUpdateState);
    }

    public void SetDelegateOnEnterState(DelegateOnEnterState delegateOnEnterState)
    {
        m_delegateOnEnterState.Add(delegateOnEnterState);
    }

    public void SetDelegateOnExitState(DelegateOnExitState delegateOnExitState)
    {
        m_delegateOnExitState.Add(delegateOnExitState);
    }

    public int GetState()
    {
        return m_state;
    }

    public string GetStateName()
    {
        return (m_state == -1) ? string.Empty : m_states[m_state].m_name;
    }

    public float GetStateTime()
    {
        return m_stateTime;
    }

    /// <summary>
    /// A timed transition takes precedence over clip end. With m_transitionOnTime at 2 and 0.5s
    /// elapsed, this returns 1.5. It returns -1 when there is no state or nothing to measure.
    /// </summary>
    public float GetStateTimeRemaining()
    {
        if (m_state < 0)
        {
            return -1.0f;
        }

        AnimState state = m_states[m_state];

        if (!state.m_transitionOnTime.IsZero())
        {
            return (float)state.m_transitionOnTime - m_stateTime;
        }
        else if (state.m_transitionOnFinish && m_animComponent != null && (m_animComponent.GetCurrentAnimation() != null))
        {
            return m_animComponent.GetCurrentAnimation().length - m_animComponent.GetCurrentAnimation().time;
        }

        return -1.0f;
    }

    /// <summary>
    /// Linear search by name. If names repeat, the first match wins.
    /// </summary>
    public int GetStateId(string stateName)
    {
        for (int i = 0; i < m_states.Count; ++i)
        {
            if (stateName == m_states[i].m_name)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Longest expected stay in the named state. With a 1.5s timer and a 2s clip that transitions
    /// on finish, it returns 2. Unknown names give 0.
    /// </summary>
    public float GetStateTransitionTime(string stateName)
    {
        int state = GetStateId(stateName);

        if (state != -1)
        {
            AnimState animState = m_states[state];

            if (animState.m_transitionOnFinish && animState.m_animation != null)
            {
                return Mathf.Max((float)animState.m_transitionOnTime, animState.m_animation.length);
            }

            return (float)animState.m_transitionOnTime;
        }

        return 0.0f;
    }

    public void SetStateIfFound(string stateName)
    {
        int state = GetStateId(stateName);

        if (state != -1)
        {
            SetState(state);
        }
    }

    /// <summary>
    /// Unlike SetStateIfFound, an unknown name is logged as an error in debug builds.
    /// </summary>
    public void SetState(string stateName)
    {
        int state = GetStateId(stateName);

        if (state != -1)
        {
            SetState(state);
        }
        else if (Debug.isDebugBuild)
        {
            UnityEngine.Debug.LogError("Tried to set invalid state name: " + stateName);
        }
    }

    // NOTE
    // Probably better to use cleaner messages like SetState() or AnimSetState().
    public void MsgSetState(string stateName)
    {
        SetState(stateName);
    }

    public void AnimSetState(string stateName)
    {
        SetState(stateName);
    }

	public void QueueState(int state)
	{
		m_stateQueued = state;
	}

	public void QueueState(string stateName)
	{
		// An unknown name yields -1, which queues nothing and cancels any earlier queued state.
		QueueState(GetStateId(stateName));
	}

	public void QueueStateIfFound(string stateName)
	{
		int state = GetStateId(stateName);

		if (state != -1)
		{
			QueueState(state);
		}
	}

    /// <summary>
    /// Set the animation for a specific state.
    /// Intended to be called during runtime before a animation action is executed.
    /// </summary>
    /// <param name="stateId"></param>
    /// <param name="animation"></param>
    public void SetStateAnim(int stateId, exSpriteAnimClip animation)
    {
        // Swaps the registered clip but does not play it, so the new clip is used the next time
        // the state is entered. An invalid id or a null clip changes nothing.
        if (m_animComponent == null)
        {
            m_animComponent = GetComponent<exSpriteAnimation>();
        }

        if (animation && m_states.IsIndexValid(stateId))
        {            
            if (m_states[stateId].m_animation != null)
            {
                m_animComponent.RemoveAnimation(m_states[stateId].m_animation);
            }

            m_animComponent.AddAnimation(animation);
            m_states[stateId].m_animation = animation;
        }
    }

	private void Start()
    {
        // Every state and action clip is registered up front so that OnEnterState can play it by
        // name.
        m_animComponent = gameObject.GetComponent<exSpriteAnimation>();

        foreach (AnimState state in m_states)
        {
            if (m_animComponent && state.m_animation)
            {
                m_animComponent.AddAnimation(state.m_animation);
            }

            for (int j = 0; j < state.m_animate.Count; ++j)
            {
                AnimStateActionAnimate anim = state.m_animate[j];
                if (anim.m_object != null && anim.m_animation != null)
                {
                    anim.m_animatedObject = anim.m_object.GetComponent<exSpriteAnimation>();
                    if (anim.m_animatedObject != null)
                    {
                        anim.m_animatedObject.AddAnimation(anim.m_animation);
                    }
                }
            }
        }

        // The first state is entered before next-state names are resolved below. This works
        // because only Update reads m_nextStateId.
        OnSpawn();

        foreach (AnimState state in m_states)
        {
            if (!string.IsNullOrEmpty(state.m_nextState))
            {
                // Resolved once here. An unknown name gives -1, so that state never advances by
                // itself.
                state.m_nextStateId = GetStateId(state.m_nextState);
            }
            else
            {
                state.m_nextStateId = -1;
            }
        }
    }

    // The parameter, GameObject prefab, is so that this can be called from ObjectSpawner.
    private void Recycle(GameObject prefab)
    {
        // Returns to no state and drops all subscribers, so a later OnSpawn enters state 0 rather
        // than the old state.
        m_state = -1;
        m_stateQueued = -1;
        m_delegateUpdateState.Clear();
        m_delegateOnEnterState.Clear();
        m_delegateOnExitState.Clear();
        m_stateTime = 0.0f;
    }

    private void OnSpawn()
    {
        // if not found go to state 0
        // Also set m_state to -1 in recycle()
        if (m_states.Count > 0)
        {
            // With m_state still -1 this enters state 0. If SetState already ran before Start, the
            // current state is entered again.
            SetState((m_state > -1) ? m_state : 0);
        }
    }

    private void Update()
    {
        // The timer runs even when there is no state, and SetState resets it.
        m_stateTime += Time.deltaTime;

        if (m_state >= 0)
        {
            foreach (DelegateUpdateState del in m_delegateUpdateState)
            {
                del(m_state, m_states[m_state].m_name);
            }
        }

        if (m_state >= 0)
        {
            AnimState state = m_states[m_state];
            bool bAdvanceState = false;

            if (state.m_transitionOnFinish && m_animComponent)
            {
                bAdvanceState |= !m_animComponent.IsPlaying();
            }

            // A zero timer with no max never fires. Otherwise the state ends once elapsed time
            // passes the timer value, e.g. 1.01s against 1.0.
            bAdvanceState |= ((float)state.m_transitionOnTime > 0.0f || state.m_transitionOnTime.m_hasMax) && (m_stateTime > (float)state.m_transitionOnTime);

            // Both triggers need a resolved next state. Randomise is called on the leaving state's
            // timer just before the switch.
            if (bAdvanceState && state.m_nextStateId != -1)
            {
                state.m_transitionOnTime.Randomise();
                SetState(state.m_nextStateId);
            }
        }

		// hack to queue states
		if (m_stateQueued != -1)
		{
            // Runs after any automatic transition, and a successful one above has already cleared
            // the queue, so this queued state is dropped. If the mask rejects it, it stays queued
            // and is retried next frame.
            SetState(m_stateQueued);
        }
    }

    /// <summary>
    /// Entry actions run in this order: turn-on list, own clip, per-object actions, turn-off list,
    /// sound, then enter delegates, which receive the previous state. An object in both lists ends
    /// up inactive.
    /// </summary>
    private void OnEnterState(int oldState)
    {
        AnimState state = m_states[m_state];

        int iCount = state.m_turnOn.Count;

        // activate objects as requested
        for (int i = 0; i < iCount; ++i)
        {
            GameObject obj = state.m_turnOn[i];
            if (obj != null)
            {
                obj.SetActive(true);
            }
        }

        if ((m_animComponent != null) && (state.m_animation != null))
        {
            // An already-playing clip is left running rather than restarted when a state re-enters
            // itself.
            if (!m_animComponent.IsPlaying(state.m_animation.name))
            {
                m_animComponent.Play(state.m_animation.name);
            }
        }

        iCount = state.m_animate.Count;
        for (int i = 0; i < iCount; ++i)
        {
            AnimStateActionAnimate anim = state.m_animate[i];

            if (!string.IsNullOrEmpty(anim.m_state) && (anim.m_object != null))
            {
                // Other objects switch state by name; an object without a receiver is ignored.
                anim.m_object.SendMessage(STR_MSGSETSTATE, anim.m_state, SendMessageOptions.DontRequireReceiver);
            }

            if (anim.m_animatedObject != null && anim.m_animation != null)
            {
                anim.m_animatedObject.gameObject.SetActive(true);
                if (!anim.m_animatedObject.IsPlaying(anim.m_animation.name))
                {
                    anim.m_animatedObject.Play(anim.m_animation.name);
                }
            }
        }

        iCount = state.m_turnOff.Count;

        // De-activate objects as requested
        for (int i = 0; i < iCount; ++i)
        {
            GameObject obj = state.m_turnOff[i];
            if (obj != null)
            {
                obj.SetActive(false);
            }
        }

        if (state.m_sound)
        {
            SystemAudio.Play(state.m_sound, transform);
        }

        // No enter delegates fire for the very first state, because there is no previous one.
        if (oldState >= 0)
        {
            foreach (DelegateOnEnterState del in m_delegateOnEnterState)
            {
                del(oldState, m_states[oldState].m_name);
            }
        }
    }

    /// <summary>
    /// Called before m_state changes, so delegates get the new state's id while GetState still
    /// returns the old one. They also fire when the first state is entered.
    /// </summary>
    private void OnExitState(int newState)
    {
        if (newState >= 0)
        {
            foreach (DelegateOnExitState del in m_delegateOnExitState)
            {
                del(newState, m_states[newState].m_name);
            }
        }
    }

    public void SetState(int state)
    {
        if (m_state >= 0)
        {
            // Bit n of the current state's mask allows index n. For example, a mask of 5 (bits 0
            // and 2) rejects a move to state 1.
            int allowedTransitions = (int)m_states[m_state].m_allowedTransitions;

            // NOTE
            // No > 0 to aallow a state to transition to itself.
            // Can be useful to reset animations.
            if ((allowedTransitions != 0) && ((allowedTransitions & (1 << state)) == 0))
            {
                // A rejected transition leaves the queue and the timer untouched.
                return;
            }
        }

        // HACK
        // Always clear the queued state if we're performing a transition.
        m_stateQueued = -1;

        OnExitState(state);

        int oldState = m_state;
        m_state = state;

        OnEnterState(oldState);

        // Reset last, so delegates and entry actions still see the old state's elapsed time.
        m_stateTime = 0.0f;
    }
}
