/*
 * Gives the TextMesh its own copy of the font material, so its colour can change without touching
 * the shared font material. It keeps the renderer and colour in sync every frame, in the editor as
 * well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FontColor : MonoBehaviour
{
    private Material m_mat = null;

    [SerializeField]
    private Color m_colour = Color.white;
    public Color Colour
    {
        get { return m_colour; }
        set { m_colour = value; if (m_mat) { m_mat.color = value; } }
    }

    void Start()
    {
        m_mat = new Material(GetComponent<TextMesh>().font.material);
    }

	void Update()
	{
        // Rebuilt if either material is missing, so the renderer always ends up with this object's
        // copy.
        if ((renderer.sharedMaterial == null) || (m_mat == null))
        {
            m_mat = new Material(GetComponent<TextMesh>().font.material);
        }

		if (m_mat.color != m_colour)
		{
			m_mat.color = m_colour;
		}

		if (renderer.sharedMaterial != m_mat)
		{
			renderer.sharedMaterial = m_mat;
		}
	}
}
