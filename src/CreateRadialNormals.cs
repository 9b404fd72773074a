/*
 * Builds a copy of FromMesh with new UVs and gives it to every listed MeshFilter and
 * ParticleSystemRenderer, rebuilding whenever Center changes. When Uvs is null or empty, each
 * vertex is placed relative to a centre inside the mesh's x-y bounds. A ray from that centre
 * through the vertex finds the furthest mesh edge it crosses, and the vertex's distance as a
 * fraction of that reach becomes a point inside a unit circle. GetUVFromCircle looks that point up
 * in NormalMesh, read in its x-z plane, and blends the UVs of the triangle that holds it. The
 * computed UVs are written back into Uvs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CreateRadialNormals : MonoBehaviour
{
    /// <summary>
    /// Read in x and z only; its triangles and uv supply the UVs that circle points are mapped to.
    /// </summary>
    public Mesh NormalMesh;
    public Mesh FromMesh;
    public MeshFilter[] Filters;
    public ParticleSystemRenderer[] ParticleSystems;
    /// <summary>
    /// When null or empty, UVs are computed and written back here; once it is filled, every later
    /// rebuild takes the else branch and reuses it as is.
    /// </summary>
    public Vector2[] Uvs;
    /// <summary>
    /// Fractions of the FromMesh bounds in x and y, not a position; (0.5, 0.5) is the midpoint of
    /// the bounds.
    /// </summary>
    public Vector2 Center = new(0.5f, 0.5f);

    /// <summary>
    /// Last Center a mesh was built for; Update compares with exact equality, so any change,
    /// however small, triggers a rebuild.
    /// </summary>
    private Vector2 _oldCenter;
    /// <summary>
    /// The mesh this component created last, kept so it can be destroyed before the next one
    /// replaces it.
    /// </summary>
    private Mesh _mesh;

    private void Start()
    {
        _oldCenter = Center;
        UpdateMesh();
    }

    private void Update()
    {
        if (_oldCenter == Center)
        {
            return;
        }

        _oldCenter = Center;
        UpdateMesh();
    }

    private void UpdateMesh()
    {
        if (_mesh != null)
        {
            // Frees the previous mesh so repeated rebuilds do not leave orphaned Mesh objects
            // behind.
            Destroy(_mesh);
        }

        Mesh m = new();
        _mesh = m;
        m.vertices = FromMesh.vertices.ToArray();
        m.triangles = FromMesh.triangles.ToArray();

        if (Uvs is null or { Length: 0 })
        {
            float minX = m.vertices.Min(v => v.x);
            float minY = m.vertices.Min(v => v.y);
            float minZ = m.vertices.Min(v => v.z);
            float maxX = m.vertices.Max(v => v.x);
            float maxY = m.vertices.Max(v => v.y);
            float maxZ = m.vertices.Max(v => v.z);

            // Interpolates between the bounds, so Center (0.5, 0.5) gives the bounds midpoint. For x in
            // 0..4, c.x = 0 + 4 * 0.5 = 2. Z is dropped.
            Vector3 c = new(
                minX + (maxX - minX) * Center.x,
                minY + (maxY - minY) * Center.y,
                0
            );
            Vector2 cv2 = c;

            Vector2[] uvs = new Vector2[m.vertices.Length];
            //centered circle of radius 1

            List<Tuple<Vector3, Vector3>> edges = new();
            // Edges are keyed by endpoint positions, not vertex indices, so triangles that meet at
            // duplicated vertices still share an edge; counts records how many triangles use each
            // edge.
            Dictionary<Tuple<Vector3, Vector3>, int> counts = new();

            for (int i = 0; i < m.triangles.Length / 3; i++)
            for (int j = 0; j < 3; j++)
            {
                Tuple<Vector3, Vector3> e1 = new(
                    m.vertices[m.triangles[i * 3 + j]],
                    m.vertices[m.triangles[i * 3 + (j + 1) % 3]]
                );
                // An edge may already be stored in either direction, so the edge and its reverse
                // are both looked up before it is added as new.
                Tuple<Vector3, Vector3> e2 = new(e1.Item2, e1.Item1);

                if (edges.Contains(e1))
                {
                    counts[e1]++;
                }
                else if (edges.Contains(e2))
                {
                    counts[e2]++;
                }
                else
                {
                    edges.Add(e1);
                    counts[e1] = 1;
                }
            }

            List<Tuple<Vector3, Vector3>> outline = counts.Where(kvp => kvp.Value == 1).Select(kvp => kvp.Key).ToList();

            HashSet<Vector3> needed = new(m.vertices);

            for (int i = 0; i < uvs.Length; i++)
            {
                // Z is flattened to match c, so the whole search runs in the x-y plane.
                Vector3 p = new(m.vertices[i].x, m.vertices[i].y, 0);
                int index = -1;
                // furthest starts at 0 and grows only on a strictly larger distance, so hits at
                // the centre itself are never picked and ties keep the earliest edge.
                float furthest = 0;
                for (int j = 0; j < edges.Count; j++)
                {
                    Tuple<bool, Vector2> intersect =
                        FindIntersection(c, p, edges[j].Item1, edges[j].Item2);
                    if (!intersect.Item1)
                    {
                        continue;
                    }

                    // Distance from the centre to this hit; the largest one over all edges is how
                    // far the ray reaches through the mesh.
                    float mag = (cv2 - intersect.Item2).magnitude;
                    if (!(mag > furthest))
                    {
                        continue;
                    }

                    furthest = mag;
                    index = j;
                }

                // A vertex exactly at c has no direction, so every edge reports parallel; it maps to
                // the circle centre.
                if (index == -1)
                {
                    if ((p - c).sqrMagnitude == 0)
                    {
                        uvs[i] = GetUVFromCircle(0, Vector2.zero);
                        continue;
                    }

                    throw new Exception();
                }

                // Example: c = (2, 2), p = (3, 2) and furthest hit at (4, 2) give magToP = 1,
                // furthest = 2 and lambda = 0.5, so the circle point is (0.5, 0). A vertex on that
                // furthest edge gets lambda 1.
                float magToP = (p - c).magnitude;
                Vector3 dir = (p - c).normalized;
                float lambda = magToP / furthest;
                Vector3 pinf = dir * lambda;
                // The unit direction scaled by lambda stays inside the unit circle whenever the
                // vertex is no further out than the furthest hit.
                uvs[i] = GetUVFromCircle(lambda, (Vector2)pinf);
            }

            m.uv = uvs;
            Uvs = uvs;
        }
        else
        {
            m.uv = Uvs;
        }

        // All filters and particle renderers receive the same mesh instance.
        foreach (MeshFilter f in Filters)
        {
            f.mesh = m;
        }

        foreach (ParticleSystemRenderer s in ParticleSystems)
        {
            s.mesh = m;
        }
    }

    /// <summary>
    /// Intersects the infinite line p0-p1 with the segment p2-p3 using x and y only. It misses when
    /// they are parallel, when the hit is off the segment, or when the hit is behind p0 along the line.
    /// </summary>
    private Tuple<bool, Vector2> FindIntersection(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        // den is the 2D cross product of the two direction vectors; zero means parallel or
        // coincident lines, and also occurs when p0 equals p1.
        float den = (p0.x - p1.x) * (p2.y - p3.y) - (p0.y - p1.y) * (p2.x - p3.x);
        if (den == 0)
        {
            //parallel
            return new Tuple<bool, Vector2>(false, Vector2.zero);
        }

        // Determinant form of the line-line intersection, with den as the shared denominator.
        Vector2 p = new(
            ((p0.x * p1.y - p0.y * p1.x) * (p2.x - p3.x) - (p0.x - p1.x) * (p2.x * p3.y - p2.y * p3.x)) / den,
            ((p0.x * p1.y - p0.y * p1.x) * (p2.y - p3.y) - (p0.y - p1.y) * (p2.x * p3.y - p2.y * p3.x)) / den
        );

        // p already lies on the line through p2 and p3, so falling inside their inclusive bounding
        // box is enough to put it on the segment, endpoints included.
        if ((p2.x <= p.x && p.x <= p3.x || p3.x <= p.x && p.x <= p2.x) &&
            (p2.y <= p.y && p.y <= p3.y || p3.y <= p.y && p.y <= p2.y))
        {
            if (Vector2.Dot(p - new Vector2(p0.x, p0.y), new Vector2(p1.x - p0.x, p1.y - p0.y)) < 0)
            {
                return new Tuple<bool, Vector2>(false, Vector2.zero);
            }

            return new Tuple<bool, Vector2>(true, p);
        }

        return new Tuple<bool, Vector2>(false, Vector2.zero);
    }

    /// <summary>
    /// Projects onto the x-z plane, the plane in which NormalMesh is read.
    /// </summary>
    private Vector2 RemoveY(Vector3 point)
    {
        return new Vector2(point.x, point.z);
    }

    /// <summary>
    /// Returns NormalMesh's UV at pointInCircle by barycentric interpolation over the triangle
    /// chosen below.
    /// </summary>
    private Vector2 GetUVFromCircle(float r, Vector2 pointInCircle)
    {
        int index = -1;
        // Takes the first triangle, in index order, that PlayerScript.PointInPolygon accepts for
        // its projected corners.
        for (int i = 0; i < NormalMesh.triangles.Length / 3; i++)
        {
            if (!PlayerScript.PointInPolygon(pointInCircle, new[]
            {
                    RemoveY(NormalMesh.vertices[NormalMesh.triangles[i * 3]]),
                    RemoveY(NormalMesh.vertices[NormalMesh.triangles[i * 3 + 1]]),
                    RemoveY(NormalMesh.vertices[NormalMesh.triangles[i * 3 + 2]])
                }))
            {
                continue;
            }

            index = i;
            break;
        }

        // When no triangle contains the point, the triangle owning the nearest edge is used
        // instead.
        if (index == -1)
        {
            float minDist = float.MaxValue;
            for (int i = 0; i < NormalMesh.triangles.Length / 3; i++)
            {
                Vector2[] verts = new[]
                {
                    RemoveY(NormalMesh.vertices[NormalMesh.triangles[i * 3]]),
                    RemoveY(NormalMesh.vertices[NormalMesh.triangles[i * 3 + 1]]),
                    RemoveY(NormalMesh.vertices[NormalMesh.triangles[i * 3 + 2]])
                };

                for (int j = 0; j < verts.Length; j++)
                {
                    Vector2 a = verts[j];
                    Vector2 b = verts[(j + 1) % verts.Length];
                    // l2 is the edge length, not its square, so the projection below divides by l2
                    // * l2; edges shorter than float.Epsilon are skipped.
                    float l2 = Vector2.Distance(a, b);

                    if (l2 < float.Epsilon)
                    {
                        continue;
                    }

                    // t is the projection of the point onto a-b clamped to 0..1, so a + t(b - a)
                    // is the closest point on the segment. Example: a = (0, 0), b = (2, 0), point
                    // (3, 1) gives 6 / 4 clamped to 1, closest point (2, 0), dist = 1.
                    float t = Mathf.Max(0, Mathf.Min(1, Vector2.Dot(pointInCircle - a, b - a) / (l2 * l2)));
                    float dist = Vector2.Distance(a + t * (b - a), pointInCircle);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        index = i;
                    }
                }
            }
        }

        Vector2[] t1Verts = new[]
        {
            RemoveY(NormalMesh.vertices[NormalMesh.triangles[index * 3]]),
            RemoveY(NormalMesh.vertices[NormalMesh.triangles[index * 3 + 1]]),
            RemoveY(NormalMesh.vertices[NormalMesh.triangles[index * 3 + 2]])
        };

        // lambda1 and lambda2 are the barycentric weights of corners 0 and 1; lambda3 completes
        // the sum to 1. For a fallback point outside the triangle some weights are negative, so
        // the UV is extrapolated.
        float lambda1 = ((t1Verts[1].y - t1Verts[2].y) * (pointInCircle.x - t1Verts[2].x) + (t1Verts[2].x - t1Verts[1].x) * (pointInCircle.y - t1Verts[2].y)) /
                        ((t1Verts[1].y - t1Verts[2].y) * (t1Verts[0].x - t1Verts[2].x) + (t1Verts[2].x - t1Verts[1].x) * (t1Verts[0].y - t1Verts[2].y));
        float lambda2 = ((t1Verts[0].y - t1Verts[2].y) * (pointInCircle.x - t1Verts[2].x) + (t1Verts[2].x - t1Verts[0].x) * (pointInCircle.y - t1Verts[2].y)) /
                        ((t1Verts[0].y - t1Verts[2].y) * (t1Verts[1].x - t1Verts[2].x) + (t1Verts[2].x - t1Verts[0].x) * (t1Verts[1].y - t1Verts[2].y));
        float lambda3 = 1 - lambda1 - lambda2;

        // Each corner's UV is weighted by its barycentric weight; at a corner the result is
        // exactly that corner's UV.
        return NormalMesh.uv[NormalMesh.triangles[index * 3]] * lambda1 +
               NormalMesh.uv[NormalMesh.triangles[index * 3 + 1]] * lambda2 +
               NormalMesh.uv[NormalMesh.triangles[index * 3 + 2]] * lambda3;
    }
}
