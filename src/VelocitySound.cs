/*
 * Each fixed step, velocity is derived from the change in position, and the size of the velocity
 * change per second is taken. The SoundData entry with the highest m_minVelocity below that value
 * is chosen. Subject to a shared cooldown and a per-entry cooldown, that entry's cue plays with
 * volume and pitch interpolated across its velocity range, and the camera can shake.
 */
using UnityEngine;

public class VelocitySound : MonoBehaviour
{
	[SerializeField]
	private SoundData[] m_data;

	[SerializeField]
	private float m_minRepeatTime = 0.0f;
	private float m_timeSincePlayed = 0.0f;
	/// <summary>
	/// Per-entry cooldown timers, parallel to m_data and sized in Start.
	/// </summary>
	private float[] m_timesSincePlayed;

	private Vector2 m_prevPos = Vector2.zero;
	private Vector2 m_prevVel = Vector2.zero;

	[System.Serializable]
	private class SoundData
	{
		public AudioCue cue;
		public float m_minVelocity = 0.0f;
		public float m_maxVelocity = 100.0f;
		public float m_minPitch = 1.0f;
		public float m_maxPitch = 1.0f;
		public float m_minVolume = 1.0f;
		public float m_maxVolume = 1.0f;
		public float m_minRepeatTime = 0.0f;
		public float m_screenShakeIntensity = 0.0f;
	}

	private Transform m_transform;

	private bool m_debugPrintVelocity = false;

	//------------------------------------------------------------------------------------------------------
	// Start
	//		Unity start function
	//------------------------------------------------------------------------------------------------------
	private void Start()
	{
		m_transform = transform;
		m_prevPos = m_transform.position;
		m_timesSincePlayed = new float[m_data.Length];
	}


	//------------------------------------------------------------------------------------------------------
	// FixedUpdate
	//		Unity fixed update function
	//------------------------------------------------------------------------------------------------------
	private void FixedUpdate()
    {
		// This return also skips updating m_prevPos, so the first step after a replay treats all
		// movement during it as one step's motion.
		if (Time.fixedDeltaTime <= 0.0f || SystemReplay.GetReplaying())
		{
			// Game not updating, don't update velocity sound
			return;
		}

		// Update values
		m_timeSincePlayed += Time.fixedDeltaTime;
		for (int i = 0; i < m_data.Length; ++i)
		{
			m_timesSincePlayed[i] += Time.fixedDeltaTime;
		}

		// Calculate velocity change - the proper way using distance travelled
		Vector2 velocity = (m_prevPos - (Vector2)m_transform.position) / Time.fixedDeltaTime;
		float velDiff = (m_prevVel - velocity).magnitude / Time.fixedDeltaTime;

		m_prevPos = m_transform.position;
		m_prevVel = velocity;


		// Check general minimum repeat
		if (m_timeSincePlayed < m_minRepeatTime)
		{
			// Not enough time passed since last play
			return;
		}

		// Find highest minimum satisfied data
		SoundData soundData = null;
		int indexSelected = -1;
		for (int i = 0; i < m_data.Length; ++i)
		{
			// The comparison is strict, and among entries with equal m_minVelocity the first one
			// stays selected.
			if (velDiff > m_data[i].m_minVelocity)
			{
				if (soundData == null || m_data[i].m_minVelocity > soundData.m_minVelocity)
				{
					indexSelected = i;
					soundData = m_data[i];
				}
			}
		}

		// Check soundData specific repeat and state selected
		if (soundData != null)
		{
			// If the chosen entry is cooling down nothing plays, even when a lower entry is ready.
			if (m_timesSincePlayed[indexSelected] > soundData.m_minRepeatTime)
			{
				if (m_debugPrintVelocity)
				{
					Debug.Log("Velocity Change: " + velDiff);
				}

				// Play the sound
				float factorRaw = (velDiff - soundData.m_minVelocity) / (soundData.m_maxVelocity - soundData.m_minVelocity);
				
				// Final multipliers
				float volumeMulti = Mathf.Lerp(soundData.m_minVolume, soundData.m_maxVolume, factorRaw);
				// factorRaw is 0 at m_minVelocity and 1 at m_maxVelocity, and Mathf.Lerp clamps
				// it: with 10 and 110, a velDiff of 60 gives the midpoint, and 200 gives the
				// maximum volume and pitch.
				float pitchMulti = Mathf.Lerp(soundData.m_minPitch, soundData.m_maxPitch, factorRaw);

				SystemAudio.PlayWithVolumePitch(soundData.cue, volumeMulti, pitchMulti);

				// Screen shake
				if (soundData.m_screenShakeIntensity > 0.0f)
				{
					SystemGame.GetCamera().Shake(volumeMulti * soundData.m_screenShakeIntensity);
				}

				m_timeSincePlayed = 0.0f;
				m_timesSincePlayed[indexSelected] = 0.0f;
			}
		}
    }
}
