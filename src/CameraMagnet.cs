/*
 * Moves the camera toward a magnet point each frame and keeps related state in step. Update first
 * attaches the UI camera to this camera's stack and applies the anti-aliasing setting once
 * GameData exists. It then clamps the target inside an optional rotated bounding box and pushes it
 * out of the first exclusion zone containing the magnet point. Finally it eases toward the target
 * with SmoothDamp or snaps to it. Afterwards FollowCamera takes the magnet parent's pose and
 * speech bubbles are updated against this camera.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Rendering.Universal;

public class CameraMagnet : MonoBehaviour
{
    public Transform MagnetLocation;
    public Transform BoundingBox;
    public Transform[] ExclusionZones;
    /// <summary>
    /// Roughly how long SmoothDamp takes to reach the target; larger values make the camera lag
    /// more.
    /// </summary>
    public float SmoothTime;
    /// <summary>
    /// Current speed that SmoothDamp reads and writes by ref; it has to persist between frames for
    /// the easing to stay smooth.
    /// </summary>
    public Vector3 Velocity = Vector3.zero;
    public Camera Camera;
    /// <summary>
    /// When false the camera is not moved, but FollowCamera and the speech bubbles still update.
    /// </summary>
    public bool Attach = true;
    private PostProcessLayer _postProcessLayer;
    /// <summary>
    /// Set once the UI camera is in the stack, so Start and Update together add it only once.
    /// </summary>
    private bool _attached;
    private AntiAliasingMode _oldAAMode;
    

    /// <summary>
    /// Attaches the UI camera early when GameData already exists; if it doesn't yet, Update does
    /// the attach later.
    /// </summary>
    public void Start()
    {
        if (!_attached && GameData.Instance != null)
        {
            Camera = GetComponent<Camera>();
            Camera.GetUniversalAdditionalCameraData().cameraStack.Add(GameData.Instance.UICamera);
            _attached = true;
        }
        
    }

    public void Update()
    {
        Update(false);
    }

    /// <summary>
    /// Maps the config mode to the URP mode. SMAA also forces High quality; other modes leave the
    /// quality as it is, and an unmatched mode leaves the data unchanged.
    /// </summary>
    public static void SetModeInData(UniversalAdditionalCameraData data,AntiAliasingMode mode)
    {
        if (mode == AntiAliasingMode.OFF)
        {
            data.antialiasing = AntialiasingMode.None;
        }
        else if (mode == AntiAliasingMode.FXAA)
        {
            data.antialiasing = AntialiasingMode.FastApproximateAntialiasing;
        }
        else if (mode == AntiAliasingMode.SMAA)
        {
            data.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
            data.antialiasingQuality = AntialiasingQuality.High;
        }
    }
    // Update is called once per frame
    public void Update(bool moveImmediatly)
    {
        // moveImmediatly snaps straight to the target instead of easing; the parameterless Update
        // passes false.
        if (!_attached && GameData.Instance != null)
        {
            Camera = GetComponent<Camera>();
            Camera.GetUniversalAdditionalCameraData().cameraStack.Add(GameData.Instance.UICamera);
            _attached = true;
            _postProcessLayer = GetComponent<PostProcessLayer>();
            _oldAAMode = FarmSceneManager.PlayerConfig.AntiAliasing;
            SetModeInData(Camera.GetUniversalAdditionalCameraData(), FarmSceneManager.PlayerConfig.AntiAliasing);
        }
        else if (_oldAAMode != FarmSceneManager.PlayerConfig.AntiAliasing)
        {
            SetModeInData(Camera.GetUniversalAdditionalCameraData(), FarmSceneManager.PlayerConfig.AntiAliasing);
        }

            if (Attach)
            {
                // Without a box or a containing zone, the target is the magnet point itself.
                Vector3 pos = MagnetLocation.position;
                if (BoundingBox != null)
                {
                    //Bounding box
                    //Calculate local position to bounding box
                    var localPos = Quaternion.Inverse(BoundingBox.transform.rotation) * (MagnetLocation.position - BoundingBox.transform.position) + BoundingBox.transform.position;
                    // The box's localScale is its full size, so each axis is clamped to center ±
                    // scale/2 in the box's unrotated frame; an unrotated box at the origin with
                    // scale 10 pulls a magnet at x = 7 back to 5.
                    var clampedLocalPos = new Vector3(
                        Mathf.Clamp(localPos.x, -BoundingBox.transform.localScale.x / 2 + BoundingBox.transform.position.x, BoundingBox.transform.localScale.x / 2 + BoundingBox.transform.position.x),
                        Mathf.Clamp(localPos.y, -BoundingBox.transform.localScale.y / 2 + BoundingBox.transform.position.y, BoundingBox.transform.localScale.y / 2 + BoundingBox.transform.position.y),
                        Mathf.Clamp(localPos.z, -BoundingBox.transform.localScale.z / 2 + BoundingBox.transform.position.z, BoundingBox.transform.localScale.z / 2 + BoundingBox.transform.position.z)
                        );
                    // Rotates the clamped point back into world space around the box center.
                    pos = BoundingBox.transform.rotation * (clampedLocalPos - BoundingBox.transform.position) + BoundingBox.transform.position;
                }
                // Zones test the raw magnet point, not the box-clamped one, so a zone hit replaces
                // the box result rather than adding to it.
                if (ExclusionZones != null)
                {
                    //Exclusion zones
                    foreach (var zone in ExclusionZones)
                    {
                        //Calculate local coordinates
                        var localPos = Quaternion.Inverse(zone.transform.rotation) * (MagnetLocation.position - zone.transform.position) + zone.transform.position;
                        //How out of scale it is
                        var distOutOfScale = new Vector3((localPos.x - zone.transform.position.x) / zone.transform.localScale.x,
                            (localPos.y - zone.transform.position.y) / zone.transform.localScale.y,
                            (localPos.z - zone.transform.position.z) / zone.transform.localScale.z);
                        // Inside means strictly within half of the zone's size on all three axes,
                        // so a point on a face counts as outside; only the first zone containing
                        // the point is used.
                        if (-0.5 < distOutOfScale.x && distOutOfScale.x < 0.5 &&
                            -0.5 < distOutOfScale.y && distOutOfScale.y < 0.5 &&
                            -0.5 < distOutOfScale.z && distOutOfScale.z < 0.5)
                        {
                            //Calculate where its
                            Vector3 newClampedLocalPos;
                            // The axis nearest its face is chosen so the push is the shortest; for
                            // a 10-wide zone at 0.4 out, the distance is 1.
                            var xDist = (0.5f - Mathf.Abs(distOutOfScale.x)) * zone.transform.localScale.x;
                            var yDist = (0.5f - Mathf.Abs(distOutOfScale.y)) * zone.transform.localScale.y;
                            var zDist = (0.5f - Mathf.Abs(distOutOfScale.z)) * zone.transform.localScale.z;
                            // Ties fall through: x wins only when strictly shortest, and y must
                            // strictly beat z, so equal y and z distances push along z.
                            if (xDist < yDist && xDist < zDist)
                            {
                                //Clamp x
                                if (distOutOfScale.x > 0)
                                {
                                    // A positive offset goes to the positive face; a zero or
                                    // negative offset goes to the negative one.
                                    newClampedLocalPos = new Vector3(zone.transform.localScale.x / 2 + zone.transform.position.x, localPos.y, localPos.z);
                                }
                                else
                                {
                                    newClampedLocalPos = new Vector3(-zone.transform.localScale.x / 2 + zone.transform.position.x, localPos.y, localPos.z);
                                }
                            }
                            else if (yDist < zDist)
                            {
                                //Clamp y
                                if (distOutOfScale.y > 0)
                                {
                                    newClampedLocalPos = new Vector3(localPos.x, zone.transform.localScale.y / 2 + zone.transform.position.y, localPos.z);
                                }
                                else
                                {
                                    newClampedLocalPos = new Vector3(localPos.x, -zone.transform.localScale.y / 2 + zone.transform.position.y, localPos.z);
                                }
                            }
                            else
                            {
                                //Clamp z
                                if (distOutOfScale.z > 0)
                                {
                                    newClampedLocalPos = new Vector3(localPos.x, localPos.y, zone.transform.localScale.z / 2 + zone.transform.position.z);
                                }
                                else
                                {
                                    newClampedLocalPos = new Vector3(localPos.x, localPos.y, -zone.transform.localScale.z / 2 + zone.transform.position.z);
                                }
                            }
                            //End calculate where its
                            pos = zone.transform.rotation * (newClampedLocalPos - zone.transform.position) + zone.transform.position;
                            //End calculate local coordinates;
                            break;
                        }
                    }
                }
                // No movement happens until GameData exists.
                if (GameData.Instance != null)
                {
                    if (!moveImmediatly)
                    {
                        // In placement mode unscaled delta time drives the easing, so
                        // Time.timeScale does not slow the camera then.
                        transform.position = Vector3.SmoothDamp(transform.position, pos, ref Velocity, SmoothTime,
                            float.PositiveInfinity,
                            GameData.Instance.CutsceneMode == CutsceneMode.PLACEMENT
                                ? Time.unscaledDeltaTime
                                : Time.deltaTime);
                    }
                    else
                    {
                        transform.position = pos;
                    }
                }
            }
            // Copies the magnet parent's pose onto FollowCamera; MagnetLocation must have a parent
            // here.
            if (FollowCamera.Instance != null)
            {
                FollowCamera.Instance.transform.position = MagnetLocation.parent.position;
                FollowCamera.Instance.transform.rotation = MagnetLocation.parent.rotation;
            }

            if (GameData.Instance != null)
            {
                // Runs after the move, so bubbles are placed against this frame's camera position.
                GameData.Instance.UpdateSpeechBubbles(Camera);
            }
        }
}
