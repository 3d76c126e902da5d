/*
 * Keeps nine terrain chunk instances as a 3×3 window around a centre chunk index of the map
 * described by mapData. InitializeMap places the nine around the world origin one ChunkSize apart,
 * cleans each one and has mapData initialize its terrain data. Assigning ChunkIndex, directly or
 * through the LoadChunk overloads, clamps the index so every neighbour stays inside the map, then
 * gives each instance its own index while the instances keep their positions. CheckValidity gates
 * that path, which throws when mapData, an instance or its terrain data is missing. A static
 * Instance points to one manager.
 */
using UnityEngine;

namespace OWTool
{
     [ExecuteInEditMode]
     [AddComponentMenu( "OWTool/Chunk Manager" )]
     public class ChunkManager : BSObjectBehaviour
     {
          /// <summary>
          /// Set by Awake on the first manager and refilled by Update whenever it is empty; the
          /// setter is private, so only this class assigns it.
          /// </summary>
          private static ChunkManager instance;
          public static ChunkManager Instance
          {
               get
               {
                    return instance;
               }
               private set
               {
                    instance = value;
               }
          }

          public MapData mapData;
          [SerializeField]
          private Vector2 chunkIndex;

          public Vector2 ChunkIndex
          {
               get
               {
                    return chunkIndex;
               }
               set
               {
                    // An equal index returns here, so reassigning the same index does not reload.
                    // The field is written before the calls below, so it holds the new value even
                    // if they throw.
                    if ( chunkIndex == value ) return;
                    chunkIndex = value;
                    ProcessChunkIndex();
                    LoadChunk();
               }
          }

          /// <summary>
          /// The nine slots are named by their place in the window; CheckValidity needs all nine
          /// and their terrain data set.
          /// </summary>
          public ChunkInstance upLeftTerrain;
          public ChunkInstance upTerrain;
          public ChunkInstance upRightTerrain;
          public ChunkInstance leftTerrain;
          public ChunkInstance centerTerrain;
          public ChunkInstance rightTerrain;
          public ChunkInstance downLeftTerrain;
          public ChunkInstance downTerrain;
          public ChunkInstance downRightTerrain;

          /// <summary>
          /// Each data getter yields null instead of touching a missing or destroyed instance,
          /// since Unity objects test false in both cases.
          /// </summary>
          public TerrainData upLeftData
          {
               get
               {
                    if ( upLeftTerrain ) return upLeftTerrain.terrainData;
                    return null;
               }
          }
          public TerrainData upData
          {
               get
               {
                    if ( upTerrain ) return upTerrain.terrainData;
                    return null;
               }
          }
          public TerrainData upRightData
          {
               get
               {
                    if ( upRightTerrain ) return upRightTerrain.terrainData;
                    return null;
               }
          }
          public TerrainData leftData
          {
               get
               {
                    if ( leftTerrain ) return leftTerrain.terrainData;
                    return null;
               }
          }
          public TerrainData centerData
          {
               get
               {
                    if ( centerTerrain ) return centerTerrain.terrainData;
                    return null;
               }
          }
          public TerrainData rightData
          {
               get
               {
                    if ( rightTerrain ) return rightTerrain.terrainData;
                    return null;
               }
          }
          public TerrainData downLeftData
          {
               get
               {
                    if ( downLeftTerrain ) return downLeftTerrain.terrainData;
                    return null;
               }
          }
          public TerrainData downData
          {
               get
               {
                    if ( downTerrain ) return downTerrain.terrainData;
                    return null;
               }
          }
          public TerrainData downRightData
          {
               get
               {
                    if ( downRightTerrain ) return downRightTerrain.terrainData;
                    return null;
               }
          }

          public void InitializeMap()
          {
               // Without mapData nothing happens. The nine instances are dereferenced without
               // checks, so all must be assigned. For example, with a ChunkSize of 256 the up-left
               // instance lands at (-256, 0, 256) and the down-right one at (256, 0, -256).
               if ( mapData )
               {
                    upLeftTerrain.transform.position = new Vector3( -1, 0, 1 ) * mapData.ChunkSize;
                    upTerrain.transform.position = new Vector3( 0, 0, 1 ) * mapData.ChunkSize;
                    upRightTerrain.transform.position = new Vector3( 1, 0, 1 ) * mapData.ChunkSize;

                    leftTerrain.transform.position = new Vector3( -1, 0, 0 ) * mapData.ChunkSize;
                    centerTerrain.transform.position = new Vector3( 0, 0, 0 ) * mapData.ChunkSize;
                    rightTerrain.transform.position = new Vector3( 1, 0, 0 ) * mapData.ChunkSize;

                    downLeftTerrain.transform.position = new Vector3( -1, 0, -1 ) * mapData.ChunkSize;
                    downTerrain.transform.position = new Vector3( 0, 0, -1 ) * mapData.ChunkSize;
                    downRightTerrain.transform.position = new Vector3( 1, 0, -1 ) * mapData.ChunkSize;

                    // Clean up artefacts
                    upLeftTerrain.CleanUp();
                    upTerrain.CleanUp();
                    upRightTerrain.CleanUp();

                    leftTerrain.CleanUp();
                    centerTerrain.CleanUp();
                    rightTerrain.CleanUp();

                    downLeftTerrain.CleanUp();
                    downTerrain.CleanUp();
                    downRightTerrain.CleanUp();

                    // Initialize Terrains
                    mapData.InitializeMap( upLeftData );
                    mapData.InitializeMap( upData );
                    mapData.InitializeMap( upRightData );

                    mapData.InitializeMap( leftData );
                    mapData.InitializeMap( centerData );
                    mapData.InitializeMap( rightData );

                    mapData.InitializeMap( downLeftData );
                    mapData.InitializeMap( downData );
                    mapData.InitializeMap( downRightData );
               }
          }

