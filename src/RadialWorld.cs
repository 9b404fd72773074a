/*
 * Builds a grid of quads bent around the X axis into a cylinder and keeps the player on top by
 * turning the whole world under them. Start fills a window of quads keyed by grid coordinate.
 * Update turns the world by the angle the player has moved around the axis, adds that angle to
 * totalAngle and derives the player's grid coordinate. When the coordinate changes, the trailing
 * column or row goes to the UnusedQuads pool and is rebuilt on the leading side, so the quad count
 * stays fixed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RadialWorld : MonoBehaviour
{
    public int numberWidth = 8;
    public int numberDepth = 8;

    public MeshFilter quad;
    public Dictionary<Vector2, MeshFilter> quads;
    
    public CharacterController player;
    public Text squareText;

    public float widthStep = 1;
    public float rotationStep = 0.1f;
    public float radius = 10;

    public Transform tree;
    public Transform bush;

    Vector2Int renderSquare;

    Vector2Int lowerDimensions;
    Vector2Int higherDimensions;

    Stack<MeshFilter> UnusedQuads;

    Quaternion originalRotation;

    float totalAngle;

    // Start is called before the first frame update
    void Start()
    {
        UnusedQuads = new Stack<MeshFilter>();
        quads = new Dictionary<Vector2, MeshFilter>();

        for (int i = -numberWidth; i < numberWidth; ++i)
        {
            for (int j = -numberDepth; j < numberDepth; ++j)
            {
                quads[new Vector2(i, j)] = CreateQuad(i, j);
            }
        }

        renderSquare = new Vector2Int(0, 0);
        lowerDimensions = new Vector2Int(-numberWidth, -numberDepth);
        higherDimensions = new Vector2Int(numberWidth, numberDepth);
       
        totalAngle = 0;
    }
    

    /// <summary>
    /// Reuses a pooled quad and destroys its old generated mesh when one exists. Otherwise it
    /// clones the template as a child of this object, so the quad turns with the world.
    /// </summary>
    MeshFilter CreateQuad(int i, int j)
    {
        MeshFilter ret;
        if (UnusedQuads.Count > 0)
        { 
            ret = UnusedQuads.Pop();
            Destroy(ret.sharedMesh);
        }
        else
        {
            ret = Instantiate(quad, transform.position, transform.rotation, transform);
        }

        Mesh newMesh = new Mesh();
        ret.mesh = newMesh;

        System.Func<int, int, Vector3> CreateVertex = (x, y) =>
        {
            // The noise scales with y. At y 0 it is 0; at y 25 with a Perlin value of 0.5 it is
            // -0.5·10·25/25 = -5, pulling the surface 5 units toward the axis. Negative y flips
            // the sign.
            float noise = -Mathf.PerlinNoise(x / 10.0f, y / 10.0f) * 10 * y / 25.0f;
            // Row y becomes an angle of y·rotationStep radians around the X axis, and the point
            // sits radius+noise from that axis in the Y–Z plane.
            return new Vector3(x * widthStep, (radius + noise) * Mathf.Cos(y * rotationStep), (radius + noise) * Mathf.Sin(y * rotationStep));
        };

        newMesh.vertices = new Vector3[] {
        CreateVertex(i, j),
        CreateVertex(i + 1, j),
        CreateVertex(i, j + 1),
        CreateVertex(i + 1, j + 1) };

        newMesh.triangles = new int[] { 0, 2, 1, 2, 3, 1};
        newMesh.normals = new Vector3[] { -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward };
        newMesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0,1), new Vector2(1,1) };

        ret.GetComponent<Renderer>().material.color = (i + j)%2 == 0 ? Color.white : Color.grey;
        ret.GetComponent<MeshCollider>().sharedMesh = newMesh;

        return ret;
    }
    
    // Update is called once per frame
    void Update()
    {
        Vector2 position = new Vector2(player.transform.position.z, player.transform.position.y);
        
        Vector2 normal = position.normalized;
        float angle = -Vector2.SignedAngle(Vector2.up, normal);
        totalAngle += angle;

        // Skipped when the player already stands straight above the axis. Otherwise the world
        // turns by the measured angle, and the player is put back on the Y axis at the same
        // distance from it, with Z reset to 0.
        if (normal != Vector2.up)
        { 
            transform.Rotate(-angle, 0, 0, Space.Self);
            
            player.transform.position = new Vector3(player.transform.position.x, position.magnitude, 0);
        }

        // Example: with rotationStep 0.1 and totalAngle 12 degrees, 12/57.3 ≈ 0.209 radians, and
        // 0.209/0.1 ≈ 2.09, so floor gives row 2.
        Vector2Int coordinate = new Vector2Int(Mathf.FloorToInt(player.transform.position.x / widthStep),
                Mathf.FloorToInt(totalAngle / Mathf.Rad2Deg / rotationStep));

        squareText.text = coordinate.ToString() + " angle:" + totalAngle;

        if (renderSquare != coordinate) // we went over to another square row
        {
            if (coordinate.x != renderSquare.x) // we went over to another square in the width
            {
                int newI;
                int deleteI;
                // Example: moving toward +x with the window spanning -8 up to but not including 8,
                // column -8 is recycled into column 8, and the window becomes -7 to 9.
                if (coordinate.x > renderSquare.x)
                {
                    deleteI = lowerDimensions.x;
                    newI = higherDimensions.x;
                    
                    lowerDimensions = new Vector2Int(lowerDimensions.x + 1, lowerDimensions.y);
                    higherDimensions = new Vector2Int(higherDimensions.x + 1, higherDimensions.y);
                }
                else
                {
                    newI = lowerDimensions.x - 1;
                    deleteI = higherDimensions.x - 1;

                    lowerDimensions = new Vector2Int(lowerDimensions.x - 1, lowerDimensions.y);
                    higherDimensions = new Vector2Int(higherDimensions.x - 1, higherDimensions.y);
                }

                // The quad is pushed to the pool just before CreateQuad, which pops it straight
                // back, so the same object is reused and no new quad is instantiated.
                for (int i = lowerDimensions.y; i < higherDimensions.y; ++i)
                {
                    var key = new Vector2Int(deleteI, i);
                    UnusedQuads.Push(quads[key]);
                    quads.Remove(key);
                    quads.Add(new Vector2(newI, i), CreateQuad(newI, i));
                }
            }
            if (coordinate.y != renderSquare.y)// we went over to another square in the height
            {
                int newJ;
                int deleteJ;
                if (coordinate.y > renderSquare.y)
                {
                    deleteJ = lowerDimensions.y;
                    newJ = higherDimensions.y;

                    lowerDimensions = new Vector2Int(lowerDimensions.x, lowerDimensions.y + 1);
                    higherDimensions = new Vector2Int(higherDimensions.x, higherDimensions.y + 1);
                }
                else
                {
                    newJ = lowerDimensions.y - 1;
                    deleteJ = higherDimensions.y - 1;

                    lowerDimensions = new Vector2Int(lowerDimensions.x, lowerDimensions.y - 1);
                    higherDimensions = new Vector2Int(higherDimensions.x, higherDimensions.y - 1);
                }

                // This loop walks the already shifted x range, so after a diagonal step the new
                // row lines up with the new columns.
                for (int i = lowerDimensions.x; i < higherDimensions.x; ++i)
                {
                    var key = new Vector2Int(i, deleteJ);
                    UnusedQuads.Push(quads[key]);
                    quads.Remove(key);
                    quads.Add(new Vector2(i, newJ), CreateQuad(i, newJ));
                }
            }
            // Each axis moves the window by one step per change. The window therefore follows the
            // player only while the coordinate changes by at most one per frame on each axis.
            renderSquare = coordinate;
        }
    }
}
