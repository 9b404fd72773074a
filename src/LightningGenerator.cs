/*
 * When a random countdown runs out, tries to place one inactive Lightning from the pool at a
 * random scale and position inside Bounds. A placement is rejected if its collider overlaps
 * another lightning's collider or any of Colliders. Up to five placements are tried, and the
 * countdown restarts whether or not a bolt was placed.
 */
using System;
using UnityEngine;

public class LightningGenerator : MonoBehaviour
{

    public float MinTimeBetween;
    public float MaxTimeBetween;

    public Rect Bounds;
    public float MinScale;
    public float MaxScale;
    public Vector3 OriginalScale;

    public Lightning[] Lightnings;
    public BoxCollider[] Colliders;

    void Start()
    {
        SetNext();
    }

    private float _next = 0;

    void SetNext()
    {
        _next = UnityEngine.Random.Range(MinTimeBetween, MaxTimeBetween);
    }
    
    void Update ()
    {
        _next -= Time.deltaTime;

	    if (_next < 0)
	    {
	        foreach (Lightning lightning in Lightnings)
	        {
                if (!lightning.gameObject.activeInHierarchy)
                {
                    bool collides = false;

                    // collides is reset per attempt, so only the last placement decides the
                    // outcome.
                    for (int attempt = 0; attempt < 5; attempt++)
                    {
                        collides = false;

                        // Activated before the overlap test, which reads this bolt's collider
                        // bounds.
                        lightning.gameObject.SetActive(true);

                        // Y is shifted by half the height difference: OriginalScale.y 2 and factor
                        // 1.5 give scale.y 3, so the offset is -1.5 + 1 = -0.5.
                        Vector3 scale = OriginalScale * UnityEngine.Random.Range(MinScale, MaxScale);
                        lightning.transform.localScale = scale;
                        lightning.transform.localPosition = new Vector3(UnityEngine.Random.Range(Bounds.min.x, Bounds.max.x),
                            UnityEngine.Random.Range(Bounds.min.y, Bounds.max.y) - scale.y / 2 + OriginalScale.y / 2,
                            lightning.transform.localPosition.z);

                        foreach (Lightning otherLightning in Lightnings)
                        {
                            if (lightning != otherLightning)
                            {
                                if (lightning.Collider.bounds.Intersects(otherLightning.Collider.bounds))
                                {
                                    collides = true;
                                }
                            }
                        }

                        foreach (BoxCollider foliage in Colliders)
                        {
                            if (lightning.Collider.bounds.Intersects(foliage.bounds))
                            {
                                collides = true;
                            }
                        }

                        if (!collides)
                        {
                            break;
                        }

                    }
                    if (!collides)
                    {
                        break;
                    }
                    
                    // All five placements overlapped, so the bolt is hidden again and none appears
                    // this round.
                    lightning.gameObject.SetActive(false);

                    // This break means only the first inactive bolt in the array is tried per
                    // countdown.
                    break;
                }
	        }

	        SetNext();
        }
    }
}
