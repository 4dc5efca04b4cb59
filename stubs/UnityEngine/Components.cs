// Stand-in for Unity's UnityEngine components, assets and engine services: Unity does not run
// here. Physics, rendering and animation are plain holders; Graphics draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public Vector3 velocity;
        public bool useGravity = true;
        public bool isKinematic;
        public bool freezeRotation;
        public RigidbodyInterpolation interpolation;
        /// <summary>
        /// Does nothing here; in Unity it puts the body to sleep until a collision or force wakes
        /// it.
        /// </summary>
        public void Sleep() { }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Reads and writes the very same object as sharedMesh; in Unity, reading mesh first makes
        /// a copy of the shared mesh, so that edits stay on this filter.
        /// </summary>
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
    }

    public class Camera : Behaviour
    {
        /// <summary>The camera the host created last.</summary>
        public static Camera main { get; private set; }
        /// <summary>
        /// Each camera made here becomes main, so main is the last one constructed; Unity instead
        /// returns the first enabled camera tagged MainCamera.
        /// </summary>
        public Camera() { main = this; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string name, float value) { floats[name] = value; }
    }

    public class MaterialPropertyBlock
    {
    }

    public static class Graphics
    {
        /// <summary>Draws nothing.</summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null, int submeshIndex = 0,
            MaterialPropertyBlock properties = null, bool castShadows = true, bool receiveShadows = true)
        {
        }
    }

    /// <summary>Serves what the host put under a path.</summary>
    public static class Resources
    {
        private static readonly Dictionary<string, List<Object>> assets = new Dictionary<string, List<Object>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Stand-in only: the host puts an asset at a path (its folder serves LoadAll).</summary>
        public static void Add(string path, Object asset)
        {
            lock (assets)
            {
                List<Object> list;
                if (!assets.TryGetValue(path, out list)) assets[path] = list = new List<Object>();
                list.Add(asset);
            }
        }

        public static T Load<T>(string path) where T : Object
        {
            lock (assets)
            {
                List<Object> list;
                return assets.TryGetValue(path, out list) ? list.OfType<T>().FirstOrDefault() : null;
            }
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string prefix = path.TrimEnd('/') + "/";
            lock (assets)
                return assets.Where(kv => kv.Key.Equals(path, StringComparison.OrdinalIgnoreCase) || kv.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                             .SelectMany(kv => kv.Value.OfType<T>()).ToArray();
        }
    }

    /// <summary>Set by the host's frame loop.</summary>
    public static class Time
    {
        public static float deltaTime { get; set; }
        public static float timeSinceLevelLoad { get; set; }
    }

    public static class SystemInfo
    {
        public static int processorCount { get { return Environment.ProcessorCount; } }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.Error.WriteLine(exception); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }
}
