using UnityEngine;

public class MovingPlatform : MonoBehaviour
{
	private Rigidbody body;
	
	public float m_speed;
	
	public float m_flipTime;
	bool flip;
	float m_flipTimer;
	
    // Use this for initialization
	void Start ()
	{
		body = GetComponent<Rigidbody>();
	}
	
    // Update is called once per frame
	void Update ()
	{
		// Direction flips every m_flipTime seconds. The first flip happens on the first frame,
		// because the timer starts at zero.
		m_flipTimer -= Time.deltaTime;
		if(m_flipTimer < 0)
		{
			m_flipTimer = m_flipTime;
			flip = !flip;
		}
		Vector3 vel = body.velocity;
		// Only x velocity is overwritten, so gravity and collisions still act on y and z.
		vel.x = flip ? m_speed : -m_speed;
		body.velocity = vel;
	}
}
