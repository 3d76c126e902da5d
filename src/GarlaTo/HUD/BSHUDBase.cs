/*
 * Static hub for the heads-up display: it keeps one current HUD instance and passes each change of
 * the observed game object to that instance and to any static subscribers.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GarlaTo.HUD
{
    public class BSHUDBase : BSObjectBehaviour
    {
        protected static BSHUDBase instance;
        protected static GameObject observed;
        protected static BasicCharacterBase observedClass;
        protected static Camera ObservingCamera;

        public static BSHUDBase Instance
        {
            get
            {
                return instance;
            }

            protected set
            {
                instance = value;
            }
        }

        /// <summary>
        /// The instance's virtual hook runs before the static delegate, and either one is skipped
        /// when it is absent.
        /// </summary>
        public static void UpdateObserve(GameObject newObserve)
        {
            if (Instance)
            {
                Instance.SwitchObserve(newObserve);
            }
            if (onSwitchObserve != null)
            {
                onSwitchObserve(newObserve);
            }
        }

        public delegate void OnSwitchObserve(GameObject newObserve);
        public static OnSwitchObserve onSwitchObserve;
        public static BasicCharacterBase ObservedClass
        {
            get
            {
                return observedClass;
            }
            
        }

        /// <summary>
        /// This does nothing here, and subclasses override it to react to the new observed object.
        /// </summary>
        protected virtual void SwitchObserve(GameObject newObserve)
        {

        }
    }
}
