/*
 * On start, measures the NavMesh walking distance from this object's agent to every Interactable
 * in the scene, storing -1 for any target without a complete path.
 */
using UnityEngine;
using UnityEngine.AI;

public class CalculateDistanceToEverything : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Interactable[] things = FindObjectsOfType<Interactable>();
        float[] distances = new float[things.Length];
        var agent = GetComponent<NavMeshAgent>();
        int ind = 0;
        foreach (Interactable g in things)
        {
            NavMeshPath path = new NavMeshPath();
            agent.CalculatePath(g.transform.position,path);
            if (path.status != NavMeshPathStatus.PathComplete)
            {
                distances[ind] = -1;
                //Cannot reach
            }
            else
            {
                // Path length is the sum of straight segments from this position through each
                // corner; from the origin, corners (0,0,0), (3,0,0) and (3,4,0) give 0 + 3 + 4 =
                // 7.
                Vector3 prev = transform.position;
                foreach (Vector3 a in path.corners)
                {
                    distances[ind] += Vector3.Distance(prev, a);
                    prev = a;
                }
            }
            ind++;
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
