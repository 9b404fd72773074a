/*
 * Records a position in a scene and its travel state: the last known point, two named points with
 * the distance from the first, and the path index, upcoming points and distances.
 */
using System;
using UnityEngine;

namespace SocialSimulator.Data
{
    public class UnityLocationSave
    {
        public string Scene;
        public SerializableVector3 LastKnownLocation;
        public Tuple<string, string> First;
        public Tuple<string, string> Second;
        public float DistanceFromFirst;
        public bool Traveling;
        public int PathIndex;
        public Tuple<string, string>[] TravelingTo;
        public float[] Distances;
        public float DistanceToNextPoint;
    }
}
