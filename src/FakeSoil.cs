/*
 * Each frame, tints a soil sprite with the wet colour from the configured ground patterns while
 * the simulation's weather is RAIN or STORMY, and resets it to white otherwise. Nothing happens
 * until GameData.Instance exists.
 */
using UnityEngine;

public class FakeSoil : MonoBehaviour
{
        public SpriteRenderer SoilRenderer;
        
        private static GroundPatterns GroundPatterns;
        
        
        private void Start()
        {
                if (!SoilRenderer)
                {
                        SoilRenderer = GetComponent<SpriteRenderer>();
                }
        }

        private void Update()
        {
                if (GameData.Instance)
                {
                        // The patterns are cached once in a static field shared by every FakeSoil,
                        // taken from the config the first time GameData is available.
                        if (GameData.Instance != null && GroundPatterns == null)
                        {
                                GroundPatterns = GameData.Instance.ConfigData.GroundPatterns;
                        }

                        // Only these two weather types count as wet; every other type restores
                        // white.
                        if (GameData.Instance.CurrentSimulation.Weather == SocialSimulator.Data.WeatherType.RAIN || GameData.Instance.CurrentSimulation.Weather == SocialSimulator.Data.WeatherType.STORMY)
                        {
                                if (SoilRenderer != null)
                                {
                                        SoilRenderer.color = GroundPatterns.WetTint;
                                }
                        }
                        else if (SoilRenderer != null)
                        {
                                SoilRenderer.color = Color.white;
                        }
                }
        }
}
