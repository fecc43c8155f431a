using UnityEngine;

public class GuiGame : MonoBehaviour
{
    [SerializeField]    exSprite    m_fadeSprite;
    [SerializeField]    float       m_fadeInTime = 1.0f;

	// Use this for initialization
	void Start()
    {
	}
	
	// Update is called once per frame
	void Update()
    {
	}
}
