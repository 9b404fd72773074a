/*
 * Unity component that holds an array of SpawnType entries.
 */
using UnityEngine;

namespace SocialSimulator.Data
{
    public class SpawnData : MonoBehaviour
    {
        public SpawnType[] SpawnTypes;
    }
}
