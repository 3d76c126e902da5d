/*
 * Lays prefab copies end to end along a polyline of points kept in this object's local space,
 * turning each copy to follow the path. PlaceObjects seeds Unity's Random with the group seed, so
 * the same seed repeats the same prefab picks; it then clears earlier output and walks the points
 * one prefab length plus spacing at a time. Each copy is parented under groupObject and recorded
 * in instantiatedObjects so that ClearObjects can remove it. PrefabSettings caches a prefab's
 * bounds and which of its local axes point forward and up. When the object is selected, gizmos
 * draw the points and the segments between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PlacerTool.CurvePlacer
{
     public class CurvePlacer : MonoBehaviour
     {
          /// <summary>
          /// The negative members take the same bound length as their positive axis and only flip
          /// the direction used for orientation.
          /// </summary>
          public enum Axis
          {
               X, Y, Z, NegativeX, NegativeY, NegativeZ
          }

          public enum ArrangeMethod
          {
               RANDOM
          }

          [Serializable]
          public class GUIParameter
          {
               public bool showPoints;
               public bool showPrefabs;
               public bool autoPlace;
               public float groundOffset;
          }

          [Serializable]
          public class PrefabSettings
          {
               [SerializeField] private GameObject _prefab;
               public Bounds prefabBound = new Bounds();
               [SerializeField] private Axis _forward = Axis.Z;
               [SerializeField] private Axis _upward = Axis.Y;
               public bool showOnGUI = true;

               public GameObject prefab
               {
                    get { return _prefab; }
                    set
                    {
                         // Bounds are recalculated only when a different prefab is assigned
                         // through this property; setting the serialized field directly leaves
                         // prefabBound as it was.
                         if ( value != prefab ) _prefab = value;
                         else
                         {
                              return;
                         }


                         _prefab = value;
                         if ( _prefab )
                         {
                              prefabBound = RecalculateBounds();
                         }
                    }
               }

               public Bounds RecalculateBounds()
               {
                    if ( !_prefab )
                    {
                         return new Bounds();
                    }

                    // Moves and rotates the prefab object itself, not a copy, to the origin so
                    // that renderer bounds are measured unrotated, and restores its pose before
                    // returning.
                    var origPos = _prefab.transform.position;
                    var origRot = _prefab.transform.rotation;
                    GameObject tempObj = _prefab;
                    tempObj.transform.position = Vector3.zero;
                    tempObj.transform.rotation = Quaternion.identity;

                    List<Renderer> rends = new List<Renderer>( Utils.GetComponentsInChildren<MeshRenderer>( tempObj ) );
                    rends.AddRange( Utils.GetComponentsInChildren<SkinnedMeshRenderer>( tempObj ) );

                    // The box starts from the root renderer's bounds when there is one, and
                    // otherwise as a zero-size box at the origin, which the encapsulation then
                    // includes.
                    Bounds bound = new Bounds( tempObj.transform.position, Vector3.zero );
                    if ( tempObj.GetComponent<Renderer>() ) bound = tempObj.GetComponent<Renderer>().bounds;

                    foreach ( Renderer rend in rends )
                         bound.Encapsulate( rend.bounds );

                    // Only the size is kept; placement measures step lengths from it.
                    bound.center = Vector3.zero;
                    tempObj.transform.position = origPos;
                    tempObj.transform.rotation = origRot;

                    return bound;
               }

               #region Properties

               public Axis forward
               {
                    get { return _forward; }
                    set { _forward = value; }
               }

               public Axis upward
               {
                    get { return _upward; }
                    set { _upward = value; }
               }

               #endregion
          }

          public GUIParameter guiParameters = new GUIParameter();
          /// <summary>
          /// A private field without SerializeField, so Unity does not save it; the setter
          /// re-places the objects when the value changes.
          /// </summary>
          int groupSeed = 0;
          public int GroupSeed
          {
               get { return groupSeed; }
               set
               {
                    if ( value != groupSeed )
                    {
                         groupSeed = value;
                         PlaceObjects();
                    }

                    groupSeed = value;
               }
          }
          public ArrangeMethod arrangeMethod = ArrangeMethod.RANDOM;
          public float spacing = 0f;
          public List<Vector3> points = new List<Vector3>();
          public List<PrefabSettings> prefabs = new List<PrefabSettings>();
          public Color lineColor = Color.red;
          /// <summary>
          /// Size of the gizmo cube drawn at each point, lifted by half its height so that its base
          /// sits on the point.
          /// </summary>
          public Vector3 rectSize = new Vector3( 5f, 10f, 5f );
          [HideInInspector]
          public Transform groupObject;
          public List<GameObject> instantiatedObjects = new List<GameObject>();



          void Awake()
          {
               CheckValid();
          }

          void Start()
          {

          }

          /// <summary>
          /// Creates the group object when it is missing and resets it to this object's local
          /// origin and orientation on every call, with worldPositionStays false.
          /// </summary>
          void CheckValid()
          {
               if ( !groupObject )
               {
                    groupObject = new GameObject().transform;
                    groupObject.name = "Curve Group Object";
               }
               groupObject.SetParent( transform, false );
               groupObject.localPosition = Vector3.zero;
               groupObject.localRotation = Quaternion.identity;
          }

          public void ClearObjects()
          {
               // Destroys the recorded copies first, then deletes whatever children remain under
               // the group object.
               for ( int i = 0; i < instantiatedObjects.Count; ++i )
                    DestroyImmediate( instantiatedObjects[i] );
               instantiatedObjects.Clear();
               Utils.DeleteAllChild( groupObject );
          }

          public void PlaceObjects()
          {
               CheckValid();

               // Backup seed
               int backupSeed = Random.seed;
               Random.seed = groupSeed;

               // A path needs at least two points and at least one prefab entry.
               if ( points.Count <= 1 || prefabs.Count == 0 )
               {
                    return;
               }

               ClearObjects();
               // Keeps only entries whose prefab is set, using Unity's implicit bool on the
               // object.
               var validPrefabs = prefabs.FindAll( item => { return item.prefab; } );

               if ( validPrefabs.Count == 0 ) return;

               Vector3 curPoint = points[0];

               int nextIndex = 1;
               //Place Loop
               switch ( arrangeMethod )
               {//Arrange Method
                    case ArrangeMethod.RANDOM:
                         // Walks from the first point to the last, one prefab length at a time.
                         // The loop ends when curPoint lands exactly on the final point, or
                         // when a step is zero or less and would never get there.
                         while ( curPoint != points[points.Count - 1] )
                         {
                              // Random.Range with int arguments excludes the upper value, so every
                              // valid entry can be picked.
                              int index = Random.Range( 0, validPrefabs.Count );
                              PrefabSettings prefab = validPrefabs[index];
                              GameObject newObject = null;
                              newObject = Instantiate( prefab.prefab );

                              if ( !newObject ) return;

                              // curPoint is local; only the copy's position is converted to world
                              // space.
                              Vector3 worldPos = transform.TransformPoint( curPoint );
                              newObject.transform.position = worldPos;
                              newObject.transform.rotation = Quaternion.identity;

                              instantiatedObjects.Add( newObject );

                              float forwardAxisLength = 0f;
                              // The step along the path is the bound size on the forward axis; a
                              // negative axis uses the same size.
                              switch ( prefab.forward )
                              {
                                   case Axis.X:
                                        forwardAxisLength = prefab.prefabBound.size.x;
                                        break;
                                   case Axis.Y:
                                        forwardAxisLength = prefab.prefabBound.size.y;
                                        break;
                                   case Axis.Z:
                                        forwardAxisLength = prefab.prefabBound.size.z;
                                        break;
                                   case Axis.NegativeX:
                                        forwardAxisLength = prefab.prefabBound.size.x;
                                        break;
                                   case Axis.NegativeY:
                                        forwardAxisLength = prefab.prefabBound.size.y;
                                        break;
                                   case Axis.NegativeZ:
                                        forwardAxisLength = prefab.prefabBound.size.z;
                                        break;
                              }



                              // worldPositionStays true keeps the world position just set.
                              newObject.transform.SetParent( groupObject, true );
                              newObject.isStatic = gameObject.isStatic;

                              Vector3 start = worldPos;
                              forwardAxisLength += spacing;
                              // This break leaves the while loop, ending placement when the step
                              // is zero or negative.
                              if ( forwardAxisLength <= 0 ) break;
                              // MoveTowards stops at points[nextIndex] rather than passing it, so
                              // a step ends at a corner when the segment is shorter.
                              curPoint = Vector3.MoveTowards( curPoint, points[nextIndex], forwardAxisLength );

                              if (Vector3.Distance( curPoint, points[nextIndex] ) == 0 && nextIndex < points.Count )
                                   ++nextIndex;

                              // When a step reached a corner early, the remaining length, measured
                              // as straight distance from the start, is spent on the next segment.
                              // For example, with start (0, 0, 0), corner (1, 0, 0), next point
                              // (1, 0, 5) and a step of 3, the first move stops at the corner, 1
                              // away, and the second moves 2 more to (1, 0, 2).
                              if ( Vector3.Distance( transform.InverseTransformPoint( start ), curPoint ) < forwardAxisLength && nextIndex < points.Count )
                              {
                                   curPoint = Vector3.MoveTowards( curPoint, points[nextIndex], forwardAxisLength - Vector3.Distance( transform.InverseTransformPoint( start ), curPoint ) );
                              }

                              newObject.transform.position = start;
                              // After LookAt the copy's forward axis points from start toward the
                              // new curPoint, so transform.forward is the path direction and
                              // transform.up the matching up.
                              newObject.transform.LookAt( transform.TransformPoint( curPoint ) );

                              Vector3 prefabForward = Vector3.zero;
                              Vector3 prefabUp = Vector3.zero;
                              Vector3 prefabRight = Vector3.zero;

                              // The two switches put the copy's up and the path direction into the
                              // slots named by the prefab's upward and forward axes, and a slot
                              // left at zero is then rebuilt by cross products. For example,
                              // forward X and upward Y set prefabRight to the path and prefabUp to
                              // up, and prefabForward becomes their cross product.
                              switch ( prefab.upward )
                              {
                                   case Axis.X:
                                        prefabRight = newObject.transform.up;
                                        break;
                                   case Axis.Y:
                                        prefabUp = newObject.transform.up;
                                        break;
                                   case Axis.Z:
                                        prefabForward = newObject.transform.up;
                                        break;
                                   case Axis.NegativeX:
                                        prefabRight = -newObject.transform.up;
                                        break;
                                   case Axis.NegativeY:
                                        prefabUp = -newObject.transform.up;
                                        break;
                                   case Axis.NegativeZ:
                                        prefabForward = -newObject.transform.up;
                                        break;
                              }

                              switch ( prefab.forward )
                              {
                                   case Axis.X:
                                        prefabRight = newObject.transform.forward;
                                        break;
                                   case Axis.Y:
                                        prefabUp = newObject.transform.forward;
                                        break;
                                   case Axis.Z:
                                        prefabForward = newObject.transform.forward;
                                        break;
                                   case Axis.NegativeX:
                                        prefabRight = -newObject.transform.forward;
                                        break;
                                   case Axis.NegativeY:
                                        prefabUp = -newObject.transform.forward;
                                        break;
                                   case Axis.NegativeZ:
                                        prefabForward = -newObject.transform.forward;
                                        break;
                              }

                              if ( prefabForward.magnitude == 0 ) prefabForward = Vector3.Cross( prefabRight, prefabUp );
                              if ( prefabUp.magnitude == 0 ) prefabUp = Vector3.Cross( prefabForward, prefabRight );
                              if ( prefabRight.magnitude == 0 ) prefabRight = Vector3.Cross( prefabForward, prefabUp );

                              // For two different axes, this turns the copy so that its chosen
                              // forward axis, with its sign, follows the path and its chosen
                              // upward axis points up.
                              newObject.transform.rotation = Quaternion.LookRotation( prefabForward, prefabUp );

                              // Center transform pivot
                              newObject.transform.position = Vector3.MoveTowards( newObject.transform.position, transform.TransformPoint( curPoint ), forwardAxisLength / 2 );
                         }
                         break;
               }

               // Recall seed
               Random.seed = backupSeed;
          }

          void DrawLine()
          {
               // Gizmos.color is shared, so it is saved and restored around the drawing.
               Color backupColor = Gizmos.color;
               Gizmos.color = lineColor;

               for ( int i = 0; i < points.Count; ++i )
               {//draw points
                    Gizmos.DrawCube( transform.TransformPoint( points[i] ) + Vector3.up * rectSize.y / 2, rectSize );

                    if ( i > 0 )
                    {
                         Gizmos.DrawLine( transform.TransformPoint( points[i - 1] ), transform.TransformPoint( points[i] ) );
                    }
               }

               Gizmos.color = backupColor;
          }

          void OnDrawGizmosSelected()
          {
               DrawLine();
          }
     }
}
