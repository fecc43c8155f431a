/*
 * Tells the root Mech when the object named Ball enters or leaves this trigger, and mutes the
 * ball's VelocitySound while it is inside. Start caches both references, so the ball must already
 * exist by then.
 */
using UnityEngine;

public class BallDetector : MonoBehaviour
{
	// Use this for initialization
	void Start()
    {
        m_ball = GameObject.Find("Ball");
        m_mech = transform.root.GetComponent<Mech>();
	}
	
	// Update is called once per frame
	void Update()
    {
	
	}

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject == m_ball)
        {
            m_mech.OnBallGained();
            m_ball.GetComponent<VelocitySound>().enabled = false;
        }
    }

    void OnTriggerStay(Collider other)
    {
    }

    void OnTriggerExit(Collider other)
    {
        if (other.gameObject == m_ball)
        {
            m_mech.OnBallLost();
            m_ball.GetComponent<VelocitySound>().enabled = true;
        }
    }

    GameObject m_ball;
    Mech m_mech;
}
