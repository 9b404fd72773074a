/*
 * Runs the fishing minigame. The fish drags the far end of a line of points forward while the
 * player reels in the near end by holding the left stick close to the direction of the current
 * segment. Initialize picks a difficulty, resets the moving plane and builds a starting line. Each
 * Update changes the reel speed from stick input, collapses reeled points onto the line head,
 * places the rod, arrow and plane, then extends and steers the fish end and checks for a catch or
 * an escape. HitsBoundry steers the fish away before it would cross the side limits, and all
 * motion uses unscaled time.
 */
using UnityEngine;
using UnityEngine.UI;

using FMODUnity;
using SocialSimulator;
using System;

public class FishingOverlay : MonoBehaviour
{
    public Button[] CloseButtons;

    public GameObject MovingPlane;
    public GameObject Bobber;

    public GameObject FishingRod;
    public GameObject FishingRodTip;
    public SpriteRenderer FishingRodSprite;

    public float SpeedMax = 3f;
    public float SpeedAcceleration = 1f;
    public AnimationCurve Slowdown = AnimationCurve.Linear(0, 1, 1, 0);
    public float MinAngle = 25f;
    public float MaxAngle = 60f;
    public float Radius = .3f;

    public LineRenderer Line;
    public LineRenderer Arrow;

    public GameObject Fish;

    public FishingDifficulty[] FishingDifficulties;

    /// <summary>
    /// Set in Initialize; Update reads its steering and speed values.
    /// </summary>
    private FishingDifficulty _difficulty;

    public GameObject AlertPrefab;
    /// <summary>
    /// Alert made by CreateAlert; the next Initialize destroys it.
    /// </summary>
    private GameObject _alert;

    public GameObject ReelSound;
    public float TimeToStopReelSound;

    public StudioEventEmitter FishSplash;
    public RenderTexture FishingRenderTexture;


    /// <summary>
    /// Source of the random turning jitter used when no boundary crossing is predicted.
    /// </summary>
    System.Random _r = new System.Random();

    public Vector3[] Bounds = new Vector3[]
    {
        // 0: bottom right end of line
        new Vector3(1.58f, -2, 1.065f),
        // 1: bottom left end of line
        new Vector3(.8f, -2, 1.065f),
        // 2: bottom left
        new Vector3(.75f, -2,-.6f),
        // 3: bottom right
        new Vector3(1.495f, -2,-.6f)
    };

    /// <summary>
    /// Per-step change of _direction in radians, kept within the difficulty's MaxAngularSpeed.
    /// </summary>
    float _currentAngularSpeed = 0;
    public float VectorDistance = .03f;
    /// <summary>
    /// MovingPlane position captured on the first Initialize; later calls restore it, and Update
    /// offsets the plane from it.
    /// </summary>
    private Vector3 _origin;
    bool _originSet = false;

    /// <summary>
    /// Index of the line point the reel is pulling toward point + 1; points 0 through point all sit
    /// at the reel head.
    /// </summary>
    int point = 0;

    Vector3 _startPos;

    /// <summary>
    /// Fish heading in radians: 0 moves along +z, positive values turn toward +x, and the heading
    /// is limited to plus or minus pi/2.
    /// </summary>
    float _direction = 0;

    /// <summary>
    /// Reel speed in world units per second, from 0 to SpeedMax.
    /// </summary>
    float _speed = 0;

    private void Start()
    {
        _r = new System.Random();

        for (int i = 0; i < CloseButtons.Length; i++)
            CloseButtons[i].onClick.AddListener(OnCloseClicked);
    }

    float _lastReel;

    bool _once;

