// Stand-in for Unity's pointer and keyboard input to uGUI: lets a host click buttons and fill controls by their label.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.UI
{
    public static class UIHost
    {
        // Invokes onClick of every active, interactable Button whose child Text (or, without one, its GameObject name)
        // reads LABEL as plain text. Returns how many were clicked.
        public static int Click(string label)
        {
            int clicked = 0;
            foreach (Button button in FindObjectsOfType<Button>())
            {
                if (button.IsActive() && button.IsInteractable() && GUIRecorder.SameLabel(LabelOf(button), label))
                {
                    button.onClick.Invoke();
                    clicked++;
                }
            }
            return clicked;
        }

        // Sets the active InputField, Slider, Toggle or Dropdown whose GameObject is named LABEL (a Toggle also by its
        // child Text), raising its events
        // as a user would (an InputField also ends editing). Returns false when there is none or the value does not parse.
        public static bool Type(string label, string text)
        {
            foreach (Selectable control in FindObjectsOfType<Selectable>())
            {
                if (!control.IsActive() || !control.IsInteractable() || !(GUIRecorder.SameLabel(control.gameObject.name, label) || (control is Toggle && HasText(control, label))))
                {
                    continue;
                }
                InputField field = control as InputField;
                Slider slider = control as Slider;
                Toggle toggle = control as Toggle;
                Dropdown dropdown = control as Dropdown;
                if (field != null)
                {
                    field.text = text;
                    field.onEndEdit.Invoke(field.text);
                    return true;
                }
                float number;
                if (slider != null && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    slider.value = number;
                    return true;
                }
                bool on;
                if (toggle != null && bool.TryParse(text, out on))
                {
                    toggle.isOn = on;
                    return true;
                }
                if (dropdown != null)
                {
                    for (int i = 0; i < dropdown.options.Count; i++)
                    {
                        if (GUIRecorder.SameLabel(dropdown.options[i].text, text))
                        {
                            dropdown.value = i;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        // One line per active uGUI control: buttons by label, the other controls by GameObject name and value; then one per
        // active Text outside the controls, by GameObject name and text.
        public static List<string> Describe()
        {
            List<string> lines = new List<string>();
            foreach (Selectable control in FindObjectsOfType<Selectable>())
            {
                if (!control.IsActive())
                {
                    continue;
                }
                string state = control.IsInteractable() ? string.Empty : " (disabled)";
                if (control is Button)
                {
                    lines.Add("ui button: " + LabelOf((Button)control) + state);
                }
                else if (control is InputField)
                {
                    lines.Add("ui field: " + control.gameObject.name + " = \"" + ((InputField)control).text + "\"" + state);
                }
                else if (control is Slider)
                {
                    lines.Add("ui slider: " + control.gameObject.name + " = " + ((Slider)control).value.ToString(CultureInfo.InvariantCulture) + state);
                }
                else if (control is Toggle)
                {
                    lines.Add("ui toggle: " + control.gameObject.name + " = " + ((Toggle)control).isOn + state);
                }
                else if (control is Dropdown)
                {
                    Dropdown dropdown = (Dropdown)control;
                    string shown = dropdown.value >= 0 && dropdown.value < dropdown.options.Count ? dropdown.options[dropdown.value].text : string.Empty;
                    lines.Add("ui dropdown: " + control.gameObject.name + " = " + shown + state);
                }
            }
            // Then what the texts outside the controls read (labels, HUD values, score rows).
            foreach (Text text in FindObjectsOfType<Text>())
            {
                if (text.IsActive() && GUIRecorder.Plain(text.text).Length > 0 && !InControl(text.transform))
                {
                    lines.Add("ui text: " + text.gameObject.name + " = " + GUIRecorder.Plain(text.text));
                }
            }
            return lines;
        }

        private static bool InControl(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                if (t.GetComponent<Selectable>() != null)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool HasText(Component control, string label)
        {
            foreach (Text text in control.GetComponentsInChildren<Text>(true))
            {
                if (GUIRecorder.SameLabel(text.text, label))
                {
                    return true;
                }
            }
            return false;
        }

        private static string LabelOf(Button button)
        {
            foreach (Text text in button.GetComponentsInChildren<Text>(true))
            {
                if (GUIRecorder.Plain(text.text).Length > 0)
                {
                    return GUIRecorder.Plain(text.text);
                }
            }
            return button.gameObject.name;
        }

        private static T[] FindObjectsOfType<T>() where T : Object
        {
            return Object.FindObjectsOfType<T>();
        }
    }
}
