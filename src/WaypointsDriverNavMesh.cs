/*
 * Path finder on Unity's NavMesh that queues problems and solves them one at a time. GetPath
 * appends a problem and marks its directive as calculating. It then solves at once unless
 * useMainThread is set, in which case each MainThread call solves the oldest. A failed direct path
 * gets a second try from snapped points, and the directive ends as OK, PARTIAL or FAILED.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class WaypointsDriverNavMesh : WaypointsDriver
{
	#region Calculate path variables (Pool version)
	public float maxAgentHeight = 15;
	public float downTrace = 5;
	public float scanRadius = 100;
	/// <summary>
	/// Oldest first; entries leave after solving or through StopCalculatingPath.
	/// </summary>
	List<PathProblem> listProblems = new List<PathProblem>();
	class PathProblem
	{
		public Vector3 fromPosition;
		public Vector3 toPosition;
		public Waypoints.Directive directive;
		public int areaMask = -1;
		public PathProblem(WaypointsDriver driver, Vector3 fromPosition, Vector3 toPosition, Waypoints.Directive paths)
		{
			this.fromPosition = fromPosition;
			this.toPosition = toPosition;
			this.directive = paths;
			this.directive.directiveStatus = Waypoints.Directive.DIRECTIVE_STATUS.CALCULATING;
			this.directive.usingDriver = driver;
		}

		public PathProblem(WaypointsDriver driver, Vector3 fromPosition, Vector3 toPosition, int areaMask, Waypoints.Directive paths) : this(driver, fromPosition, toPosition, paths)
		{
			this.areaMask = areaMask;
		}
	}
	#endregion

	public override void MainThread()
	{
		if (listProblems.Count > 0)
		{
			// Null entries at the front are dropped before the oldest problem is solved.
			while (listProblems[0] == null)
			{
				listProblems.RemoveAt(0);
			}
			this.SolvePath(listProblems[0]);
			listProblems.Remove(listProblems[0]);
		}
	}

	private static int largestCount = 0;
	Waypoints.Directive SolvePath(PathProblem problem)
	{
		NavMeshPath meshPath = new NavMeshPath();
		NavMeshHit fromPos = new NavMeshHit();
		NavMeshHit toPos = new NavMeshHit();

		fromPos.position = problem.fromPosition;
		toPos.position = problem.toPosition;
		// Only the areas of the problem's areaMask are searched (-1: all).
		int mask = problem.areaMask;
		NavMesh.CalculatePath(fromPos.position, toPos.position, mask, meshPath);

		if (meshPath.status != NavMeshPathStatus.PathComplete)
		{
			// The retry start is a point 10 units from the start toward the target, snapped to the
			// mesh within scanRadius; e.g. from (0,0,0) to (30,0,0) it tries (10,0,0).
			Vector3 direction = problem.toPosition - problem.fromPosition;
			direction = Vector3.Normalize(direction);
			Vector3 tryPosition = problem.fromPosition;
			tryPosition += direction * 10;
			if (NavMesh.SamplePosition(tryPosition, out fromPos, this.scanRadius, mask))
			{
				tryPosition = fromPos.position;
			}
			// An edge found near the original start replaces that point, so the 10-unit step only
			// counts when no edge is found.
			if (NavMesh.FindClosestEdge(problem.fromPosition, out fromPos, mask))
			{
				tryPosition = fromPos.position;
			}
			Vector3 tryToPosition = problem.toPosition;
			// The target is snapped to the nearest mesh point within scanRadius, or used as is.
			if (NavMesh.SamplePosition(tryToPosition, out toPos, this.scanRadius, mask))
			{
				tryToPosition = toPos.position;
			}
			NavMesh.CalculatePath(tryPosition, tryToPosition, mask, meshPath);
		}
		if (meshPath.status != NavMeshPathStatus.PathInvalid)
		{
			if (meshPath != null)
			{
				// The corners become the waypoint list and replace any previous path.
				problem.directive.path = new List<Vector3>(meshPath.corners);
				// A partial path gets the target appended, when it snaps to the mesh, unless it is already a corner.
				if (meshPath.status == NavMeshPathStatus.PathPartial && NavMesh.SamplePosition(problem.toPosition, out toPos, this.scanRadius, mask) && !problem.directive.path.Contains(toPos.position))
					problem.directive.path.Add(toPos.position);
			}
			else
			{
				problem.directive.directiveStatus = Waypoints.Directive.DIRECTIVE_STATUS.FAILED;
			}
			// Anything short of complete, including a partial path from the retry, is reported as
			// PARTIAL.
			if (meshPath.status == NavMeshPathStatus.PathComplete)
				problem.directive.directiveStatus = Waypoints.Directive.DIRECTIVE_STATUS.OK;
			else
				problem.directive.directiveStatus = Waypoints.Directive.DIRECTIVE_STATUS.PARTIAL;
		}
		else 
		{
			// An invalid path leaves the directive's earlier path in place and marks it failed.
			problem.directive.directiveStatus = Waypoints.Directive.DIRECTIVE_STATUS.FAILED;
		}
		return problem.directive;
	}

	public override void GetPath(Vector3 fromPosition, Vector3 toPosition, Waypoints.Directive paths)
	{
		this.GetPath(fromPosition, toPosition, -1, paths);
	}

	public override void GetPath(Vector3 fromPosition, Vector3 toPosition, int areaMask, Waypoints.Directive paths)
	{
		// Inserting at Count appends to the end of the queue.
		listProblems.Insert(listProblems.Count, new PathProblem(this, fromPosition, toPosition, areaMask, paths));
		if (!this.useMainThread)
			this.MainThread();
	}

	public override void StopCalculatingPath(Waypoints.Directive directive)
	{
		// Every queued problem for this directive is removed, matched by reference; its status is
		// not changed here.
		int removedCount = listProblems.RemoveAll(delegate(PathProblem item) {
			return item.directive == directive;
		});
		if (removedCount > 0 && GameConsole.DebugMode)
		{
			Debug.Log("Removed " + removedCount + " from calculating pool.");
		}
	}
}
