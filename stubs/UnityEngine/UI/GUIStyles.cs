// Stand-in for Unity's IMGUI look (UnityEngine.GUIStyle, GUIStyleState, GUISkin, GUIContent): values held, nothing drawn.
namespace UnityEngine
{
    public class GUIContent
    {
        private string text_ = string.Empty;
        private string tooltip_ = string.Empty;

        public GUIContent(string text)
            : this(text, (Texture)null)
        {
        }

        public GUIContent(string text, string tooltip)
        {
            this.text = text;
            this.tooltip = tooltip;
        }

        public GUIContent(string text, Texture image)
        {
            this.text = text;
            this.image = image;
        }

        public string text
        {
            get { return text_; }
            set { text_ = value ?? string.Empty; }
        }

        public Texture image { get; set; }

        public string tooltip
        {
            get { return tooltip_; }
            set { tooltip_ = value ?? string.Empty; }
        }
    }

    [System.Serializable]
    public sealed class GUIStyleState
    {
        public Texture2D background { get; set; }

        public Color textColor { get; set; } = Color.black;
    }

    [System.Serializable]
    public sealed class GUIStyle
    {
        public GUIStyle()
        {
            name = string.Empty;
            normal = new GUIStyleState();
        }

        // A copy with its own state, so changing the copy leaves the original alone.
        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            alignment = other.alignment;
            fontSize = other.fontSize;
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
        }

        public string name { get; set; }

        public TextAnchor alignment { get; set; }

        public int fontSize { get; set; }

        public GUIStyleState normal { get; set; }
    }

    public sealed class GUISkin : ScriptableObject
    {
        [SerializeField]
        private GUIStyle m_box = new GUIStyle { name = "box", alignment = TextAnchor.UpperCenter };
        [SerializeField]
        private GUIStyle m_label = new GUIStyle { name = "label" };
        [SerializeField]
        private GUIStyle m_button = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
        [SerializeField]
        private GUIStyle m_horizontalScrollbar = new GUIStyle { name = "horizontalscrollbar" };
        [SerializeField]
        private GUIStyle m_verticalScrollbar = new GUIStyle { name = "verticalscrollbar" };
        [SerializeField]
        private GUIStyle m_verticalScrollbarThumb = new GUIStyle { name = "verticalscrollbarthumb" };

        public GUIStyle box
        {
            get { return m_box; }
            set { m_box = value; }
        }

        public GUIStyle label
        {
            get { return m_label; }
            set { m_label = value; }
        }

        public GUIStyle button
        {
            get { return m_button; }
            set { m_button = value; }
        }

        public GUIStyle horizontalScrollbar
        {
            get { return m_horizontalScrollbar; }
            set { m_horizontalScrollbar = value; }
        }

        public GUIStyle verticalScrollbar
        {
            get { return m_verticalScrollbar; }
            set { m_verticalScrollbar = value; }
        }

        public GUIStyle verticalScrollbarThumb
        {
            get { return m_verticalScrollbarThumb; }
            set { m_verticalScrollbarThumb = value; }
        }

        // The skin's style with that name (any case); an error and an empty style when there is none, as in Unity.
        public GUIStyle GetStyle(string styleName)
        {
            // Searches only these six styles. Unity's skin also holds textField, toggle, window
            // and other built-in styles, plus its customStyles, so a name Unity would find, such
            // as textfield, logs the error here.
            foreach (GUIStyle style in new[] { m_box, m_label, m_button, m_horizontalScrollbar, m_verticalScrollbar, m_verticalScrollbarThumb })
            {
                if (style != null && string.Equals(style.name, styleName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return style;
                }
            }
            Debug.LogError("Unable to find style '" + styleName + "' in skin '" + name + "'");
            return new GUIStyle();
        }
    }
}
