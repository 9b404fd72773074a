/*
 * Maps each RandomScene name to candidate scenes, each with a float Probability; the RandomScenes
 * asset holds all such mappings.
 */
using System;
using UnityEngine;

namespace ScriptableObjects
{
	[Serializable]
	public class SceneWithProbability
	{
		public string Scene;

		public float Probability;
	}

	[Serializable]
	public class RandomSceneInfo
	{
		public string RandomScene;

		public SceneWithProbability[] Probabilities;
	}

	[CreateAssetMenuAttribute(fileName = "RandomScenes", menuName = "ScriptableObjects/RandomScenes", order = 1)]
	public class RandomScenes : ScriptableObject
	{
		public RandomSceneInfo[] All;
	}
}
