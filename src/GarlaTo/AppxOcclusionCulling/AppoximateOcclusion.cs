/*
 * Answers approximate visibility between world positions from precomputed data. A box grown from
 * colliders on cullingLayer is cut into cubes of side chunkSize, and each position maps to an
 * integer chunk index. The unordered pair of indices is then looked up in a dictionary
 * deserialized from a TextAsset. Setting globalBound recomputes the grid, OnValidate caps
 * chunkSize, and Awake registers Instance and loads the data. Questions the data cannot answer
 * count as visible.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace GarlaTo.AppxOcclusionCulling
{
	public class AppoximateOcclusion : BSObjectBehaviour {
		private static AppoximateOcclusion instance;
		/// <summary>
		/// Chunk limit: OnValidate raises chunkSize toward it, and OnDrawGizmos draws nothing at or
		/// above it.
		/// </summary>
		private int maxChunk = 100000;

		/// <summary>
		/// Copy of a Vector3 that compares the three floats exactly; the implicit conversions let
		/// Vector3 values pass where a Vector3s is expected, as in WorldPosVisibilityCheck.
		/// </summary>
		[Serializable]
		public class Vector3s : IEquatable<Vector3s> 
		{
			public float x;
			public float y;
			public float z;
			public Vector3s(float x,float y, float z)
			{
				this.x = x;
				this.y = y;
				this.z = z;
			}
			public Vector3s(Vector3 input):this(input.x, input.y, input.z){
			}
			public bool Equals(Vector3s other)
			{
				if (other == null) {
					return false;
				}
				return (other.x == x && other.y == y && other.z == z);
			}
			public override bool Equals(object obj)
			{
				if (obj == null) {
					return false;
				}
				Vector3s objAsPart = obj as Vector3s;
				return Equals(objAsPart);
			}
			public override int GetHashCode()
			{
				return ((Vector3)this).GetHashCode();
			}
			public override string ToString()
			{
				return string.Format("({0},{1},{2})",this.x,this.y,this.z);
			}
			public static implicit operator Vector3(Vector3s vec) {
				return new Vector3(vec.x,vec.y, vec.z);
			}
			public static implicit operator Vector3s(Vector3 vec) {
				return new Vector3s(vec);
			}
		}

		/// <summary>
		/// Unordered pair: (a, b) equals (b, a), and the hash is a sum of both hashes, so
		/// dictionary lookups ignore order.
		/// </summary>
		[Serializable]
		public class ChunkPair : IEquatable<ChunkPair>
		{
			public Vector3s chunk1;
			public Vector3s chunk2;
			public ChunkPair(Vector3s a, Vector3s b)
			{
				this.chunk1 = a;
				this.chunk2 = b;
			}
			public ChunkPair(Vector3 a, Vector3 b)
			{
				this.chunk1 = a;
				this.chunk2 = b;
			}
			public bool Equals(ChunkPair other )
			{
				if (other == null) {
					return false;
				}
				return (chunk1.Equals(other.chunk1) && chunk2.Equals(other.chunk2)) ||
					   (chunk1.Equals(other.chunk2) && chunk2.Equals(other.chunk1));
			}
			public override bool Equals(object obj){
				if (obj == null) {
					return false;
				}
				ChunkPair objAsPart = obj as ChunkPair;
				return Equals(objAsPart);
			}
			public override int GetHashCode()
			{
				return this.chunk1.GetHashCode() + this.chunk2.GetHashCode();
			}
		}

		public static AppoximateOcclusion Instance
        {
            get
            {
                return instance;
            }
		}
		public Vector3 ChunkCountXYZ
        {
            get
            {
				return new Vector3(_chunkCountX, _chunkCountY, _chunkCountZ);
            }
            private set
            {
				_chunkCountX = (int)value.x;
				_chunkCountY = (int)value.y;
				_chunkCountZ = (int)value.z;
            }
        }
        [SerializeField]
        private int _chunkCountX;
        [SerializeField]
        private int _chunkCountY;
        [SerializeField]
        private int _chunkCountZ;
        public int ChunkCount
        {
            get
            {
				return _chunkCountX * _chunkCountY * _chunkCountZ;
            }
		}

		public Color chunkColor = Color.white;
		public bool visualizeChunk;
		public LayerMask cullingLayer;
		[Tooltip("Capsule cast size")]
		public float castingSize;

		private Dictionary<ChunkPair, bool> visibilityDictionary = new Dictionary<ChunkPair, bool>();
        [Tooltip("GameObject that is used for testing Encapsulation, i.e the gameobject is inside the map or not.")]
		public Transform encapsulateTester;
		public Transform occlusionTester;
		/// <summary>
		/// Needs positive box size and chunk counts on every axis plus at least one loaded entry;
		/// until then every visibility check answers true.
		/// </summary>
		public bool IsReady
        {
            get
            {
                return (globalBound.size.x > 0 && globalBound.size.y > 0 && globalBound.size.z > 0 &&
                    _chunkCountX > 0 && _chunkCountY > 0 && _chunkCountZ > 0 &&
                    visibilityDictionary.Count > 0);
            }
        }

		public Color testedChunkColor = Color.white;
		[UnityEngine.HideInInspector][SerializeField]
		private Bounds _glBounds = new Bounds();
		public Bounds globalBound {
			get {
				return _glBounds;
			}
			set {
				_glBounds = value;
				SplitIntoChunk();
			}
		}

		/// <summary>
		/// Grows a box around every collider that Utils.IsLayerMask accepts for cullingLayer. The
		/// starting Bounds has zero size at the world origin, so the result also contains the
		/// origin.
		/// </summary>
		[ContextMenu("Bake Chunk")]
		public void EncapsulateRenderer(){

			Collider[] cols = FindObjectsOfType<Collider>();
			Bounds tmpBound = new Bounds();
			for (int i = 0; i < cols.Length; i++) {
				Collider col = cols[i];
				if (Utils.IsLayerMask(cullingLayer, col.gameObject.layer)) {
					tmpBound.Encapsulate (col.bounds);
				}
			}
			this.globalBound = tmpBound;
		}
		public float chunkSize = 13f;
		private float lastChunkSize = 13f;
		/// <summary>
		/// Counts round up so the grid covers the box: size 30 x 13 x 5 with chunkSize 13 gives 3 x
		/// 1 x 1. A chunkSize of zero or less zeroes every count, making IsReady false.
		/// </summary>
		public void SplitIntoChunk(){
			if (chunkSize <= 0) {
				ChunkCountXYZ = Vector3.zero;
				return;
			}
			_chunkCountX = Mathf.CeilToInt (globalBound.size.x / chunkSize);
			_chunkCountY = Mathf.CeilToInt (globalBound.size.y / chunkSize);
			_chunkCountZ = Mathf.CeilToInt (globalBound.size.z / chunkSize);
		}

		public TextAsset occlusionData
		{
			get{
				return _occlusionData;
			}
			set
			{
				_occlusionData = value;
			}
		}
		[SerializeField]
		private TextAsset _occlusionData;

		[ContextMenu("Load Occlusion Data")]
		public void LoadOcclusionDataFromFile(){

			if (occlusionData) {
				try {
					// A failure to deserialize or to cast replaces the data with an empty
					// dictionary, leaving the component not ready.
					visibilityDictionary = (Dictionary<ChunkPair, bool>)occlusionData.bytes.ByteArrayToObject ();
					if (IsReady) {
						Debug.Log ("Loaded Occlusion data.");
					} else {
						Debug.LogWarning ("No Occlusion data present.");
					}
				} catch (Exception exx) {
					visibilityDictionary = new Dictionary<ChunkPair, bool> ();
					Debug.LogError ("Cannot retrieve occlusion data: " + exx.Message + "\n" + exx.StackTrace, this);
				}
			}
			System.GC.Collect ();
		}

		/// <summary>
		/// Subtracts the box minimum, divides by chunkSize and truncates toward zero: with min
		/// (0,0,0) and chunkSize 13, (27, 5, -3) becomes (2, 0, 0). Results are not clamped to the
		/// grid; an empty grid or nonpositive chunkSize gives (-1, -1, -1).
		/// </summary>
		public Vector3 WorldPosToChunkIndex(Vector3 position){

			if (_chunkCountX <= 0 || _chunkCountY <= 0 || _chunkCountZ <= 0) {
				return Vector3.one * -1f;
			}
			if (chunkSize <= 0) {
				return Vector3.one * -1f;
			}
			Vector3 chunkIndex = new Vector3 ();
			Vector3 tmpPos = position - globalBound.min;
			chunkIndex = (tmpPos / chunkSize);
			chunkIndex.x = (int)chunkIndex.x;
			chunkIndex.y = (int)chunkIndex.y;
			chunkIndex.z = (int)chunkIndex.z;

			return chunkIndex;
		}
		public bool WorldPosVisibilityCheck(Vector3 position1, Vector3 position2)
        {
			return ChunkBasedVisibilityCheck(WorldPosToChunkIndex(position1), WorldPosToChunkIndex(position2));
        }

        public bool ChunkBasedVisibilityCheck(Vector3s chunk1, Vector3s chunk2)
        {
			// Checks in order: not ready answers true, the same chunk answers true, then the
			// stored value; a pair with no entry is logged and answers true.
			if (!IsReady) // Occlusion Data is not ready, always return true
            {
				return true;
            }
            if (chunk1.Equals(chunk2)) //if two are the same
			{
				return true;
			}

			ChunkPair chunks = new ChunkPair (chunk1, chunk2);
			if (visibilityDictionary.ContainsKey (chunks)) {
				return visibilityDictionary [chunks];
			}
			chunks = new ChunkPair (chunk2, chunk1);
			if (visibilityDictionary.ContainsKey (chunks)) {
				return visibilityDictionary [chunks];
			}
				
			Debug.Log ("Tracking failed: " + chunks.chunk1.ToString () + " and " + chunks.chunk2.ToString ());
			return true;
		}

		private void OnValidate()
        {
            // Runs only when chunkSize changed. The minimum is the cube root of box volume over
            // maxChunk: volume 1e8 over 100000 is 1000, cube root 10, so a chunkSize below 10
            // becomes 10. Rebaking then recomputes the counts.
            if (lastChunkSize != chunkSize) //auto cap the value
            {
				float globalVolume = globalBound.size.x * globalBound.size.y * globalBound.size.z;
				float minChunkSize = Mathf.Pow (globalVolume / maxChunk, 1f / 3f);
				if (chunkSize < minChunkSize) {
					chunkSize = Mathf.Ceil (minChunkSize);
				}

				EncapsulateRenderer ();
			}
			lastChunkSize = chunkSize;
			castingSize = Mathf.Clamp(castingSize, 0, chunkSize);
		}

		private void OnDrawGizmos() {
			// (-1,-1,-1) never equals a grid index, so a missing tester highlights no chunk.
			Vector3 positionIndex = new Vector3(-1,-1,-1);
			Vector3 occlusionIndex = new Vector3(-1,-1,-1);
            if (encapsulateTester)
            {
				positionIndex = WorldPosToChunkIndex(encapsulateTester.position);
            }
			if (occlusionTester) {
				occlusionIndex = WorldPosToChunkIndex(occlusionTester.position);
			}

			if(visualizeChunk)
			{
				if (ChunkCount > 0 && ChunkCount<maxChunk) {
					for (int xCount = 0; xCount < _chunkCountX; xCount++) {
						for (int yCount = 0; yCount < _chunkCountY; yCount++) {
							for (int zCount = 0; zCount < _chunkCountZ; zCount++) {
								Vector3 index = new Vector3(xCount, yCount, zCount);
								Vector3 cubeSize = Vector3.one;
								// Centre is the box minimum plus the index times chunkSize plus
								// half a chunk.
								Vector3 visualizedPosition = globalBound.min + new Vector3 (xCount * chunkSize, yCount * chunkSize, zCount * chunkSize) + (cubeSize * chunkSize) / 2;

								if (index != positionIndex && index != occlusionIndex) {
									Gizmos.color = chunkColor;
									Gizmos.DrawWireCube (visualizedPosition, cubeSize * chunkSize);
								} else {
									Gizmos.color = testedChunkColor;
									Gizmos.DrawCube (visualizedPosition, cubeSize * chunkSize);
								}
							}
						}
					}
					// Unlike ChunkBasedVisibilityCheck, a pair with no entry draws no line here.
					if (IsReady && encapsulateTester && occlusionTester)
                    {
						ChunkPair chunkPair = new ChunkPair(positionIndex, occlusionIndex);
						if (visibilityDictionary.ContainsKey(chunkPair))
                        {
							if (visibilityDictionary[chunkPair])
                            {
								Gizmos.DrawLine(encapsulateTester.position, occlusionTester.position);
							}
						}
						else
                        {
							chunkPair = new ChunkPair(occlusionIndex, positionIndex);
							if (visibilityDictionary.ContainsKey(chunkPair)
                            && visibilityDictionary[chunkPair])
                            {
								Gizmos.DrawLine(encapsulateTester.position, occlusionTester.position);
							}
						}
					}
				} else {
					Debug.Log ("Too much chunk to draw");
				}
			}
		}

        void Awake()
        {
			// A later component does not replace an existing Instance but still loads its own
			// data.
			if (!Instance)
            {
				instance = this;
            }
			LoadOcclusionDataFromFile();
        }
    }
}