    private void Update()
    {
        // The render texture follows the screen size. It is released and resized on the first
        // frame and again whenever the size changes.
        if (!_once || FishingRenderTexture.height != Screen.height || FishingRenderTexture.width != Screen.width)
        {
            _once = true;
            FishingRenderTexture.Release();
            FishingRenderTexture.height = Screen.height;
            FishingRenderTexture.width = Screen.width;
        }

        float joyX = 0;
        float joyY = 0;

        joyX = GameInputManager.LeftStick.x;

        joyY = GameInputManager.LeftStick.y;



        Vector2 joystick = new Vector2(joyX, joyY);



        float speedChange = SpeedAcceleration * Time.unscaledDeltaTime;
        if (joystick.magnitude > 0)
        {
            float inputAngle = Vector2.SignedAngle(Vector2.up, joystick);

            if (Line.positionCount > point + 1)
            { 
                Vector3 point2point = Line.GetPosition(point + 1) - Line.GetPosition(point);
                Vector3 toPoint = point2point.normalized;
                float vectorAngle = Vector3.SignedAngle(Vector3.forward, point2point, Vector3.down);

                // Within MinAngle the reel accelerates. Between MinAngle and MaxAngle the speed
                // eases toward the Slowdown curve's target. Beyond MaxAngle it slows. With the
                // defaults, a 42.5 degree miss gives t = 0.5, so the linear curve gives 0.5 and
                // the target is 1.5.
                float angleToPoint = Mathf.Abs(inputAngle - vectorAngle);
                if (angleToPoint < MinAngle)
                {
                    _speed += speedChange;
                }
                else if (angleToPoint < MaxAngle)
                {
                    float x = Slowdown.Evaluate((angleToPoint - MinAngle) / (MaxAngle - MinAngle)) * SpeedMax;
                    // Snaps to the target when it is within one step, so the speed settles instead
                    // of overshooting.
                    if (Mathf.Abs(x - _speed) < speedChange)
                    {
                        _speed = x;
                    }
                    else if (x > _speed)
                    {
                        _speed += speedChange;
                    }
                    else
                    {
                        _speed -= speedChange;
                    }
                }
                else
                {
                    _speed -= speedChange;
                }
            }
        }
        else
        {
            _speed -= speedChange;
        }
        _speed = Mathf.Clamp(_speed, 0, SpeedMax);
        if (_speed > 0)
        {
            ReelSound.SetActive(true);
        }
        else
        {
            ReelSound.SetActive(false);
        }
        // One frame's travel may span several segments; each pass uses up at most the rest of the
        // current segment.
        float remainingMove = _speed * Time.unscaledDeltaTime;
        while (remainingMove > 0.0001f && Line.positionCount > point + 1)
        {
            Vector3 point2point = Line.GetPosition(point + 1) - Line.GetPosition(point);
            Vector3 toPoint = point2point.normalized;
            float frameMove = Mathf.Min(remainingMove, point2point.magnitude);
            point2point -= toPoint * frameMove;
            remainingMove -= frameMove;
            // Every point already reeled is moved onto the new head position, so the reeled part
            // of the line stays collapsed at position 0.
            for (int j = 0; j <= point; j++)
            {
                Line.SetPosition(j, Line.GetPosition(point + 1) - point2point);
            }
            if (point2point.magnitude <= 0.001f)
            {
                point++;
            }
        }

        // While a segment remains, the rod, arrow and plane follow the line head; once the reel
        // reaches the last point, the fish counts as caught.
        if (Line.positionCount > point + 1)
        {
            Vector3 point2point = Line.GetPosition(point + 1) - Line.GetPosition(point);


            // The arrow runs Radius back from position 0 against the current segment direction,
            // and the rod is shifted so its tip sits on the arrow's start.
            Vector3 arrowStart = Line.GetPosition(0) - (Line.GetPosition(point + 1) - Line.GetPosition(point)).normalized * Radius;
            Arrow.SetPosition(0, arrowStart);
            Arrow.SetPosition(1, Line.GetPosition(0));

            float pointAngle = Vector3.SignedAngle(Vector3.forward, point2point, Vector3.down);
            // The rod turns by a third of the segment's angle, offset by -45 degrees.
            FishingRod.transform.localRotation = Quaternion.Euler(90, 0, pointAngle / 3 - 45);
            FishingRod.transform.position = FishingRod.transform.position + (arrowStart - FishingRodTip.transform.position) - Vector3.up * .01f;

            // The plane keeps its original x and shifts in y and z by how far the line start has
            // moved from _startPos.
            MovingPlane.transform.position = new Vector3((_origin.x), Line.GetPosition(0).y - (_startPos.y) + (_origin.y), Line.GetPosition(0).z - (_startPos.z) + (_origin.z));
        }
        else
        {
            //beat fish
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.FISH_SUCCESS);
            GameData.Instance.CatchFish();
        }

