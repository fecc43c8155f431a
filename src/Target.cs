/*
 * Tells SystemGame when the GameObject named "Ball", found once in Start, enters this object's
 * trigger.
 */
using UnityEngine;

public class Target : MonoBehaviour
{
    private GameObject m_ball;

    void Start()
    {
        // Find ball
        m_ball = GameObject.Find("Ball");
    }

    void Update()
    {
    }

    void OnTriggerEnter(Collider other)
    {
        TriggerCallback(other);
    }

    private void TriggerCallback(Collider other)
    {
        // Any other collider is ignored.
        if (other.gameObject == m_ball)
        {
            // call system
            Singleton<SystemGame>.Instance.OnBallHitTarget(this);
        }
    }
}
