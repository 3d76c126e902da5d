/*
 * Registers the children of each enabled path object in a static list shared by all paths, maps
 * each path object to its Waypoints, and answers neighbour queries by index or by Transform.
 * OnEnable registers the children and hides their renderers and colliders, and OnDisable
 * unregisters them. Route requests fill a Directive from the path's overrideDriver, else the
 * global driver from GameSettings, else a single node straight to the target. Each path runs a
 * coroutine that pumps main-thread work for its override driver, and one designated path does the
 * same for the global driver.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Waypoints : MonoBehaviour {

	public float groundOffset = 10.0f;

	[NonSerialized]
	public WaypointsDriver overrideDriver;

	public GameObject display;
	protected bool modified;
	protected bool finishedHiding;

	/// <summary>
	/// Shared by every Waypoints instance; it holds child waypoint objects, not path objects.
	/// </summary>
	private static List<GameObject> listWaypoints = new List<GameObject>();
    private static Dictionary<GameObject, Waypoints> waypointGroups = new Dictionary<GameObject, Waypoints>();

    public static WaypointsDriver GlobalDriver {
		get {
			// Fetched lazily and retried on each read until GameSettings supplies a driver.
			if (!globalDriver && GameSettings.Instance) {
				globalDriver = GameSettings.Instance.defaultWaypointDriver;
				Debug.Log ("Default Waypoint Driver: " + globalDriver);
			}
			return globalDriver;
		}
	}
	private static WaypointsDriver globalDriver;

	protected List<Transform> runtimeListWaypoints = new List<Transform>();

	public static GameObject[] AllWaypoints {
		get {
            // Purges destroyed entries before copying, so the array holds none at call time.
            RemoveNullWaypoint ();
            return listWaypoints.ToArray ();
		}
	}

	public static int WaypointCount {
		get {
			// Unlike AllWaypoints, this count is not purged first and may include destroyed
			// entries.
			return listWaypoints.Count;
		}
	}

	public static GameObject RandomWaypoint {
		get {
			if (listWaypoints.Count <= 0)
				return null;
			// The int overload of Random.Range excludes its upper bound, so any index 0..Count-1
			// can come back, including a destroyed entry.
			return listWaypoints [UnityEngine.Random.Range (0, listWaypoints.Count)];
		}
	}

	public static Waypoints RandomPath {
		get {
			// Null when no waypoints are registered.
			return GetAssociatedPath (RandomWaypoint);
		}
	}

	public static Waypoints GetAssociatedPath(GameObject waypoint) {
		if ( listWaypoints.Contains(waypoint) ) {
			Waypoints outPath = null;
			// The lookup uses the waypoint's scene root, so it finds only a path whose own object
			// is that root; otherwise it returns null.
			waypointGroups.TryGetValue (waypoint.transform.root.gameObject, out outPath);
			return outPath;
		} else {
			return null;
		}
	}

	protected virtual void AddWaypoints(GameObject waypoint) {
		// Rejects null, duplicates, and objects with no Waypoints on themselves or an ancestor.
		if ( waypoint && ! listWaypoints.Contains(waypoint) && waypoint.GetComponentInParent<Waypoints>()   ) {
			listWaypoints.Add (waypoint);
		}
	}

	protected virtual void AddWaypoints(params GameObject[] waypoints) {
		foreach (GameObject waypoint in waypoints) {
			AddWaypoints (waypoint);
		}
		RemoveNullWaypoint ();
	}

	protected virtual void RemoveWaypoints(GameObject waypoint) {
		if ( waypoint && listWaypoints.Contains(waypoint) ) {
			listWaypoints.Remove (waypoint);
		}
	}

	protected virtual void RemoveWaypoints(params GameObject[] waypoints) {
		foreach (GameObject waypoint in waypoints) {
			RemoveWaypoints (waypoint);
		}
		RemoveNullWaypoint ();
	}

	private static void RemoveNullWaypoint() {
        listWaypoints.Remove (null);
		// Unity's overloaded == treats destroyed objects as null, so RemoveAll also drops them,
		// whereas Remove(null) takes only one entry.
		listWaypoints.RemoveAll ((item) => { return item == null; });
	}

	void Awake() {
	}

	void OnEnable() {
		Debug.Log( name + " allocated " + transform.childCount + " waypoints..." );
		// Dictionary.Add throws if this object is already a key; OnDisable removes it, so a path
		// can be disabled and enabled again.
		waypointGroups.Add (gameObject, this);
		for (int i = 0; i < transform.childCount; i++) {
			Transform nextWaypoint = transform.GetChild (i);
			if ( nextWaypoint ) {
				AddWaypoints (nextWaypoint.gameObject);

				// Disable any MeshRenderer, Collider.
				if (nextWaypoint.GetComponent<Renderer> ()) {
					nextWaypoint.GetComponent<Renderer> ().enabled = false;
				}
				if (nextWaypoint.GetComponent<Collider> ()) {
					nextWaypoint.GetComponent<Collider> ().enabled = false;
				}
			}
		}
		// Every path serves its own override driver, again on each enable since disabling stops
		// coroutines; only the first Waypoints enabled runs the global driver's main-thread work,
		// so it runs once per frame rather than once per path.
		if ( ! mainThreadWorker ) {
			mainThreadWorker = this;
		}
		StartCoroutine (MainThreadCoroutine ());
	}

	protected virtual void Start() {
		if (Application.isPlaying) {
			// Snapshot of active descendants at any depth, minus the path itself; the
			// Transform-based neighbour queries walk this list, so waypoints added later are
			// unseen.
			runtimeListWaypoints.AddRange (GetComponentsInChildren<Transform> (false));
			runtimeListWaypoints.Remove (this.transform);
		}
	}
		
	/// <summary>
	/// Claimed in OnEnable when unset or when the previous worker was destroyed, and never cleared
	/// on disable, so a disabled worker keeps the role while its coroutine is stopped.
	/// </summary>
	public static Waypoints mainThreadWorker;

	private IEnumerator MainThreadCoroutine() {
		while (true) {
			if ( overrideDriver && overrideDriver.useMainThread ) {
				overrideDriver.MainThread ();
			}
			yield return new WaitForEndOfFrame ();
			// This reads the field rather than GlobalDriver, so global work starts only after the
			// property has been read elsewhere; on the worker, the extra yield makes override and
			// global work alternate frames.
			if (mainThreadWorker == this && globalDriver && globalDriver.useMainThread) {
				globalDriver.MainThread ();
				yield return new WaitForEndOfFrame ();
			}
		}
	}

	public virtual void Clear() {
	}

	public virtual int Count() {
		// Counts direct children only, whereas getAllWaypoint returns every descendant plus the
		// path itself.
		return transform.childCount;
	}

	public virtual Transform[] getAllWaypoint()
	{
		// GetComponentsInChildren includes this path's own transform.
		return GetComponentsInChildren<Transform> ();
	}

	public virtual Transform getWayPoint(int index)
	{
		return transform.GetChild (index);
	}
		
	public virtual Transform getNextWaypoint(int index)
	{
		if (index < 0)
			throw new UnityException ("Current element is not existed");
		// Wraps after the last child: with 4 children, index 3 returns child 0, and any larger
		// index does too.
		if (index < transform.childCount - 1)
			return (transform.GetChild (index + 1));
		else
			return (transform.GetChild (0));
	}

	public virtual Transform GetFirstWaypoint()
	{
		List<Transform> child = new List<Transform> ();
		GetComponentsInChildren<Transform> (child);
		child.Remove (this.transform);
		// The emptiness check counts descendants at any depth, but the result is the first direct
		// child.
		if (child.Count == 0)
			throw new System.NullReferenceException ("Path contains no waypoint");
		return (transform.GetChild (0));
	}

	public virtual Transform GetLastWaypoint()
	{
		List<Transform> child = new List<Transform> ();
		GetComponentsInChildren<Transform> (child);
		child.Remove (this.transform);
		if (child.Count == 0)
			throw new System.NullReferenceException ("Path contains no waypoint");
		// Indexes direct children by the descendant count; with 3 children and no grandchildren
		// this returns child 2.
		return (transform.GetChild (child.Count - 1));
	}

	public virtual Transform getNextWaypoint(Transform position)
	{
		int index = runtimeListWaypoints.IndexOf (position);
		if (index == -1)
			throw new System.NullReferenceException ("Current element is not existed");
		index++;
		// Wraps at the end: with 4 entries, the last one's next is entry 0.
		if (index >= runtimeListWaypoints.Count)
			index = 0;
		return (runtimeListWaypoints [index]);
	}

	public virtual Transform getPreviousWaypoint(Transform position)
	{
		int index = runtimeListWaypoints.IndexOf (position);
		if (index == -1)
			throw new System.NullReferenceException ("Current element is not existed");
		index--;
		// Wraps at the start: entry 0's previous is the last entry.
		if (index < 0)
			index = runtimeListWaypoints.Count - 1;
		return (runtimeListWaypoints [index]);
	}

	/// <summary>
	/// The result of a route request: a status, the remaining nodes, and a stack of consumed nodes
	/// that allows stepping back.
	/// </summary>
	public class Directive : IDisposable {
		public enum DIRECTIVE_STATUS : int {
			OK = 0,
			PARTIAL,
			CALCULATING,
			FAILED
		}

		private bool disposed = false;
		public bool isUsed = false;

		public DIRECTIVE_STATUS directiveStatus = DIRECTIVE_STATUS.CALCULATING;
		public List<Vector3> path = new List<Vector3>();
		public WaypointsDriver usingDriver = null;
		private List<Vector3> removedNodes = new List<Vector3>();

		public Directive () {
			directiveStatus = DIRECTIVE_STATUS.CALCULATING;
		}
			
		public void RemoveNode (Vector3 position) {
			// Only the first matching node is removed; no match leaves both lists untouched.
			int foundIndex = path.IndexOf (position);
			if (foundIndex >= 0) {
				// Removed nodes are pushed at the front, so removedNodes[0] is the most recently
				// removed node.
				removedNodes.Insert (0, path [foundIndex]);
				path.RemoveAt (foundIndex);
			}
		}

		public void RemoveNode (int index) {
			if (index >= 0 && index < path.Count) {
				removedNodes.Insert (0, path [index]);
				path.RemoveAt (index);
			}
		}
			
		public int RemovedNodesCount () {
			return removedNodes.Count;
		}
			
		public bool IsOffCourse (Vector3 currentPosition, float maxOffsetDistance) {
			if (removedNodes.Count > 0) {
				// To determine off course, 
				Vector3 forwardVector = path [0] - removedNodes [0];
				Vector3 nextVector = path [0] - currentPosition;
				// The perpendicular distance from the current position to the line through the
				// last removed node and the next node, worked as sin(angle) times the distance to
				// the next node; for example, 30° at 10 units gives 5.
				float deviatedDist = Mathf.Sin (Vector3.Angle (forwardVector, nextVector) * Mathf.Deg2Rad) * nextVector.magnitude;
				return deviatedDist >= maxOffsetDistance;
			} else {
				// Unit always heads in the right place when not moved.
				return false;
			}
		}

		public bool ReverseLastNode () {
			if (removedNodes.Count > 0) {
				// Moves the most recently removed node back to the front of the path.
				path.Insert (0, removedNodes [0]);
				removedNodes.RemoveAt (0);
				return true;
			} else {
				return false;
			}
		}

		protected virtual void Dispose (bool disposing) {
			if (!disposed) {
			}

			disposed = true;
		}

		public void Dispose () {
			Dispose (true);
			GC.SuppressFinalize (this);
		}
	}

	public Directive GetDirective (Vector3 fromPosition, Vector3 toPosition) {
		// -1 is passed as the area mask when none is given.
		return GetDirective (fromPosition, toPosition, -1);
	}

	public Directive GetDirective (Vector3 fromPosition, Vector3 toPosition, int areaMask) {
		Directive directive = new Directive ();
		GetDirectiveNonAlloc (directive, fromPosition, toPosition, areaMask);
		return directive;
	}

	public void GetDirectiveNonAlloc (Directive directive, Vector3 fromPosition, Vector3 toPosition) {
		GetDirectiveNonAlloc (directive, fromPosition, toPosition, -1);
	}

	public void GetDirectiveNonAlloc (Directive directive, Vector3 fromPosition, Vector3 toPosition, int areaMask) {
		// The path's own overrideDriver comes first, then the global driver, then a one-node path
		// straight to the target marked OK.
		if (overrideDriver) {
			overrideDriver.GetPath (fromPosition, toPosition, areaMask, directive);
		} else if (GlobalDriver) {
			Waypoints.GetDirectiveGlobalNonAlloc (directive, fromPosition, toPosition, areaMask);
		} else {
			directive.directiveStatus = Directive.DIRECTIVE_STATUS.OK;
			directive.path.Add (toPosition);
			if (GameConsole.DebugMode)
				Debug.Log ("No directive found, fall back to point-to-point method...", this);
		}
	}

	public static Directive GetDirectiveGlobal (Vector3 fromPosition, Vector3 toPosition) {
		return GetDirectiveGlobal (fromPosition, toPosition, -1);
	}

	public static Directive GetDirectiveGlobal (Vector3 fromPosition, Vector3 toPosition, int areaMask) {
		Directive directive = new Directive ();
		GetDirectiveGlobalNonAlloc (directive, fromPosition, toPosition, areaMask);
		return directive;
	}

	public static void GetDirectiveGlobalNonAlloc (Directive directive, Vector3 fromPosition, Vector3 toPosition) {
		GetDirectiveGlobalNonAlloc (directive, fromPosition, toPosition, -1);
	}

	public static void GetDirectiveGlobalNonAlloc (Directive directive, Vector3 fromPosition, Vector3 toPosition, int areaMask) {
		// Same fallback as the instance method, but overrideDriver is never consulted.
		if (GlobalDriver) {
			GlobalDriver.GetPath (fromPosition, toPosition, areaMask, directive);
		} else {
			directive.directiveStatus = Directive.DIRECTIVE_STATUS.OK;
			directive.path.Add (toPosition);
			if (GameConsole.DebugMode)
				Debug.Log ("No directive found, fall back to point-to-point method...");
		}
	}

	public static void StopCalculatingDirective (Directive directive) {
		// Does nothing when no global driver exists.
		if (GlobalDriver) {
			GlobalDriver.StopCalculatingPath (directive);
		}
	}

    void OnDisable()
    {
        // Unregisters the direct children present at disable time; their renderers and colliders
        // stay disabled.
        waypointGroups.Remove(gameObject);
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform nextWaypoint = transform.GetChild(i);
            if (nextWaypoint)
            {
                RemoveWaypoints(nextWaypoint.gameObject);
            }
        }
    }

}
