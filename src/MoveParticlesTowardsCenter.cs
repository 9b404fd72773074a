/*
 * Pulls every live particle of PartSys toward Center by adding to its velocity each frame, using a
 * buffer sized once at Start and writing back the same count it read.
 */
using UnityEngine;

public class MoveParticlesTowardsCenter : MonoBehaviour
{
    public ParticleSystem PartSys;
    public Transform Center;
    public float Acceleration = 1f;

    private ParticleSystem.Particle[] _particles;

    private void Start()
    {
        _particles = new ParticleSystem.Particle[PartSys.main.maxParticles];
    }

    private void Update()
    {
        int num = PartSys.GetParticles(_particles);
        for (int i = 0; i < num; i++)
        {
            Vector3 diff = Center.localPosition - _particles[i].position;
            float v = Acceleration * Time.deltaTime;
            // The added speed is the same at any distance: velocity toward Center grows by
            // Acceleration per second.
            _particles[i].velocity += diff.normalized * v;
        }

        PartSys.SetParticles(_particles, num);
    }
}
