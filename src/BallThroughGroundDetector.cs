/*
 * Pushes the parent toward the point (0, 50), keeping z at zero in the push, by m_distMult units
 * each physics step while this trigger overlaps anything on layer 12.
 */
using UnityEngine;

public class BallThroughGroundDetector : MonoBehaviour
{
    float m_distMult = 5.0f;

	// Use this for initialization
	void Start()
    {
	}
	
	// Update is called once per frame
	void Update()
    {
        if (m_distMult > 5.0f)
        {
            m_distMult -= Time.deltaTime;
        }
	}

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == 12)
        {
            Transform t = transform.parent;
            Vector2 pushDirection = (new Vector2(0.0f, 50.0f) - (Vector2)t.position).normalized;
            t.position = t.position + (pushDirection * m_distMult).WithZ(0.0f);

            // The push grows by 5 × fixedDeltaTime per overlapping step, and Update decays it back
            // to about 5 at one unit per second.
            m_distMult += Time.fixedDeltaTime * 5.0f;
        }
    }

    void OnTriggerStay(Collider other)
    {
        OnTriggerEnter(other);
    }
}
