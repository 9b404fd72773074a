/*
 * Spawns one box as a child of this object, 3 units along z from it. Every LateUpdate, the box is
 * moved opposite to the player's displacement since Start, scaled by moveScalar. The lists keep
 * each spawned body aligned with its spawn position.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlaneScript : MonoBehaviour
{
    public Rigidbody player;
    public Rigidbody box;

    public float moveScalar = 1;
    public float boxScalar = 1;
    
    Vector3 initialPos;
    Vector3 savedPos;

    List<Rigidbody> rigidbodies;
    List<Vector3> initialPositions;

    // Start is called before the first frame update
    void Start()
    {

        initialPos = player.position;
        savedPos = initialPos;

        rigidbodies = new List<Rigidbody>();
        initialPositions = new List<Vector3>();

        Rigidbody newRigid = Instantiate(box,
                                         transform.position + new Vector3(0f, 0f, 3f),
                                         transform.rotation,
                                         transform);

        rigidbodies.Add(newRigid);
        initialPositions.Add(newRigid.position);
    }

    void LateUpdate()
    {

        int diffX = (int)(savedPos.x / boxScalar / moveScalar) - (int)(player.position.x / boxScalar / moveScalar);
        int diffZ = (int)(savedPos.z / boxScalar / moveScalar) - (int)(player.position.z / boxScalar / moveScalar);

        for (int i = 0; i < rigidbodies.Count; i++)
        {
            // Example: with moveScalar 2, once the player has moved 1.5 units in +x, the box sits
            // 3 units in -x from its spawn position.
            rigidbodies[i].position = initialPositions[i] - (player.position - initialPos) * moveScalar;
        }
    }
}
