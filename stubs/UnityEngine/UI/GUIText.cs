// Stand-in for Unity's legacy UnityEngine.GUIElement and GUIText components: values held, nothing drawn.
namespace UnityEngine
{
    public class GUIElement : Behaviour
    {
    }

    /// <summary>
    /// Unlike Unity's GUIText, this has no font, fontSize, anchor or alignment.
    /// </summary>
    public sealed class GUIText : GUIElement
    {
        [SerializeField]
        private string m_Text = string.Empty;
        [SerializeField]
        private Color m_Color = Color.white;
        [SerializeField]
        private Vector2 m_PixelOffset;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public Vector2 pixelOffset
        {
            get { return m_PixelOffset; }
            set { m_PixelOffset = value; }
        }
    }
}
