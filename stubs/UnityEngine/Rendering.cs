// Stand-in for the Unity engine's meshes, materials, cameras, sound and debug drawing (not the
// engine): they hold their values; nothing is drawn or played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        internal Vector3 boundsMin, boundsMax;

        public void RecalculateBounds()
        {
            boundsMin = boundsMax = vertices.Length > 0 ? vertices[0] : Vector3.zero;
            foreach (var v in vertices)
            {
                boundsMin = Vector3.Min(boundsMin, v);
                boundsMax = Vector3.Max(boundsMax, v);
            }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Renderer : Component
    {
        public Material[] materials = new Material[1];

        public Material material
        {
            // Returns the stored material itself; Unity's getter first clones a shared material
            // into an instance for this renderer.
            get { return materials.Length > 0 ? materials[0] : null; }
            set
            {
                if (materials.Length == 0) materials = new Material[1];
                materials[0] = value;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        static Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>A shader for any non-empty name, else null.</summary>
        public static Shader Find(string name)
        {
            return string.IsNullOrEmpty(name) ? null : new Shader { name = name };
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        Dictionary<int, float> floats = new Dictionary<int, float>();

        public Material(Shader shader) { this.shader = shader; }

        public void SetFloat(int nameID, float value) { floats[nameID] = value; }
        public float GetFloat(int nameID) { return floats.TryGetValue(nameID, out float v) ? v : 0; }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float orthographicSize = 5;
    }

    public class AudioSource : Behaviour
    {
        public float pitch = 1;
        public float volume = 1;

        public void Play() { }
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission = true;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class Debug
    {
        /// <summary>
        /// Prints to Console.Out; Unity's Debug.Log writes to its own console and log file instead.
        /// </summary>
        public static void Log(object message) { Console.WriteLine(message); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }
}