        // A new point is appended once the last segment is within 0.01 of VectorDistance; the old
        // end stays where it was and the new end keeps moving.
        Vector3 last = Line.GetPosition(Line.positionCount - 1);
        Vector3 lastPointToLastPoint = Line.GetPosition(Line.positionCount - 1) - Line.GetPosition(Line.positionCount - 2);
        if (VectorDistance - lastPointToLastPoint.magnitude < .01f)
        {
            Line.positionCount = Line.positionCount + 1;

            // A predicted exit to the right (1) turns the fish left and one to the left (-1) turns
            // it right; otherwise it gets a random nudge of up to half an acceleration either way.
            int collide = HitsBoundry(_direction, VectorDistance, _difficulty.MaxAngularSpeed, _currentAngularSpeed, _difficulty.AngularAcceleration, last.x, Bounds[2].x, Bounds[3].x);

            if (collide > 0)
            {
                _currentAngularSpeed -= _difficulty.AngularAcceleration;
            }
            else if (collide < 0)
            {
                _currentAngularSpeed += _difficulty.AngularAcceleration;
            }
            else
            {
                _currentAngularSpeed += (((float)_r.NextDouble()) - .5f) * _difficulty.AngularAcceleration;
            }
            _currentAngularSpeed = Mathf.Clamp(_currentAngularSpeed, -_difficulty.MaxAngularSpeed, _difficulty.MaxAngularSpeed);
            _direction += _currentAngularSpeed;
            // Reaching the plus or minus pi/2 limit also stops the turning.
            if (_direction < -Mathf.PI / 2 || _direction > Mathf.PI / 2)
            {
                _currentAngularSpeed = 0;
                _direction = Mathf.Clamp(_direction, -Mathf.PI / 2, Mathf.PI / 2);
            }
        }

