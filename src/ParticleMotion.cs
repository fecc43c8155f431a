/*
 * Moves an object along its facing, optionally accelerating toward a capped speed, drops copies of
 * a trail object at random spacing along its path, and destroys itself once more than 400 units
 * from the game camera. Facing comes from the rotation, flipped by the sign of the x scale, and is
 * recomputed each frame.
 */
using System;
using UnityEngine;

public class ParticleMotion : MonoBehaviour
{	
	[SerializeField] private MinMaxRange m_speed = new MinMaxRange( 150 );
	[SerializeField] private MinMaxRange m_speedMax = new MinMaxRange( 0 );
	[SerializeField] private float 	  	 m_accelleration;
	
	[SerializeField] private GameObject  	 m_trailObject;
	[SerializeField] private MinMaxRange 	 m_trailDropDistance = new MinMaxRange( 50 );

	private Vector2 	 m_velocity;
	private Vector2 	 m_direction;

	private Vector2 	 m_lastDropPos;
	private float   	 m_lastDropDist;

	private static readonly float MAX_RANGE_SQR 	  = 400.0f * 400.0f;

	/////////////////////////////////////////
	// Public

	public float GetTargetSpeed() 					{ return m_accelleration == 0 || m_speedMax == 0 ? m_speed : m_speedMax; }

	public Vector2 GetVelocity()					{ return m_velocity; }
	public Vector2 GetDirection() 					{ return m_direction; }

	/////////////////////////////////////////
	// Private

	// Use this for initialization
	void Start() 
	{	
		m_direction = (Vector2)( transform.rotation * ( transform.localScale.x > 0 ? Vector3.right : Vector3.left ));
		m_velocity = m_direction * m_speed;

		if( m_trailObject != null ) {
			m_lastDropPos = transform.position;
		}

		m_lastDropDist = m_trailDropDistance.GetRandom();
	}
	
	// Update is called once per frame
	void Update()
	{
		// Movement
		m_direction = (Vector2)( transform.rotation * ( transform.localScale.x > 0 ? Vector3.right : Vector3.left ));
		
		m_velocity += ( m_direction * m_accelleration ) * Time.deltaTime;
		// Drag with factor acceleration divided by m_speedMax makes m_speedMax the terminal speed:
		// with 300 and 600 the factor is 0.5, and at speed 600 the gain of 300 per second equals
		// the loss of 0.5 × 600.
		float decceleration = ( m_accelleration == 0 || m_speedMax == 0 ) ? 0 : m_accelleration / m_speedMax;
		m_velocity += (-m_velocity * decceleration ) * Time.deltaTime;

		transform.position += (Vector3)( m_velocity * Time.deltaTime );
		
		// Trails
		if( m_trailObject != null ) {

			bool dropped = false;
			float dist = m_lastDropDist * m_lastDropDist;

			// In case we moved far last frame, we spawn more than one particle
			while( ( (Vector2)transform.position - m_lastDropPos ).sqrMagnitude > dist ) {

				// Moves the drop point exactly one spacing toward the object, so a long frame
				// leaves evenly spaced drops.
				m_lastDropPos = m_lastDropPos + ( (Vector2)transform.position - m_lastDropPos ).normalized * m_lastDropDist;

				Vector3 pos = m_lastDropPos;
				pos.z += 10;
				
				Instantiate( m_trailObject, pos, transform.rotation );				
				dropped = true;
			}

			if( dropped ) { 
				// A new spacing is rolled only after a drop, so all drops in one frame share one
				// spacing.
				m_lastDropDist = m_trailDropDistance.GetRandom();
			}
		}

		// Range
		if( ((Vector2)SystemGame.GetCamera().gameObject.transform.position - (Vector2)transform.position).sqrMagnitude > MAX_RANGE_SQR) {
			
			Destroy( this.gameObject );
		}
	}
}
