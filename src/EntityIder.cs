/*
 * Static id spacing constants. The first id equals the gap between id blocks.
 */
using SocialSimulator.Data;
using UnityEngine;

public class EntityIder : MonoBehaviour
{
    public static long BETWEEN_ID = 10000L;
    public static long FIRST_ID = BETWEEN_ID;
    public static long BETWEEN_SCENE = 1000000L;
}