        // The fish end advances FishSpeed units per second along the heading, and the fish model
        // eases 10 percent of the way toward that heading each frame.
        Vector3 fishPos = last + new Vector3(Mathf.Sin(_direction), 0, Mathf.Cos(_direction)) * _difficulty.FishSpeed * Time.unscaledDeltaTime;
        Fish.transform.localRotation = Quaternion.Lerp(Fish.transform.localRotation, Quaternion.FromToRotation(Vector3.forward, new Vector3(Mathf.Sin(_direction), 0, Mathf.Cos(_direction))), 0.1f);
        // The fish escapes once its z lies further from the line start than the span from
        // Bounds[3] to Bounds[0], which is 1.665 with the default bounds.
        if (Bounds[0].z - Bounds[3].z < fishPos.z - Line.GetPosition(0).z)
        {
            GameData.Instance.PlayerCharacter.CancelTask();
            //lose
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.FISH_FAILURE);
            // LoseFish receives true on an escape and false from the close buttons.
            GameData.Instance.LoseFish(true);
        }


        Line.SetPosition(Line.positionCount - 1, fishPos);

        Bobber.transform.position = fishPos;
    }

    private void OnCloseClicked()
    {
        GameData.Instance.LoseFish(false);
    }

    public GameObject CreateAlert(Transform t)
    {
        _alert = GameObject.Instantiate(AlertPrefab, t);
        return _alert;
    }

    internal void Initialize(int difficulty, Sprite sprite)
    {
        FishSplash.Params[0].Value = (float)difficulty;
        if (_alert)
            Destroy(_alert);
        // An out-of-range difficulty falls back to the first entry, so FishingDifficulties must
        // not be empty.
        if (difficulty >= 0 && difficulty < FishingDifficulties.Length)
            _difficulty = FishingDifficulties[difficulty];
        else
            _difficulty = FishingDifficulties[0];

        if (_originSet)
            MovingPlane.transform.position = _origin;
        else
        {
            _origin = MovingPlane.transform.position;
            _originSet = true;
        }

        // The line starts halfway between the bottom corners, at x 1.1225 with the default bounds.
        Vector3 start = new Vector3((Bounds[3].x + Bounds[2].x) / 2, Bounds[2].y, Bounds[2].z);

        _direction = 0;
        _currentAngularSpeed = 0;
        // Update reads the last two points, so StartingPoints must be at least two.
        int startingLength = _difficulty.StartingPoints;
        Vector3[] points = new Vector3[startingLength];
        point = 0;
        _speed = 0;
        // Each starting point uses the same steering as Update and then steps VectorDistance along
        // the heading, so the line begins as a path the fish has already swum.
        for (int i = 0; i < startingLength; i++)
        {

            points[i] = start;

            if (i == 0)
                _startPos = points[i];

            int collide = HitsBoundry(_direction, VectorDistance, _difficulty.MaxAngularSpeed, _currentAngularSpeed, _difficulty.AngularAcceleration, start.x, Bounds[2].x, Bounds[3].x);

            if (collide > 0)
            {
                _currentAngularSpeed -= _difficulty.AngularAcceleration;
            }
            else if (collide < 0)
            {
                _currentAngularSpeed += _difficulty.AngularAcceleration;
            }
            else
            {
                _currentAngularSpeed += (((float)_r.NextDouble()) - .5f) * _difficulty.AngularAcceleration;
            }
            _currentAngularSpeed = Mathf.Clamp(_currentAngularSpeed, -_difficulty.MaxAngularSpeed, _difficulty.MaxAngularSpeed);
            _direction += _currentAngularSpeed;
            if (_direction < -Mathf.PI / 2 || _direction > Mathf.PI / 2)
            {
                _currentAngularSpeed = 0;
                _direction = Mathf.Clamp(_direction, -Mathf.PI / 2, Mathf.PI / 2);
            }

            start += new Vector3(Mathf.Sin(_direction), 0, Mathf.Cos(_direction)) * VectorDistance;
        }

        Bobber.transform.position = points[startingLength - 1];

        Line.positionCount = points.Length;
        Line.SetPositions(points);

        FishingRodSprite.sprite = sprite;

        // Running Update once places the rod, plane and bobber right away instead of on the next
        // frame.
        Update();
    }

    /// <summary>
    /// Simulates turning back toward a heading of 0 at full angular acceleration from the current
    /// heading and turn rate, stepping x by sin(angle) * speed. Returns 1 if x passes boundryRight,
    /// -1 if it passes boundryLeft, and 0 if the heading crosses zero first.
    /// </summary>
    private static int HitsBoundry(float angle, float speed, float maxAngularSpeed, float currentAngularSpeed, float angularAcceleration, float position, float boundryLeft, float boundryRight)
    {
        bool accelerateNegative = false;
        float negativeMult = 1;
        // negativeMult flips the acceleration so the turn always pulls back toward zero; a start
        // angle of exactly 0 is simulated on the positive side.
        if (angle < 0)
        {
            accelerateNegative = true;
            negativeMult *= -1;
        }

        angle += currentAngularSpeed;
        while (accelerateNegative ? angle < 0 : angle > 0)
        {
            position += Mathf.Sin(angle) * speed;
            currentAngularSpeed = Mathf.Clamp(currentAngularSpeed - (angularAcceleration * negativeMult), -maxAngularSpeed, maxAngularSpeed);
            if (position > boundryRight)
                return 1;
            if (position < boundryLeft)
                return -1;
            angle += currentAngularSpeed;
        }

        return 0;
    }
}
