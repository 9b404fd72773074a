/*
 * Moves a bird along curve-driven paths, either flying in to Destination or flying away from it,
 * over FlightTime seconds, and feeds Flip, Direction and Flying to its Animator. Initialize sets
 * the mode, facing and destination, then runs Update once so the bird starts on its path. Update
 * gives priority to flying in, then flying out, then a countdown that ends in FlyOut, then idle.
 * FlyOut can interrupt an arrival, and the object is destroyed when the outbound flight ends.
 * Animator and CharacterScale must be assigned, because Update uses them unchecked.
 */
using UnityEngine;

public class FlyingBird : MonoBehaviour
{
    /// <summary>
    /// Initialize sets this to +1 or -1. It multiplies the horizontal offsets and is negated for
    /// the Animator's Direction.
    /// </summary>
    public float Facing = 1;
    public bool FlyingIn;
    public bool FlyingOut;

    public Vector3 Destination;

    public Animator Animator;
    public bool FlyTrigger;

    public bool WillFly;
    public float TimeUntilFly;
    public CharacterScale CharacterScale;
    
    public bool FlipZ;
    /// <summary>
    /// On the inbound path, the horizontal offset is split between x (ScalarX) and z (1 - ScalarX).
    /// For example, 0.25 with a multiplier of 100 and a curve value of 1 gives 25 on x and 75 on z.
    /// </summary>
    public float ScalarX;

    public AnimationCurve InHorizontal = AnimationCurve.Linear(0, 0, 1, 1);
    public AnimationCurve InVertical = AnimationCurve.Linear(0, 0, 1, 1);
    public AnimationCurve OutHorizontal = AnimationCurve.Linear(0, 0, 1, 1);
    public AnimationCurve OutVertical = AnimationCurve.Linear(0, 0, 1, 1);
    public float DistanceMultiplier = 100f;
    public float FlightTime = 10;

    // Start is called before the first frame update
    void Start()
    {
    }

    /// <summary>
    /// Elapsed seconds in the current flight. FlyOut resets it, but Initialize does not.
    /// </summary>
    public float _time;

    // Update is called once per frame
    void Update()
    {
        this.Animator.SetBool("Flip", this.CharacterScale.flip);
        this.Animator.SetFloat("Direction", -Facing);
        if (FlyingIn)
        {
            _time += Time.deltaTime;
            if (_time > FlightTime)
            {
                FlyingIn = false;
                // On arrival the bird snaps exactly to Destination.
                transform.position = Destination;
            }
            else
            {
                this.Animator.SetBool("Flying", true);

                // Progress is reversed here, so the curves give the full offset at the start and
                // zero on arrival. With the default linear curves and a FlightTime of 10, the bird
                // is 50 units out at 5 seconds.
                transform.position = Destination
                                     + this.InHorizontal.Evaluate((1f - _time / FlightTime)) * Vector3.left * Facing * DistanceMultiplier * ScalarX
                                     + this.InVertical.Evaluate((1f - _time / FlightTime)) * Vector3.up
                                     * DistanceMultiplier
                                     + this.InHorizontal.Evaluate((1f - _time / FlightTime)) * (FlipZ ? Vector3.forward : Vector3.back) * DistanceMultiplier * (1f - ScalarX);
            }
        }
        else if (FlyingOut)
        {
            this.Animator.SetBool("Flying", true);

            _time += Time.deltaTime;
            if (_time > FlightTime)
            {
                // The object is removed within this Update, so nothing after this line should
                // touch it.
                DestroyImmediate(this.gameObject);
            }
            else
            {
                this.Animator.SetBool("Flying", true);
                // Progress runs forward from Destination. The x term here does not use ScalarX,
                // while z still uses 1 - ScalarX.
                transform.position = Destination
                                     + this.OutHorizontal.Evaluate((_time / FlightTime)) * Vector3.right * Facing * DistanceMultiplier
                                     + this.OutVertical.Evaluate((_time / FlightTime)) * Vector3.up
                                     * DistanceMultiplier
                                     + this.OutHorizontal.Evaluate((_time / FlightTime)) * (FlipZ ? Vector3.forward : Vector3.back) * DistanceMultiplier * (1f - ScalarX);
            }
        }
        else if (this.WillFly)
        {
            this.TimeUntilFly -= Time.deltaTime;
            if (TimeUntilFly < 0)
            {
                // FlyOut switches the state, and from the next frame the FlyingOut branch runs.
                this.FlyOut();
            }
            else
            {
                this.Animator.SetBool("Flying", false);
            }
        }
        else
        {
            this.Animator.SetBool("Flying", false);
        }
    }

    public void FlyOut()
    {
        SoundEffectManager.Instance.PlayLocationSound(LocationSoundEffect.BIRD_FLAP, this.gameObject);
        // If the bird is interrupted mid-arrival, its current position becomes the new start
        // point, so the outbound path does not jump.
        if (FlyingIn && this.gameObject)
        {
            Destination = transform.position;
            FlyingIn = false;
        }

        FlyingOut = true;
        _time = 0;
        this.FlyTrigger = true;
    }

    public void Initialize(bool flyingIn, Vector3 destination, bool facing, float additionalFlightTime)
    {
        // This adds to FlightTime rather than setting it, so repeated calls accumulate.
        FlightTime += additionalFlightTime;
        this.Facing = facing ? 1 : -1;
        this.FlyingIn = flyingIn;
        this.Destination = destination;
        Update();
    }
}
