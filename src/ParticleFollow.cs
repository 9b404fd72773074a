/*
 * Moves this object onto ToFollow's position every frame; when that target is missing or
 * destroyed, it stops ParticleSystem instead.
 */
using UnityEngine;

public class ParticleFollow : MonoBehaviour
{
    public GameObject ToFollow;
    public ParticleSystem ParticleSystem;
    
    void Start()
    {
        
    }

    void Update()
    {
        if (ToFollow)
        {
            gameObject.transform.position = ToFollow.transform.position;
        }
        else
        {
            ParticleSystem.Stop();
        }
    }
}
