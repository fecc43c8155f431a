// Stand-in for the Unity engine's camera and drawing, kept plain: nothing is drawn. A camera maps
// the world to the viewport orthographically, a renderer's bounds come from its position and
// scale; animations and particles do nothing.
namespace UnityEngine
{
    public static class Screen
    {
        private static int s_width = 1920;
        private static int s_height = 1080;

        public static int width { get { return s_width; } }
        public static int height { get { return s_height; } }
        public static bool showCursor { get; set; }

        /// <summary>
        /// The fullscreen flag is ignored and the size changes at once; in Unity a resolution
        /// switch happens only when the current frame is finished.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_width = width;
            s_height = height;
        }
    }

    public class Camera : Behaviour
    {
        [SerializeField]
        private float m_orthographicSize = 5.0f;

        public float orthographicSize { get { return m_orthographicSize; } set { m_orthographicSize = value; } }

        public float aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        /// <summary>
        /// This always maps orthographically and ignores the camera's rotation, unlike Unity, which
        /// uses the camera's projection mode and orientation.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 d = position - transform.position;
            return new Vector3(d.x / (2.0f * m_orthographicSize * aspect) + 0.5f, d.y / (2.0f * m_orthographicSize) + 0.5f, d.z);
        }
    }

    public class Material : Object
    {
        public Color color { get; set; }

        internal Material()
        {
            color = Color.white;
        }

        public Material(Material source) : this()
        {
            if (source != null)
            {
                color = source.color;
            }
        }
    }

    public class Font : Object
    {
        public Font()
        {
            material = new Material();
        }

        public Material material { get; private set; }
    }

    public class Renderer : Component
    {
        [SerializeField]
        private Material m_sharedMaterial;

        public Material sharedMaterial { get { return m_sharedMaterial; } set { m_sharedMaterial = value; } }

        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(System.Math.Abs(s.x), System.Math.Abs(s.y), System.Math.Abs(s.z)));
            }
        }
    }

    public class TextMesh : Component
    {
        [SerializeField]
        private string m_text = string.Empty;
        [SerializeField]
        private Font m_font;

        public string text { get { return m_text; } set { m_text = value; } }
        public Font font { get { return m_font; } set { m_font = value; } }
    }

    public class Animation : Behaviour
    {
        public bool Play(string animation)
        {
            // This always returns true and plays nothing; Unity returns false when the animation
            // cannot be played.
            return true;
        }
    }

    public class ParticleSystem : Component
    {
        public void Stop()
        {
        }
    }
}
