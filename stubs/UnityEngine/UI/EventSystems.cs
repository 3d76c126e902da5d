// Stand-in for Unity's UnityEngine.EventSystems (UIBehaviour base and the EventSystem; no pointer input is simulated).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        // As in Unity: the component is enabled and its GameObject is active in the hierarchy.
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class EventSystem : UIBehaviour
    {
        private static EventSystem current_;

        // The one set last, or else the first active EventSystem in the scene.
        public static EventSystem current
        {
            get
            {
                if (current_ == null || !current_.isActiveAndEnabled)
                {
                    current_ = null;
                    foreach (EventSystem system in FindObjectsOfType<EventSystem>())
                    {
                        if (system.isActiveAndEnabled)
                        {
                            current_ = system;
                            break;
                        }
                    }
                }
                return current_;
            }
            set
            {
                current_ = value;
            }
        }
    }
}
