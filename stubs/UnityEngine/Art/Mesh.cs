// Stand-in for Unity's UnityEngine.Mesh, MeshFilter and LineRenderer: vertex and point arrays held.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private int[] triangleArray = new int[0];
        private Vector2[] uvArray = new Vector2[0];
        private Vector3[] normalArray = new Vector3[0];

        public Vector3[] vertices
        {
            get { return (Vector3[])vertexArray.Clone(); }
            set { vertexArray = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public int[] triangles
        {
            get { return (int[])triangleArray.Clone(); }
            set { triangleArray = value == null ? new int[0] : (int[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])uvArray.Clone(); }
            set { uvArray = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])normalArray.Clone(); }
            set { normalArray = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }

        /// <summary>
        /// This is the same object as mesh, because reading mesh makes no copy here. Unity's mesh
        /// getter gives the filter its own duplicate of a shared mesh.
        /// </summary>
        public Mesh sharedMesh
        {
            get { return mesh; }
        }
    }

    public class LineRenderer : Renderer
    {
        private readonly List<Vector3> points = new List<Vector3>();

        public int positionCount
        {
            get { return points.Count; }
            set
            {
                while (points.Count < value)
                {
                    points.Add(Vector3.zero);
                }
                if (points.Count > value)
                {
                    points.RemoveRange(Math.Max(0, value), points.Count - Math.Max(0, value));
                }
            }
        }

        public Vector3 GetPosition(int index)
        {
            return points[index];
        }

        public void SetPosition(int index, Vector3 position)
        {
            points[index] = position;
        }

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < points.Count; i++)
            {
                points[i] = positions[i];
            }
        }
    }
}
