// Stand-in for the parts Unity gives a GameObject.CreatePrimitive object (mesh filter, renderer, collider), registered with the engine when the assembly loads.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Primitives
    {
        [ModuleInitializer]
        internal static void Register()
        {
            Engine.OnCreatePrimitive = Build;
        }

        /// <summary>
        /// Adds a MeshFilter holding a mesh of the primitive's size (bounds only: nothing is drawn), a
        /// MeshRenderer with a default material and the collider Unity uses for that shape.
        /// </summary>
        static void Build(GameObject go, PrimitiveType type)
        {
            Vector3 size;
            switch (type)
            {
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    size = new Vector3(1f, 2f, 1f);
                    break;
                case PrimitiveType.Plane:
                    size = new Vector3(10f, 0f, 10f);
                    break;
                case PrimitiveType.Quad:
                    size = new Vector3(1f, 1f, 0f);
                    break;
                default:
                    size = Vector3.one;
                    break;
            }
            Mesh mesh = new Mesh();
            mesh.name = type.ToString();
            mesh.bounds = new Bounds(Vector3.zero, size);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            Material material = new Material(Shader.Find("Standard"));
            material.name = "Default-Material";
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
            switch (type)
            {
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                case PrimitiveType.Capsule:
                    go.AddComponent<CapsuleCollider>();
                    break;
                case PrimitiveType.Cylinder:
                    CapsuleCollider c = go.AddComponent<CapsuleCollider>();
                    c.height = 2f;
                    c.radius = 0.5f;
                    break;
                case PrimitiveType.Plane:
                case PrimitiveType.Quad:
                    go.AddComponent<MeshCollider>().sharedMesh = mesh;
                    break;
                default:
                    go.AddComponent<BoxCollider>();
                    break;
            }
        }
    }
}
