/*
 * Gives the GameObject carrying this component a serialized GUID. The GUID is regenerated when it
 * is empty or when another loaded helper already holds the same value, such as after an object is
 * duplicated. Awake and Unity's editor Reset both run this check, in edit mode too.
 */
using UnityEngine;

namespace Pathfinding
{
    [HelpURL("http://arongranberg.com/astar/docs/class_pathfinding_1_1_unity_reference_helper.php")]
    [ExecuteInEditMode]
    public class UnityReferenceHelper : MonoBehaviour
    {
        [SerializeField]
        [HideInInspector]
        private string guid;

        public string GetGUID()
        {
            return guid;
        }

        public void Awake()
        {
            Reset();
        }

        public void Reset()
        {
            if (string.IsNullOrEmpty(guid))
            {
                //Generate a new GUID
                guid = Pathfinding.Util.Guid.NewGuid().ToString();
                Debug.Log("Created new GUID - " + guid);
            }
            else
            {
                // FindObjectsOfType only searches active loaded objects, so clashes with inactive
                // or unloaded helpers are not found.
                UnityReferenceHelper[] helpers = FindObjectsOfType(typeof(UnityReferenceHelper)) as UnityReferenceHelper[];

                foreach (UnityReferenceHelper helper in helpers)
                {
                    if (helper != this && guid == helper.guid)
                    {
                        //This one is a copy!
                        guid = Pathfinding.Util.Guid.NewGuid().ToString();
                        Debug.Log("Created new GUID - " + guid);
                        // Stops at the first clash; the new GUID is not checked again against the
                        // others.
                        return;
                    }
                }
            }
        }
    }
}
