// Replacement for ex2D (sprites and atlases): own code, worked out from the game's calls. Nothing
// is drawn; a sprite keeps its atlas, its sprite index and its flips.
using UnityEngine;

public class exAtlas : ScriptableObject
{
}

public class exSprite : MonoBehaviour
{
    [SerializeField]
    private exAtlas m_atlas;
    [SerializeField]
    private int m_index;
    [SerializeField]
    private bool m_hFlipped;
    [SerializeField]
    private bool m_vFlipped;

    public exAtlas atlas { get { return m_atlas; } }
    public int index { get { return m_index; } }
    public bool isHFlipped { get { return m_hFlipped; } }
    public bool isVFlipped { get { return m_vFlipped; } }

    public void HFlip()
    {
        m_hFlipped = !m_hFlipped;
    }

    public void VFlip()
    {
        m_vFlipped = !m_vFlipped;
    }

    public void SetSprite(exAtlas atlas, int index)
    {
        m_atlas = atlas;
        m_index = index;
    }
}
