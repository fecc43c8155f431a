/*
 * Registers the object with SystemReplay at Start and lets replay code take over its motion:
 * RelinquishControl disables the listed movement components and makes the Rigidbody kinematic, and
 * RestoreControl puts back the saved kinematic flag. The components are re-enabled only when
 * m_rewindOnly is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class Sampled : MonoBehaviour 
{
	[SerializeField] private bool m_rewindOnly = false;
	[SerializeField] private bool m_ignoreTransform = false;

	[SerializeField] private exSprite m_sprite = null;

	private bool m_wasKinematic = false;

	[SerializeField] private List<MonoBehaviour> m_movementComponents = new List<MonoBehaviour>();


	/////////////////////////////////////////
	// Public

	public void RelinquishControl()
	{
		foreach( MonoBehaviour item in m_movementComponents ) {
			item.enabled = false;
		}

		if( gameObject.rigidbody ) {
			m_wasKinematic = gameObject.rigidbody.isKinematic;
			gameObject.rigidbody.isKinematic = true;
		}
	}
	
	public void RestoreControl()
	{
		if( m_rewindOnly ) {
			foreach( MonoBehaviour item in m_movementComponents ) {
				item.enabled = true;
			}
		}

		// Restore this state no matter what.
		if( gameObject.rigidbody ) {
			gameObject.rigidbody.isKinematic = m_wasKinematic;
		}
	}
	
	
	/////////////////////////////////////////
	// Private

	// Use this for initialization
	void Start()
	{
		if( gameObject.rigidbody ) {
			// Saved here as well, so RestoreControl has a value even when RelinquishControl never
			// ran.
			m_wasKinematic = gameObject.rigidbody.isKinematic;
		}

		SystemReplay.OnStart( this.transform, m_sprite, m_ignoreTransform, m_rewindOnly );
	}
}
