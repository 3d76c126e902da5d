// Stand-in for Unity's immediate-mode GUI (UnityEngine.GUI, GUILayout, GUILayoutOption, GUIUtility, Event, EventType, TextAnchor, FontStyle, ScaleMode): lays nothing out, records what is drawn (see GUIRecorder).
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public enum ScaleMode
    {
        StretchToFill = 0,
        ScaleAndCrop = 1,
        ScaleToFit = 2
    }

    /// <summary>
    /// Only three of Unity's event types are here, with Unity's numbers. Unity also sends Layout,
    /// mouse and other events, and none of these occur in this stub.
    /// </summary>
    public enum EventType
    {
        KeyDown = 4,
        Repaint = 7,
        Used = 12
    }

    // The event OnGUI is handling: a Repaint each frame, or a key press the host queued (GUIRecorder.QueueKey).
    public sealed class Event
    {
        public static Event current { get; set; } = new Event { type = EventType.Repaint };

        public EventType type { get; set; }

        public KeyCode keyCode { get; set; }

        public char character { get; set; }

        public void Use()
        {
            type = EventType.Used;
        }
    }

    public static class GUI
    {
        private static GUISkin skin_;
        private static GUISkin defaultSkin;

        public static Color color = Color.white;
        public static Color contentColor = Color.white;
        public static Color backgroundColor = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;

        // No pointer hovers a control here, so this stays what was last set (empty each frame).
        public static string tooltip = string.Empty;

        // Setting null goes back to the built-in skin, as in Unity.
        public static GUISkin skin
        {
            // Works at any time here, whereas Unity throws an ArgumentException when GUI.skin is
            // read outside OnGUI.
            get
            {
                if (skin_ == null)
                {
                    if (defaultSkin == null)
                    {
                        defaultSkin = ScriptableObject.CreateInstance<GUISkin>();
                    }
                    skin_ = defaultSkin;
                }
                return skin_;
            }
            set
            {
                skin_ = value;
            }
        }

        internal static void BeginFrame()
        {
            matrix = Matrix4x4.identity;
            tooltip = string.Empty;
        }

        /// <summary>
        /// The position is ignored in every GUI call below; only the kind and content reach
        /// GUIRecorder, so overlapping or off-screen controls are recorded alike.
        /// </summary>
        public static void Label(Rect position, string text)
        {
            GUIRecorder.Draw("label", new GUIContent(text));
        }

        /// <summary>
        /// The style is ignored, unlike Unity, which draws the text with the style's font size,
        /// alignment and colours.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            GUIRecorder.Draw("label", new GUIContent(text));
        }

        public static void Label(Rect position, Texture image)
        {
            GUIRecorder.Draw("label", new GUIContent(string.Empty, image));
        }

        public static void Label(Rect position, Texture image, GUIStyle style)
        {
            GUIRecorder.Draw("label", new GUIContent(string.Empty, image));
        }

        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
            GUIRecorder.Draw("label", content);
        }

        public static void Box(Rect position, string text)
        {
            GUIRecorder.Draw("box", new GUIContent(text));
        }

        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
            GUIRecorder.Draw("box", content);
        }

        public static bool Button(Rect position, string text)
        {
            return GUIRecorder.Button(new GUIContent(text));
        }

        public static bool Button(Rect position, GUIContent content)
        {
            return GUIRecorder.Button(content);
        }

        public static string TextField(Rect position, string text, int maxLength)
        {
            return GUIRecorder.TextField(text, maxLength);
        }

        // Textures are not recorded: nothing is shown.
        public static void DrawTexture(Rect position, Texture image)
        {
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
        {
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
        {
        }

        /// <summary>
        /// Empty, whereas Unity clips the controls inside to the rectangle and measures their
        /// positions from its corner.
        /// </summary>
        public static void BeginGroup(Rect position)
        {
        }

        public static void EndGroup()
        {
        }

        public static void SetNextControlName(string name)
        {
            GUIRecorder.SetNextControlName(name);
        }

        // Keyboard focus has no effect here: queued text reaches a field by its label.
        public static void FocusControl(string name)
        {
        }
    }

    public sealed class GUILayoutOption
    {
        internal readonly string kind;
        internal readonly object value;

        internal GUILayoutOption(string kind, object value)
        {
            this.kind = kind;
            this.value = value;
        }
    }

    // Lays nothing out; controls are recorded in the order they are called.
    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options)
        {
            GUIRecorder.Draw("label", new GUIContent(text));
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUIRecorder.Draw("label", new GUIContent(text));
        }

        public static void Box(string text, params GUILayoutOption[] options)
        {
            GUIRecorder.Draw("box", new GUIContent(text));
        }

        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUIRecorder.Draw("box", new GUIContent(text));
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return GUIRecorder.Button(new GUIContent(text));
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            return GUIRecorder.TextField(text, -1);
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            return GUIRecorder.Slider(value, leftValue, rightValue);
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void BeginArea(Rect screenRect)
        {
        }

        public static void BeginArea(Rect screenRect, GUIStyle style)
        {
        }

        public static void EndArea()
        {
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            // The position comes back unchanged, since nothing scrolls here; Unity returns the
            // position after the user's scrolling.
            return scrollPosition;
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options)
        {
            return scrollPosition;
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, GUIStyle background, params GUILayoutOption[] options)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static void FlexibleSpace()
        {
        }

        /// <summary>
        /// The option is built but no call here reads it, whereas Unity's layout uses it to size
        /// the control.
        /// </summary>
        public static GUILayoutOption ExpandWidth(bool expand)
        {
            return new GUILayoutOption("ExpandWidth", expand);
        }

        public static GUILayoutOption ExpandHeight(bool expand)
        {
            return new GUILayoutOption("ExpandHeight", expand);
        }

        public static GUILayoutOption MaxWidth(float maxWidth)
        {
            return new GUILayoutOption("MaxWidth", maxWidth);
        }
    }

    public static class GUIUtility
    {
        // GUI.matrix becomes: move the pivot to the origin, turn by angle degrees about z, move back; then the old matrix.
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector3 pivot = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
            Matrix4x4 rotation = Matrix4x4.TRS(pivot, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-pivot, Quaternion.identity, Vector3.one);
            GUI.matrix = rotation * GUI.matrix;
        }
    }
}