          public bool CheckValidity()
          {
               // Checks in three stages, each only when the previous one passed: mapData, then the
               // nine instances, then their terrain data. The assignments rely on Unity's implicit
               // bool conversion on objects.
               bool isValid = mapData;
               if ( isValid )
               {
                    isValid = upLeftTerrain && upTerrain && upRightTerrain &&
                              leftTerrain && centerTerrain && rightTerrain &&
                              downLeftTerrain && downTerrain && downRightTerrain;
               }
               if ( isValid )
               {
                    isValid = upLeftData && upData && upRightData &&
                              leftData && centerData && rightData &&
                              downLeftData && downData && downRightData;
               }
               return isValid;
          }

          public void ProcessChunkIndex()
          {
               System.Func<System.Exception> exceptionMapNotReady = () =>
               {
                    return new System.Exception( "Map is not ready to process!" );
               };
               if ( !CheckValidity() ) throw exceptionMapNotReady();

               // Clamps each axis to 1 .. ChunkPerRow - 2 so that the neighbours at ±1 stay within
               // 0 .. ChunkPerRow - 1; an index of 0 or -3 becomes 1. The field is written
               // directly, so no reload is triggered from here.
               if ( chunkIndex.x <= 0 ) chunkIndex.x = 1;
               // An index at or past the last chunk becomes ChunkPerRow - 2. For example, with 10
               // chunks per row, 9 or 12 becomes 8.
               if ( chunkIndex.x >= mapData.ChunkPerRow - 1 ) chunkIndex.x = mapData.ChunkPerRow - 2;
               if ( chunkIndex.y <= 0 ) chunkIndex.y = 1;
               if ( chunkIndex.y >= mapData.ChunkPerRow - 1 ) chunkIndex.y = mapData.ChunkPerRow - 2;
          }

          public void LoadChunk()
          {
               System.Func<System.Exception> exceptionMapNotReady = () =>
               {
                    return new System.Exception( "Map is not ready to process!" );
               };
               if ( !CheckValidity() ) throw exceptionMapNotReady();

               // ProcessChunkIndex runs again here so that a direct call to LoadChunk also works
               // on a clamped index.
               ProcessChunkIndex();

               // Up adds 1 to y and left subtracts 1 from x. For example, a centre of (1, 1) gives
               // the up-left instance (0, 2) and the down-right instance (2, 0).
               upLeftTerrain.ChunkIndex = ChunkIndex + new Vector2( -1, 1 );
               upTerrain.ChunkIndex = ChunkIndex + new Vector2( 0, 1 );
               upRightTerrain.ChunkIndex = ChunkIndex + new Vector2( 1, 1 );

               leftTerrain.ChunkIndex = ChunkIndex + new Vector2( -1, 0 );
               centerTerrain.ChunkIndex = ChunkIndex + new Vector2( 0, 0 );
               rightTerrain.ChunkIndex = ChunkIndex + new Vector2( 1, 0 );

               downLeftTerrain.ChunkIndex = ChunkIndex + new Vector2( -1, -1 );
               downTerrain.ChunkIndex = ChunkIndex + new Vector2( 0, -1 );
               downRightTerrain.ChunkIndex = ChunkIndex + new Vector2( 1, -1 );
          }

          public void LoadChunk( Vector2 position )
          {
               // Goes through the property, so an unchanged index loads nothing and a changed one
               // is clamped and loaded.
               ChunkIndex = position;
          }

          public void LoadChunk( int x, int y )
          {
               ChunkIndex = new Vector2( x, y );
          }

          void Awake()
          {
               // When another manager already holds Instance, this component removes itself and
               // returns before it can take over the static reference.
               var _instance = ChunkManager.Instance;
               if ( _instance && _instance != this )
               {
                    Destroy( this );
                    Debug.LogError( "Already have one instance of " + typeof( ChunkManager ).ToString() + " in this gameobject." );
                    return;
               }
               ChunkManager.Instance = this;
          }

          void Update()
          {
               // Refills Instance when it is empty, for example after the held manager was
               // destroyed; with ExecuteInEditMode this also runs in the editor.
               if ( !ChunkManager.Instance ) ChunkManager.Instance = this;
          }
     }
}
