// Stand-in for Unity's IMGUI screen output and mouse/keyboard delivery: records what OnGUI drew each frame and hands out the clicks, text and keys a host queued.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    // One thing OnGUI drew: its kind ("label", "box", "button", "field", "slider") and its text.
    public sealed class GUIRecord
    {
        public readonly string Kind;
        public readonly string Text;

        public GUIRecord(string kind, string text)
        {
            Kind = kind;
            Text = text;
        }

        public override string ToString()
        {
            return Kind + ": " + Text;
        }
    }

    // The host's side of IMGUI. BeginFrame() runs before each frame's OnGUI calls (Engine.BeforeGUI); afterwards Drawn holds what they drew.
    // A click or text queued now is offered to the controls of the next frame only; what no control took is in Unused.
    public static class GUIRecorder
    {
        private static readonly Regex RichTextTag = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        private static readonly Regex Spaces = new Regex("\\s+");

        private static readonly List<GUIRecord> drawn = new List<GUIRecord>();
        private static List<string> queuedClicks = new List<string>();
        private static List<string> frameClicks = new List<string>();
        private static List<KeyValuePair<string, string>> queuedTexts = new List<KeyValuePair<string, string>>();
        private static List<KeyValuePair<string, string>> frameTexts = new List<KeyValuePair<string, string>>();
        private static Event queuedKey;
        private static string lastCaption = string.Empty;
        private static string nextControlName;

        // What OnGUI drew since the last BeginFrame, in order.
        public static IList<GUIRecord> Drawn
        {
            get { return drawn.AsReadOnly(); }
        }

        public static void QueueClick(string label)
        {
            queuedClicks.Add(label ?? string.Empty);
        }

        // LABEL names a field by the GUI.SetNextControlName name or by the label, box or button drawn just before it.
        public static void QueueText(string label, string text)
        {
            queuedTexts.Add(new KeyValuePair<string, string>(label ?? string.Empty, text ?? string.Empty));
        }

        // Runs when the engine assembly loads, so every frame's OnGUI starts a fresh record.
#pragma warning disable CA2255
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void HookFrameLoop()
        {
            Engine.BeforeGUI += BeginFrame;
        }
#pragma warning restore CA2255

        public static void BeginFrame()
        {
            drawn.Clear();
            frameClicks = queuedClicks;
            queuedClicks = new List<string>();
            frameTexts = queuedTexts;
            queuedTexts = new List<KeyValuePair<string, string>>();
            Event.current = queuedKey ?? new Event { type = EventType.Repaint };
            queuedKey = null;
            lastCaption = string.Empty;
            nextControlName = null;
            GUI.BeginFrame();
        }

        // Text as a reader sees it: rich-text tags removed, runs of white space made one space.
        public static string Plain(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            return Spaces.Replace(RichTextTag.Replace(text, string.Empty), " ").Trim();
        }

        // Labels are compared as plain text, ignoring case and a trailing colon.
        public static bool SameLabel(string a, string b)
        {
            return string.Equals(Key(a), Key(b), StringComparison.OrdinalIgnoreCase);
        }

        private static string Key(string text)
        {
            return Plain(text).TrimEnd(':').TrimEnd();
        }

        internal static void Draw(string kind, GUIContent content)
        {
            string text = content != null ? Plain(content.text) : string.Empty;
            if (text.Length == 0 && content != null && content.image != null)
            {
                text = "[image " + content.image.name + "]";
            }
            if (text.Length == 0 && kind != "button")
            {
                return;
            }
            drawn.Add(new GUIRecord(kind, text));
            lastCaption = text;
        }

        internal static bool Button(GUIContent content)
        {
            Draw("button", content);
            string text = content != null ? content.text : string.Empty;
            TakeControlName();
            for (int i = 0; i < frameClicks.Count; i++)
            {
                if (SameLabel(frameClicks[i], text))
                {
                    frameClicks.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        internal static string TextField(string text, int maxLength)
        {
            text = text ?? string.Empty;
            string queued;
            string name = TakeField(out queued);
            if (queued != null)
            {
                text = maxLength > 0 && queued.Length > maxLength ? queued.Substring(0, maxLength) : queued;
            }
            drawn.Add(new GUIRecord("field", name + " = \"" + text + "\""));
            return text;
        }

        internal static float Slider(float value, float left, float right)
        {
            string queued;
            string name = TakeField(out queued);
            float number;
            if (queued != null && float.TryParse(queued, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                value = left <= right ? Mathf.Clamp(number, left, right) : Mathf.Clamp(number, right, left);
            }
            drawn.Add(new GUIRecord("slider", name + " = " + value.ToString(CultureInfo.InvariantCulture)));
            return value;
        }

        internal static void SetNextControlName(string name)
        {
            nextControlName = name;
        }

        private static string TakeControlName()
        {
            string name = nextControlName;
            nextControlName = null;
            return name;
        }

        // Finds the text queued for a field named by its control name or by the caption drawn before it.
        private static string TakeField(out string queued)
        {
            string controlName = TakeControlName();
            queued = null;
            for (int i = 0; i < frameTexts.Count; i++)
            {
                string label = frameTexts[i].Key;
                if ((controlName != null && SameLabel(label, controlName)) || (lastCaption.Length > 0 && SameLabel(label, lastCaption)))
                {
                    queued = frameTexts[i].Value;
                    frameTexts.RemoveAt(i);
                    break;
                }
            }
            return lastCaption.Length > 0 ? Key(lastCaption) : (controlName ?? string.Empty);
        }
    }
}
