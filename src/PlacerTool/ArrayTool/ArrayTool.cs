/*
 * Fills a container child with copies of a prefab arranged in a row × depth × column grid,
 * stepping by the prefab's bounds plus spacing. OnValidate clamps the counts and measures the
 * prefab, then flags a placement that the next edit-mode Update carries out through Place. The
 * parameterless Place recreates the container when it is missing or not under this object, and the
 * grid pass empties it and instantiates the copies. In play mode the component can remove itself
 * on Awake, and OnDestroy moves the container's children up to this object before destroying the
 * container.
 */
using UnityEngine;

namespace PlacerTool.ArrayTool
{
     /// <summary>
     /// 배열 배치 툴. 모서리에 배치하여 등록된 프리팹을 배치한다.
     /// </summary>
     [ExecuteInEditMode]
     [SelectionBase]
     public class ArrayTool : MonoBehaviour
     {
          public GameObject _prefab;
          /// <summary>
          /// Set by OnValidate and cleared by Update, which then places, so placement happens in
          /// Update and not inside OnValidate.
          /// </summary>
          bool doPlace = false;
          [HideInInspector]
          public Transform containerObj;
          public int row = 1;
          public int column = 1;
          public int depth = 1;
          public Vector3 spacing = Vector3.zero;
          public bool destroyOnAwake = true;
          [HideInInspector]
          private Bounds prefabBound = new Bounds();

          void Awake()
          {
               // A container that is neither a direct child nor has this object as its root is
               // replaced by a new one.
               if ( !containerObj || ( containerObj.parent != transform && containerObj.root != transform ) )//컨테이너가 없는 경우!
               {
                    CreateVirtualContainer();
               }

               if ( destroyOnAwake && Application.isPlaying )//Runtime일 경우 Destroy 가능
               {
                    Destroy( this );
               }
          }

          void OnValidate()
          {
               // Raises counts below 1 to 1 and leaves larger ones as they are, through a float
               // clamp with no upper limit.
               row = (int)Mathf.Clamp( row, 1, float.PositiveInfinity );
               column = (int)Mathf.Clamp( column, 1, float.PositiveInfinity );
               depth = (int)Mathf.Clamp( depth, 1, float.PositiveInfinity );

               if ( _prefab )
               {
                    prefabBound = Utils.GetEncapsulateBound( _prefab );
                    doPlace = true;
               }
          }

          void OnDestroy()
          {
               if ( containerObj )
               {
                    if ( containerObj.root == transform || containerObj.parent == transform )
                    {
                         var children = Utils.GetAllChildTransform( containerObj );
                         for(int i = 0; i < children.Length; ++i )
                         {
                              // Reparenting with worldPositionStays true keeps each placed object
                              // where it is in the world once the container goes away.
                              if ( children[i] )
                                   children[i].SetParent( transform, true );
                         }

                         Destroy( containerObj.gameObject );
                    }
               }
          }

          void Update()
          {
               if ( doPlace )
               {
                    doPlace = false;
                    if ( !Application.isPlaying )
                    {
                         Place();
                    }
               }
          }

          void CreateVirtualContainer()
          {
               containerObj = new GameObject().transform;
               containerObj.name = "Array Container";
               containerObj.SetParent( transform, false );
               containerObj.transform.localPosition = Vector3.zero;
               containerObj.transform.localRotation = Quaternion.identity;
          }

          /// <summary>
          /// 현재의 컨테이너에 배치.
          /// </summary>
          public void Place()
          {
               if ( !containerObj || ( containerObj.root != transform && containerObj.parent != transform ) )//컨테이너가 없는 경우!
               {
                    CreateVirtualContainer();
               }

               Place( containerObj );
          }

          /// <summary>
          /// 파라미터로 받아온 컨테이너에 배치.
          /// </summary>
          public virtual void Place( Transform container )
          {
               if ( container )
               {
                    Utils.DeleteAllChild( container );
                    System.GC.Collect();

                    // When the container sits under this object, it is reset to this object's
                    // origin and orientation, so the grid starts there.
                    if ( containerObj.root == transform || containerObj.parent == transform )
                    {//localizing
                         containerObj.transform.localPosition = Vector3.zero;
                         containerObj.transform.localRotation = Quaternion.identity;
                    }

                    for( int d = 0; d < depth; ++d )
                    {
                         for ( int c = 0; c < column; ++c )
                         {
                              for ( int r = 0; r < row; ++r )
                              {
                                   GameObject newObject = null;
                                   newObject = Instantiate<GameObject>( _prefab );

                                   // Stops at the first failed instantiation, leaving the copies
                                   // made so far.
                                   if ( !newObject ) return;

                                   // Positions are assigned before parenting, and SetParent with
                                   // false keeps them as local values, so the grid is laid out in
                                   // the container's space. For example, a bound size of (2, 1,
                                   // 3), spacing (0.5, 0, 0) and r = 2, d = 0, c = 1 give (5, 0,
                                   // 3).
                                   newObject.transform.position = new Vector3( prefabBound.size.x * r, prefabBound.size.y * d, prefabBound.size.z * c ) + Vector3.Scale( spacing, new Vector3( r, d, c ) );
                                   newObject.transform.rotation = Quaternion.identity;
                                   newObject.transform.SetParent( container, false );
                              }
                         }
                    }

               }
          }

     }
}
