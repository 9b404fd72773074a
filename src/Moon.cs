/*
 * Shows the moon only while the cosmetic time of day lies between StartTime and EndTime, a window
 * that may wrap past midnight, and samples its animation by the fraction of that window elapsed.
 * The material gets a blood moon colour blend, or the normal colour with a phase offset from
 * cosmetic time.
 */
using UnityEngine;

public class Moon : MonoBehaviour
{
    public long StartTime;
    public long EndTime;

    public Color NormalColor = Color.white;
    public Color BloodMoonColor = Color.red;

    public Renderer Renderer;

    public Animator Animator;

    void Start()
    {
    }

    void Update()
    {
        if (GameData.Instance != null)
        {
            long time = GameData.Instance.GetCosmeticTimeOfDay();
            // When StartTime > EndTime the window wraps midnight, so 72000 to 21600 accepts both
            // 80000 and 3600.
            if ((StartTime > EndTime) ? (time > StartTime || time < EndTime) : (time > StartTime && time < EndTime))
            {
                long localStart = time - StartTime;
                if (localStart < 0)
                {
                    // Adding 86400 seconds unwraps times after midnight: time 3600 with start
                    // 72000 gives 18000.
                    localStart += 24 * 60 * 60;
                }

                long localEnd = EndTime - StartTime;
                if (localEnd < 0)
                {
                    localEnd += 24 * 60 * 60;
                }
                float moonCycle = (float)localStart / (float)localEnd;

                Animator.GetCurrentAnimatorClipInfo(0)[0].clip.SampleAnimation(gameObject, moonCycle / 6);

                if (GameData.Instance.BloodMoonActive())
                {
                    Renderer.material.SetFloat("_PhaseOffset", 0);
                    Renderer.material.SetColor("_Color", Color.Lerp(NormalColor, BloodMoonColor, GameData.Instance.BloodMoonTransition()));
                }
                else
                {
                    Renderer.material.SetFloat("_PhaseOffset", (GameData.Instance.GetCosmeticTime() % 1814400L) / 907200f);
                    Renderer.material.SetColor("_Color", NormalColor);
                }

                Renderer.enabled = true;
            }
            else
            {
                Renderer.enabled = false;
            }
        }
    }
}
