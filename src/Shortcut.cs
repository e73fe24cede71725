/*
 * Builds a flat strip mesh from this object's origin to its first child and uses it both as
 * visible geometry and as a collider. Once the bicycle comes within 20 units of the strip's
 * midpoint, a copy is added on layer 11 with the minimap shortcut material.
 */
using UnityEngine;

public class Shortcut : MonoBehaviour
{
    public float Width = 5;

    void Awake()
    {
        BuildShortcut();
    }

    bool visibleOnMinimap = false;

    public void BuildShortcut()
    {
        MeshBuilder mb = new MeshBuilder();
        Vector3 start = Vector3.zero;
        Vector3 end = transform.GetChild(0).transform.localPosition;
        start.y = end.y = 0.05f;
        // Swapping x and z and negating one gives the horizontal perpendicular, so the vertices
        // sit Width/2 to either side of the centre line.
        Vector3 side = (end - start).normalized;
        float tmp = side.x;
        side.x = side.z;
        side.z = -tmp;

        // add vertices in a grid along the shortcut
        for (float t = 0f; t <= 1f; t += 0.5f)
        {
            Vector3 pos = Vector3.Lerp(start, end, t);
            mb.Vertices.Add(pos - side * Width * 0.5f);
            mb.Vertices.Add(pos + side * Width * 0.5f);
            mb.Normals.Add(Vector3.up); mb.Normals.Add(Vector3.up);
        }
        // Three rows (t = 0, 0.5, 1) give six vertices, and each of i = 0 and i = 2 joins two rows
        // with two triangles, four in all.
        for (int i = 0; i < mb.Vertices.Count - 2; i += 2)
        {
            mb.AddTriangle(i, i + 2, i + 1);
            mb.AddTriangle(i + 1, i + 2, i + 3);
        }

        // Any earlier collider is removed so that a rebuild does not leave one shaped like the old
        // mesh.
        var existingCollider = GetComponent<MeshCollider>();
        if (existingCollider != null)
        {
            Destroy(existingCollider);
        }

        var mesh = mb.CreateMesh();

        GetComponent<MeshFilter>().mesh = mesh;
        gameObject.AddComponent<MeshCollider>();
    }


    void Update()
    {
        if (!visibleOnMinimap)
        {
            float toPlayer = Vector3.Distance((this.transform.position + transform.GetChild(0).transform.position) * 0.5f, Bicycle.instance.transform.position);
            if (toPlayer < 20)
            {
                visibleOnMinimap = true;
                var go = new GameObject("minimap shortcut");
                var mf = go.AddComponent<MeshFilter>();
                mf.mesh = this.GetComponent<MeshFilter>().mesh;
                var mr = go.AddComponent<MeshRenderer>();
                mr.material = TrafficSimulation.instance.MinimapShortcutMaterial;
                go.layer = 11;
                go.transform.SetParent(transform, false);
                go.transform.localPosition = Vector3.zero;
            }
        }
    }

    void OnDrawGizmos()
    {
        var t = transform.GetChild(0);
        if (t != null)
        {
            Gizmos.DrawLine(transform.position, t.transform.position);
        }
    }
}
