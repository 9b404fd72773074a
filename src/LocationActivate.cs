/*
 * Each frame turns on the emission of the listed particle systems when any simulation character is
 * at the Scene/Location destination and not traveling, and turns it off otherwise. The destination
 * is looked up again each frame.
 */
using UnityEngine;

public class LocationActivate : MonoBehaviour
{
    public string Scene;
    public string Location;
    public ParticleSystem[] ParticleSystemToActivate;
    public UnityDestination Destination;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (GameData.Instance != null)
        {
            Destination = GameData.Instance._atlas.DestinationsBySceneAndName[Scene][Location];
            bool shouldBeActive = false;
            foreach (var keyValuePair in GameData.Instance.CurrentSimulation.Characters)
            {
                UnityLocation currentLocation = keyValuePair.Location;
                if (currentLocation != null && !currentLocation.Traveling && currentLocation.First == Destination)
                {
                    shouldBeActive = true;
                }
            }
            for (int index = 0; index < ParticleSystemToActivate.Length; index++) 
            {
                var emission = ParticleSystemToActivate[index].emission;
                // The emission module is a struct, but setting enabled on this copy still changes
                // the particle system.
                emission.enabled = shouldBeActive;
            }
        }
    }
}
