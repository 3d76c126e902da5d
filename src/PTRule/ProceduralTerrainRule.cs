/*
 * Base asset for terrain rules. The inspector hands a terrain to OnInspectorUpdate, Generate works
 * on that stored terrain, OnUpdate is polled to advance ongoing work, and message is exposed
 * read-only through OutputMessage.
 */
using UnityEngine;
using MoonSharp.Interpreter;

namespace PTRule
{
    public abstract class ProceduralTerrainRule : ScriptableObject
    {
        public class Progress
        {
            public float percentage;            // The range from 0f - 1f
            public string message;
        }
        /// <summary>
        /// Subclasses set this while they report progress and set it to null when they finish or
        /// stop.
        /// </summary>
        public Progress currentProgress;
        protected string message;
        protected Terrain processingTerrain;


        /// <summary>
        /// Output message
        /// </summary>
        public string OutputMessage
        {
            get { return message; }
        }

        public virtual void OnInspectorUpdate(Terrain terrain)
        {
            // Subclasses call this first so that processingTerrain is set before they sync their
            // own lists.
            processingTerrain = terrain;
        }

        // Run the terrain modification
        public abstract void Generate();

        public virtual void OnUpdate() { }

        public virtual void StopGenerating()
        {

        }
        protected ProceduralTerrainRule()
        {
        }
    }
}
