/*
 * Base for path finders that fill a Waypoints.Directive for a start and end point;
 * StopCalculatingPath does nothing unless overridden.
 */
using UnityEngine;

public abstract class WaypointsDriver : MonoBehaviour
{
	public bool useMainThread;
	public abstract void MainThread();
	public abstract void GetPath(Vector3 fromPosition, Vector3 toPosition, Waypoints.Directive paths);
	public abstract void GetPath(Vector3 fromPosition, Vector3 toPosition, int areaMask, Waypoints.Directive paths);
	public virtual void StopCalculatingPath(Waypoints.Directive directive){}
}
