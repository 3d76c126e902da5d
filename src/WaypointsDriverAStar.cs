/*
 * Path finder backed by the A* Pathfinding Project: each request starts a path and is paired with
 * its directive until OnPathComplete copies the result into it.
 */
using UnityEngine;
using Pathfinding;
using System.Collections.Generic;

public class WaypointsDriverAStar : WaypointsDriver
{
	class MatchTable
	{
		public Path path;
		public Waypoints.Directive directive;
		public MatchTable(){}
		public MatchTable(Path path, Waypoints.Directive directive)
		{
			this.path = path;
			this.directive = directive;
		}
	}
	List<MatchTable> pathDictionary = new List<MatchTable>();

	public override void MainThread()
	{
		// There is no queue to process here; this only clears useMainThread.
		this.useMainThread = false;
	}

	public override void GetPath(Vector3 fromPosition, Vector3 toPosition, Waypoints.Directive paths)
	{
		// With no active AstarPath the request is dropped and the directive left unchanged.
		if (AstarPath.active == null)
		{
			return;
		}
		Path p = ABPath.Construct(fromPosition, toPosition, OnPathComplete);
		MatchTable mt = new MatchTable(p, paths);
		pathDictionary.Add(mt);
		AstarPath.StartPath(p);
	}

	/// <summary>
	/// The area mask is ignored.
	/// </summary>
	public override void GetPath(Vector3 fromPosition, Vector3 toPosition, int areaMask, Waypoints.Directive paths)
	{
		this.GetPath(fromPosition, toPosition, paths);
	}

	void OnPathComplete(Path p)
	{
		MatchTable mt = null;

		foreach (MatchTable m in pathDictionary)
		{
			if (m.path == p)
			{
				if (p.error)
				{
					m.directive.directiveStatus = Waypoints.Directive.DIRECTIVE_STATUS.FAILED;
					m.directive.path = new List<Vector3>();
				}
				else
				{
					m.directive.directiveStatus = Waypoints.Directive.DIRECTIVE_STATUS.OK;
					// Corners are appended, so the directive's path must already be a list; a
					// failure replaces it with an empty one.
					m.directive.path.AddRange(p.vectorPath);
				}
				mt = m;
			}
		}
		if (mt != null)
			pathDictionary.Remove(mt);
	}
}
