/*
 * Shifts the object by the camera's movement since Start, times a multiplier, while keeping any
 * movement that other code applies to it.
 */
using UnityEngine;

public class Parallax : MonoBehaviour
{
	[SerializeField]
	float m_parralaxMultiplier;
	Transform m_transform;
	Vector2 m_offsetPos = Vector2.zero;
	Vector2 m_cachedPos = Vector2.zero;
	Vector2 m_originalCameraPos = Vector2.zero;
    // Use this for initialization
	void Start ()
	{
		m_transform = transform;
		m_originalCameraPos = SystemGame.GetCamera().transform.position;
		Update();
	}
	
    // Update is called once per frame
	void Update ()
	{
		// Any movement since the last frame that this method did not make is folded into the base
		// offset.
		m_offsetPos += (Vector2)m_transform.position - m_cachedPos;
		m_cachedPos = m_offsetPos +  ((Vector2)SystemGame.GetCamera().transform.position  - m_originalCameraPos)*m_parralaxMultiplier ;
		m_transform.position = m_cachedPos.WithZ(m_transform.position.z);
	}
}
