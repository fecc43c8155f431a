/*
 * Sets the attached Rigidbody's center of mass to an inspector value at Start, when a Rigidbody is
 * present.
 */
using UnityEngine;

public class RigidBodyCenter : MonoBehaviour 
{
	[SerializeField] private Vector3 m_centerOfMass = Vector3.zero;
	
	/////////////////////////////////////////
	// Private

	// Use this for initialization
	void Start()
	{
		Rigidbody body = rigidbody;

		if( body != null ) {
			body.centerOfMass = m_centerOfMass;
		}
	}
}
