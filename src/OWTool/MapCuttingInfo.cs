/*
 * Holds a pivot and two lists of scene objects as one shared scene component. Instance looks the
 * component up with FindObjectOfType only while its cached field is empty, and Awake destroys any
 * further copy after logging an error.
 */
using UnityEngine;
using System.Collections.Generic;

namespace OWTool
{
     [ExecuteInEditMode]
     [AddComponentMenu( "OWTool/Map Cutting Information" )]
     public class MapCuttingInfo : MonoBehaviour
     {
          protected static MapCuttingInfo instance;
          public static MapCuttingInfo Instance
          {
               get
               {
                    if ( !instance ) instance = FindObjectOfType<MapCuttingInfo>();
                    return instance;
               }
          }

          public Transform pivot;
          public List<GameObject> singletonObjects = new List<GameObject>();
          public List<GameObject> excludingObjects = new List<GameObject>();

          void Awake()
          {
               if ( Instance && Instance != this )
               {
                    Debug.LogError( "Only one instance of " + GetType().ToString() + " allowed!" );
                    // DestroyImmediate removes the extra component at once, in edit mode too.
                    DestroyImmediate( this );
               }
          }
     }
}
