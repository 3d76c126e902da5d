/*
 * Places water tile prefabs with ArrayTool's grid and links every placed tile to this object's
 * PlanarReflection and WaterBase. Prefabs without a WaterTile are rejected with an error. The grid
 * is built with this object moved to the origin and unrotated, and its original pose is restored
 * afterwards. When recalculateColliderBound is on and a BoxCollider is present, the tiles'
 * renderer bounds are merged and the collider is fitted to them.
 */
using UnityEngine;

namespace PlacerTool.ArrayTool
{
     /// <summary>
     /// Water4Advanced, PlanarReflection을 사용하는 타일에 적용할 수 있다. (InfinityWater4Advanced 타일의 경우에도 사용 가능)
     /// WaterBase와 반사 설정을 사용하며, WaterTile 컴포넌트가 있는 타일에서만 작동한다.
     /// 일반 오브젝트에서 사용하려면 Array Tool을 사용하자.
     /// </summary>
     [RequireComponent( typeof( UnityStandardAssets.Water.GerstnerDisplace ) )]
     [RequireComponent( typeof( UnityStandardAssets.Water.PlanarReflection ) )]
     [RequireComponent( typeof( UnityStandardAssets.Water.WaterBase ) )]
     [ExecuteInEditMode]
     [SelectionBase]
     public class ArrayToolWater4Advanced : ArrayTool
     {
          [Tooltip( "Should we calculate the attached collder bounds? (Box Collider only)" )]
          public bool recalculateColliderBound = false;

          public override void Place( Transform container )
          {
               if(_prefab.GetComponent<UnityStandardAssets.Water.WaterTile>() == null )
               {
                    Debug.LogError( "Only Accept prefab with WaterTitle component. If you want to place generic object, use ArrayTool instead.", _prefab );
                    return;
               }

               // With this object at the origin, the renderer bounds gathered below are measured
               // without its position or rotation; scale is not reset.
               var origPos = transform.position;
               var origRot = transform.rotation;
               transform.position = Vector3.zero;
               transform.rotation = Quaternion.identity;

               base.Place( container );
               
               BoxCollider collider = GetComponent<BoxCollider>();
               // Becomes true after the first renderer, whose bounds replace the empty start box
               // so that the origin is not pulled into the result.
               bool boundsNotSet = false;
               Bounds colliderBounds = new Bounds( Vector3.zero, Vector3.zero );

               // Walks the direct children of containerObj, which is the container the
               // parameterless Place fills.
               for ( int i = 0; i < containerObj.childCount; ++i )
               {
                    UnityStandardAssets.Water.WaterTile subTile = containerObj.GetChild(i).GetComponent<UnityStandardAssets.Water.WaterTile>();

                    if ( subTile )
                    {
                         subTile.reflection = GetComponent<UnityStandardAssets.Water.PlanarReflection>();
                         subTile.waterBase = GetComponent<UnityStandardAssets.Water.WaterBase>();

                         if ( recalculateColliderBound && collider )
                         {
                              Renderer rend = subTile.GetComponent<Renderer>();
                              if ( rend )
                              {
                                   // Calc bound
                                   if ( boundsNotSet )
                                   {
                                        colliderBounds.Encapsulate( rend.bounds );
                                   }else{
                                        colliderBounds = rend.bounds;
                                        boundsNotSet = true;
                                   }
                              }
                         }
                    }
               }

               if ( collider && recalculateColliderBound )
               {
                    // Converts the merged world bounds into the collider's local space;
                    // InverseTransformVector divides by this object's scale, so with scale (2, 1,
                    // 2) a merged size of (20, 1, 20) becomes (10, 1, 10).
                    collider.center = transform.InverseTransformPoint( colliderBounds.center );
                    collider.size = transform.InverseTransformVector( colliderBounds.size );
               }

               transform.position = origPos;
               transform.rotation = origRot;
          }
     }
}
