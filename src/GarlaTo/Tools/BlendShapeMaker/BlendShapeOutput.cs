/*
 * Holds serializable data for building blend shapes: a base mesh plus an ordered list of frames.
 * Each frame has a mesh, a name and a maximum frame weight that defaults to 1. It has no behaviour
 * of its own.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarlaTo.Tools.BlendShapeMaker {
public class BlendShapeOutput : MonoBehaviour
{
    [System.Serializable]
    public class BlendShapeFrame
    {
        public Mesh mesh;
        public string name = "Blend shape";
        public float frameWeightMax = 1.0f;
        
        public BlendShapeFrame()
        {
            
        }
        
        public BlendShapeFrame(string name)
        {
            this.name = name;
        }
    }
    
    public Mesh baseMesh;
    public List<BlendShapeFrame> listFrame = new List<BlendShapeFrame>();
}
}
