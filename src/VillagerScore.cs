/*
 * Draws a relationship score as a row of positive or negative bars, each worth an equal share of
 * MaxScore, with the last bar scaled for any remainder.
 */
using UnityEngine;

public class VillagerScore : MonoBehaviour
{
    public int MaxScore;
    public RectTransform[] Positive;
    public RectTransform[] Negative;

    void Start()
    {
    }

    void Update()
    {
    }

    /// <summary>
    /// Example: MaxScore 100 with five bars gives 20 each, so 47 shows two full bars and a third at
    /// x-scale 0.35. Zero shows none, and values beyond MaxScore are capped at all bars.
    /// </summary>
    public void ShowScore(int amount)
    {
        int i = 0;

        for (i = 0; i < Positive.Length; i++)
        {
            Positive[i].gameObject.SetActive(false);
            Positive[i].localScale = Vector3.one;
        }

        for (i = 0; i < Negative.Length; i++)
        {
            Negative[i].gameObject.SetActive(false);
            Negative[i].localScale = Vector3.one;
        }

        RectTransform[] lookForward = amount > 0 ? Positive : Negative;
        int amountEval = Mathf.Abs(amount);

        int amountPer = MaxScore / lookForward.Length;
        int number = amountEval / amountPer;
        int remainder = amountEval % amountPer;

        for (i = 0; i < number && i < lookForward.Length; i++)
        {
            lookForward[i].gameObject.SetActive(true);
        }

        if (i < lookForward.Length && remainder > 0)
        {
            lookForward[i].gameObject.SetActive(true);
            lookForward[i].localScale = new Vector3((float)remainder / amountPer, 1, 1);
        }
    }
}
