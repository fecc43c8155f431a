/*
 * Eases a transform's local position and Z rotation through one of several serialized transitions,
 * each with start and end values and a duration. The eased factor comes from Utils.EaseCubic
 * applied to the fraction of time elapsed. StartTransition snaps to the start values, and Update
 * then moves toward the end values every frame. OnEnable can start a transition automatically.
 * CoroutineWipe does the same for position on any transform, without component state.
 */
using System.Collections;
using UnityEngine;
using System;


/*
 * Transition Lerp Position
 * Transition objects based on their Lerp positions
 */
public class TransitionLerpPos : MonoBehaviour
{
	[Serializable]
	private class TransitionData
	{
		public Vector2 m_startPos = Vector2.zero;
		public Vector2 m_endPos = Vector2.zero;
		public float m_time = 1.0f;
		public float m_startRot;
		public float m_endRot;
	}
	[SerializeField]
	private TransitionData[] m_data;

	private float m_timer; // Update timer
	private bool m_started = false; // Transition confirmation
	private int m_transitionId; // Current transition
	[SerializeField]
	private int m_startOnEnable = -1; // Optional auto transition

	// Start the given transition from its start position and rotation
	public void StartTransition(int id)
	{
		m_started = true;
		m_transitionId = id;
		m_timer = 0.0f;

		// An all-zero start and end pair means the transition leaves position alone; rotation
		// follows the same rule below.
		if (m_data[m_transitionId].m_startPos != Vector2.zero || m_data[m_transitionId].m_endPos != Vector2.zero)
		{
			transform.localPosition = m_data[m_transitionId].m_startPos.WithZ(transform.localPosition.z);
		}

		if (m_data[m_transitionId].m_startRot != 0.0f || m_data[m_transitionId].m_endRot != 0.0f)
		{
			transform.localEulerAngles = new Vector3(0.0f, 0.0f, m_data[m_transitionId].m_startRot);
		}
	}

	/// <summary>
	/// Valid only after a transition has started. Update keeps running past the end, and
	/// Vector2.Lerp and Mathf.LerpAngle clamp their factor to 0..1.
	/// </summary>
	public bool GetFinished() { return m_timer > m_data[m_transitionId].m_time; }
	public float GetTime() { return m_data[m_transitionId].m_time; }

	// Use OnEnable to call the transition if needed
	void OnEnable()
	{
		// The default of -1 turns auto start off.
		if (m_startOnEnable >= 0)
		{
			StartTransition(m_startOnEnable);
		}
		
	}
	
	// Update The Lerp
	void Update()
	{
		if (m_started && m_transitionId >= 0)
		{
			m_timer += Time.deltaTime;

			// Transition position
			if (m_data[m_transitionId].m_startPos != Vector2.zero || m_data[m_transitionId].m_endPos != Vector2.zero)
			{
				transform.localPosition = Vector2.Lerp(m_data[m_transitionId].m_startPos, m_data[m_transitionId].m_endPos,
					Utils.EaseCubic(m_timer / m_data[m_transitionId].m_time)).WithZ(transform.localPosition.z);
			}

			// Transition rotation
			if (m_data[m_transitionId].m_startRot != 0.0f || m_data[m_transitionId].m_endRot != 0.0f)
			{
				transform.localEulerAngles = new Vector3(0.0f, 0.0f, Mathf.LerpAngle(
					m_data[m_transitionId].m_startRot, m_data[m_transitionId].m_endRot,
					Utils.EaseCubic(m_timer / m_data[m_transitionId].m_time)));
			}
		}
	}

	// Coroutine version of wipe
	public static IEnumerator CoroutineWipe(Transform transform, Vector2 startPos, Vector2 endPos, float time)
	{
		float timer = 0.0f;

		transform.localPosition = startPos.WithZ(transform.localPosition.z);

		// Move across
		while (timer < time)
		{
			timer += Time.deltaTime;
			transform.localPosition = Vector2.Lerp(startPos
				, endPos
			, Utils.EaseCubic(timer / time)).WithZ(transform.localPosition.z);

			yield return new WaitForEndOfFrame();
		}

		// The timer can pass time on the last frame: with time 0.5 and 0.2 s frames it ends at
		// 0.6, and Vector2.Lerp clamps whatever EaseCubic returns for 1.2 to 0..1.
		transform.localPosition = Vector2.Lerp(startPos
			, endPos
			 , Utils.EaseCubic(timer / time)).WithZ(transform.localPosition.z);
	}
}
