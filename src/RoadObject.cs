/*
 * Turns a Road into Unity geometry: a flat strip mesh for the surface, and a mesh of short dashes
 * between adjacent lanes placed on the first child object. GetRoadPos maps a lengthwise parameter
 * and a sideways parameter to a world position for the surface vertices. BuildRoad needs a
 * MeshFilter on this object and a child with its own MeshFilter, and it calls BuildRoadMarks
 * itself.
 */
using UnityEngine;

public class RoadObject : MonoBehaviour
{
    public Road MatchingRoad;

    /// <summary>
    /// lengthT 0 is StartPos and 1 is EndPos; values outside that range extrapolate. widthPos runs
    /// from -1 to 1 across the full road width, with positive values toward PerpDirection. Example:
    /// 2 lanes give width 7, so widthPos 1 lies 3.5 m to the PerpDirection side of the centre line.
    /// With clampRoad, x and z are held inside fixed bounds widened by clampExtra.
    /// </summary>
    public static Vector3 GetRoadPos(Road r, float lengthT, float widthPos, bool clampRoad = false, float clampExtra = 0)
    {
        float roadWidth = r.Lanes.Count * Road.LaneWidth;
        var sideDir = r.PerpDirection;
        var halfWidth = sideDir * (roadWidth * 0.5f);

        var centrePos = Vector3.LerpUnclamped(r.StartPos, r.EndPos, lengthT);
        var realPos = centrePos + widthPos * halfWidth;

        if (clampRoad)
        {
            realPos.x = Mathf.Clamp(realPos.x, -7 - clampExtra, 1007.1f + 200 + clampExtra);
            realPos.z = Mathf.Clamp(realPos.z, -7 - clampExtra, 906.9f + clampExtra);
        }

        return realPos;
    }

    public void BuildRoad(Road road)
    {
        MatchingRoad = road;
        gameObject.name = road.Name;
        var mesh = new MeshBuilder();


        float p = .5f;
        // t runs -2, -1.5, ..., 2, giving 9 rows and 18 vertices. The strip reaches two road
        // lengths past each end, and clamping flattens whatever overruns the bounds.
        for (float t = -2f; t <= 2f; t += p)
        {
            mesh.Vertices.Add(GetRoadPos(road, t, -1, true));
            mesh.Vertices.Add(GetRoadPos(road, t, 1, true));

            mesh.Normals.Add(Vector3.up);
            mesh.Normals.Add(Vector3.up);
        }

        // Each pair of consecutive rows forms a quad of two triangles. Stopping at Count - 2 keeps
        // i + 3 in range; 18 vertices give 8 quads.
        for (int i = 0; i < mesh.Vertices.Count - 2; i += 2)
        {
            mesh.AddTriangle(i, i + 2, i + 1);
            mesh.AddTriangle(i + 1, i + 2, i + 3);
        }

        var roadMesh = mesh.CreateMesh();

        GetComponent<MeshFilter>().mesh = roadMesh;

        gameObject.AddComponent<BoxCollider>();

        BuildRoadMarks(road);

    }

    public void BuildRoadMarks(Road road)
    {
        var mesh = new MeshBuilder();

        float markLength = 16;
        float markDist = 2;

        // Dash spacing is expressed as a fraction of the first lane's length. For a 160 m lane,
        // markTPer is 0.1 and the dash is 0.0125 long, so each boundary gets about 11 dashes of 2
        // m every 16 m.
        float markTPer = markLength / road.Lanes[0].Length;
        float markDistTPer = markDist / road.Lanes[0].Length;

        // One row of dashes per pair of adjacent lanes, parking lanes included.
        for (int i = 0; i < road.Lanes.Count - 1; i++)
        {
            float t = 0;
            while (t <= 1f)
            {
                var lane1 = road.Lanes[i];
                var lane2 = road.Lanes[i + 1];

                // Averaging the two lane centres gives the boundary line; offsetting 0.1 to each
                // side makes each dash 0.2 m wide.
                var p1pos = (lane1.PointOnLaneT(t) + lane2.PointOnLaneT(t)) * 0.5f;
                var p2pos = (lane1.PointOnLaneT(t + markDistTPer) + lane2.PointOnLaneT(t + markDistTPer)) * 0.5f;
                var right = (lane1.Road.PerpDirection) * 0.1f;

                int offs = mesh.Vertices.Count;
                mesh.Vertices.Add(p1pos - right);
                mesh.Vertices.Add(p1pos + right);
                mesh.Vertices.Add(p2pos - right);
                mesh.Vertices.Add(p2pos + right);
                mesh.Normals.Add(Vector3.up);
                mesh.Normals.Add(Vector3.up);
                mesh.Normals.Add(Vector3.up);
                mesh.Normals.Add(Vector3.up);

                // offs is the start of the four vertices just added, so this loop runs once per
                // dash and emits exactly one quad.
                for (int j = offs; j < mesh.Vertices.Count - 2; j += 2)
                {
                    mesh.AddTriangle(j, j + 2, j + 1);
                    mesh.AddTriangle(j + 1, j + 2, j + 3);
                }

                t += markTPer;
            }
        }

        var marksMesh = mesh.CreateMesh();

        var roadLinesObject = transform.GetChild(0).gameObject;
        // The offset is added on every call, so building marks twice lifts the child another 5 cm.
        roadLinesObject.transform.position += Vector3.up * .05f;
        roadLinesObject.GetComponent<MeshFilter>().mesh = marksMesh;
    }
}
