// Stand-in for the A* Pathfinding Project (AstarPath, Path, ABPath, OnPathDelegate, Pathfinding.Util.Guid): no graphs are scanned; a requested path is the straight line from start to end, delivered through the path's callback on the next AstarPath update, as A* delivers its results.
using System.Collections.Generic;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    private readonly Queue<Pathfinding.Path> pending = new Queue<Pathfinding.Path>();

    private void Awake()
    {
        active = this;
    }

    private void OnDestroy()
    {
        if (ReferenceEquals(active, this))
        {
            active = null;
        }
    }

    /// <summary>Queues the path; it is computed and its callback called on the active object's next Update.
    /// With no active object the path fails at once.</summary>
    public static void StartPath(Pathfinding.Path p)
    {
        if (p == null)
        {
            return;
        }
        if (active == null)
        {
            Debug.LogError("There is no AstarPath object in the scene");
            p.error = true;
            p.vectorPath = new List<Vector3>();
            p.Complete();
            return;
        }
        active.pending.Enqueue(p);
    }

    private void Update()
    {
        int count = pending.Count;
        for (int i = 0; i < count; i++)
        {
            Pathfinding.Path p = pending.Dequeue();
            p.Calculate();
            p.Complete();
        }
    }
}

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public abstract class Path
    {
        public bool error;
        public List<Vector3> vectorPath = new List<Vector3>();

        internal OnPathDelegate callback;

        internal abstract void Calculate();

        internal void Complete()
        {
            if (callback != null)
            {
                callback(this);
            }
        }
    }

    public class ABPath : Path
    {
        private Vector3 startPoint;
        private Vector3 endPoint;

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            ABPath p = new ABPath();
            p.startPoint = start;
            p.endPoint = end;
            p.callback = callback;
            return p;
        }

        /// <summary>No graph exists, so the path goes straight from the start to the end point.</summary>
        internal override void Calculate()
        {
            vectorPath = new List<Vector3> { startPoint, endPoint };
            error = false;
        }
    }
}

namespace Pathfinding.Util
{
    public struct Guid
    {
        private System.Guid value;

        public static Guid NewGuid()
        {
            return new Guid { value = System.Guid.NewGuid() };
        }

        public override string ToString()
        {
            return value.ToString("N");
        }
    }
}
