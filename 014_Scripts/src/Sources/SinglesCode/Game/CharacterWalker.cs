/*
 * Steers a character through waypoints stored in the local space of the transform's root. Each
 * `Update` refreshes the cached root matrices and the current pose at most once per frame.
 * `UpdateMoveTarget` then picks the current waypoint, pushes wanted turn and move speeds into
 * time-based averagers, and applies the averaged values to the transform and animator.
 * `LateUpdate` applies gravity through the controller and records the velocity actually achieved,
 * which feeds a sideways force term on the next frame. `AddRotate` and `AddMove` push raw speeds
 * into the same averagers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AlvoVel;

public class CharacterWalker : SMonoBehaviour
{
    #region defines

    public bool IsIdle { get { return this.Status == CharacterWalkerStatus.Idle; } }
    public bool IsComplete { get { return this.Status == CharacterWalkerStatus.Complete; } }
    public bool IsWalking { get { return this.Status == CharacterWalkerStatus.Walk; } }

    /// <summary>
    /// `Idle` on enable, `Walk` while a waypoint remains, `Complete` once the last one is passed,
    /// then `Idle` again when both applied speeds reach zero.
    /// </summary>
    public CharacterWalkerStatus Status { get; private set; }

    /// <summary>
    /// Index-based, so it is false for an empty list, where `Count - 1` is -1.
    /// </summary>
    public bool IsLastPath { get { return this.targetIndex == this.targets.Count - 1; } }

    #endregion

    /// <summary>
    /// Sample capacity for each of the three averagers.
    /// </summary>
    private const int AVERAGER_CAPACITY = 120;

    #region param

    [Header("Setup")]
    [SerializeField]
    private CustomCharacterController chaCon;
    [SerializeField]
    private Transform baseStation;
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private List<Vector3> targets;

    [Header("movement")]
    [SerializeField]
    private float velocityLerpDuration = 1f;
    [SerializeField]
    private float moveLerpDuration = .4f;
    [SerializeField]
    private float moveSpeed = 6; //* Multiple
    [SerializeField]
    private float minMoveSpeed = 1f;
    [SerializeField]
    private float rotationLerpDuration = .1f;
    [SerializeField]
    private float rotateSpeed = 4; // * Multiple
    /// <summary>
    /// Slowdown starts when the remaining length drops below the averaged move speed times this
    /// factor.
    /// </summary>
    [SerializeField]
    private float cooldownDamper = 0.4f;
    [SerializeField]
    private float endDistance = 0.3f;
    /// <summary>
    /// Distance within which a waypoint can count as reached; see `UpdateMoveTarget`.
    /// </summary>
    [SerializeField]
    private float passDistance = 1f;

    public bool radius
    {
        get;
        set;
    }

    public float MoveSpeed
    {
        get { return moveSpeed; }
        set { moveSpeed = value; }
    }
    public float RotateSpeed
    {
        get { return rotateSpeed; }
        set { rotateSpeed = value; }
    }

    [Header("behave")]
    [SerializeField]
    private bool useRotateAnim = false;
    [SerializeField]
    private bool useRotateDirect = false;
    [SerializeField]
    private bool useMoveAnim = true;
    [SerializeField]
    private bool useMoveDirect = false;
    [SerializeField]
    private bool useForceVelocity = false;
    [SerializeField]
    private bool useCollision = true;

    [Header("Debug")]
    public float lastRotateSpeed;
    public float lastMoveSpeed;
    public float forceFactor;
    public float angleFactor;

    /// <summary>
    /// Smooth the measured velocity, the move speed and the turn speed over the durations given at
    /// creation.
    /// </summary>
    private TimebaseAverageCalcVector3 forceVelocity;
    private TimebaseAverageCalcFloat moveVelocity;
    private TimebaseAverageCalcFloat rotateVelocity;

    private Vector3 currentPosition;
    private Quaternion currentRotation;

    /// <summary>
    /// Root matrices cached by `InitCurrent`; every waypoint and pose calculation uses them.
    /// </summary>
    private Matrix4x4 baseWorldToLocal;
    private Matrix4x4 baseLocalToWorld;

    private float lastDirectionLength;

    private Vector3 lastMoveVector;

    private int initFrame;


    #endregion

    void OnEnable()
    {
        // The averagers are created once, but they are cleared on every enable, so a re-enabled
        // walker starts from zero speed.
        if (forceVelocity == null)
            forceVelocity = new TimebaseAverageCalcVector3(AVERAGER_CAPACITY, velocityLerpDuration);
        if (moveVelocity == null)
            moveVelocity = new TimebaseAverageCalcFloat(AVERAGER_CAPACITY, moveLerpDuration);
        if (rotateVelocity == null)
            rotateVelocity = new TimebaseAverageCalcFloat(AVERAGER_CAPACITY, rotationLerpDuration);

        forceVelocity.Clear();
        moveVelocity.Clear();
        rotateVelocity.Clear();

        // The root transform becomes the reference frame, replacing any serialized `baseStation`.
        baseStation = transform.root;

        InitCurrent();

        this.Status = CharacterWalkerStatus.Idle;
    }

    void Start()
    {
        // Resets the frame guard so the first `Update` recomputes, even though `OnEnable` already
        // ran `InitCurrent` this frame.
        initFrame = -1;
    }

    void InitCurrent()
    {
        // `Update` and `AddTarget` can both call this in one frame; only the first call
        // recomputes.
        if (initFrame == Time.frameCount)
            return;

        initFrame = Time.frameCount;

        baseWorldToLocal = baseStation.worldToLocalMatrix;
        baseLocalToWorld = baseStation.localToWorldMatrix;

        // Each averager is advanced to the current time only when it holds samples.
        if (moveVelocity.Count > 0)
            moveVelocity.Update(Time.time);
        if (rotateVelocity.Count > 0)
            rotateVelocity.Update(Time.time);
        if (forceVelocity.Count > 0)
            forceVelocity.Update(Time.time);

        currentPosition = baseWorldToLocal.MultiplyPoint(transform.position);
        // The pose is converted into base-local space so it matches the stored waypoints.
        currentRotation = baseWorldToLocal.rotation * transform.rotation;
    }
    /// <summary>
    /// Distance to the waypoint on the previous frame. `ClearTargets` sets it to `float.MaxValue`.
    /// </summary>
    float beforeLen;
    void Update()
    {
        InitCurrent();
        UpdateMoveTarget();
    }

    void LateUpdate()
    {
        // Gravity is turned into world space by the base matrix and scaled to this frame.
        if (useCollision && chaCon != null)
            chaCon.Gravity(baseLocalToWorld.MultiplyVector(Physics.gravity) * Time.deltaTime);

        var cuPos = baseWorldToLocal.MultiplyPoint(transform.position);
        // Actual per-second displacement since `Update`, including controller and gravity motion.
        lastMoveVector = (cuPos - currentPosition) / Time.deltaTime;

        forceVelocity.Push(lastMoveVector);
    }

    int targetIndex;
    Vector3 lastDirection;

    #region Walk

    void UpdateMoveTarget()
    {
        Vector3 direction;
        float length;
        if (GetTarget(out direction, out length))
        {
            var magnitude = direction.magnitude;
            // Reached means within `passDistance` both now and last frame and no longer closing
            // in. Example with `passDistance` 1: 0.8 then 0.8 passes, while 0.9 then 0.8 does not
            // yet.
            if (magnitude <= passDistance && beforeLen <= passDistance && beforeLen <= magnitude)
            {
                // The last waypoint must also be within `endDistance`; other waypoints advance as
                // soon as they are reached.
                if ((!IsLastPath || magnitude < endDistance))
                {
                    NextTarget();
                    // Past the last waypoint the status becomes `Complete` and nothing is applied
                    // this frame.
                    if (GetTarget(out direction, out length) == false)
                    {
                        this.Status = CharacterWalkerStatus.Complete;
                        return;
                    }
                }
            }

            beforeLen = magnitude;

            lastDirection = direction;
            lastDirectionLength = length;
            this.Status = CharacterWalkerStatus.Walk;

            var cuForward = currentRotation * Vector3.forward;

            // force force calculate
            var forceAngle = Vector3.Angle(lastMoveVector, cuForward);
            // 0.011111111 is 1/90, so the factor grows linearly with the angle and is capped at
            // 0.7; for example, 45 degrees gives 0.5.
            forceFactor = Mathf.Clamp(forceAngle * 0.011111111f, 0f, 0.7f);
            if (useForceVelocity && forceFactor > 0)
            {
                // When enabled, the position drifts along the averaged measured velocity, weighted
                // by `forceFactor`.
                currentPosition = currentPosition + forceVelocity.Average() * (forceFactor * Time.deltaTime);
                transform.position = baseLocalToWorld.MultiplyPoint(currentPosition);
            }



            // to angle normal calculate
            var signAngle = Vector3.SignedAngle(cuForward, direction, Vector3.up) * 0.011111111f;
            // `signAngle` is the turn in units of 90 degrees about world up. Its size times
            // `rotateSpeed`, capped at `rotateSpeed`, gives the turn speed. Example with
            // `rotateSpeed` 4: 45 degrees gives 2, and 120 degrees is capped at 4.
            var angleNormal = Mathf.Min(Mathf.Abs(signAngle) * rotateSpeed, rotateSpeed);
            if (signAngle < 0)
                angleNormal *= -1;

            rotateVelocity.Push(angleNormal);



            // normalized
            if (moveSpeed > 0)
            {
                // The factor falls from 1 when facing the waypoint to 0 at 90 degrees or more off,
                // so sharp turns stop forward motion.
                angleFactor = Mathf.Clamp(Mathf.Abs(signAngle), 0f, 1f);
                angleFactor = 1f - angleFactor;

                var calcMoveSpeed = moveSpeed;
                // 속도 줄이는 거
                if (length < (moveVelocity.Average() * cooldownDamper))
                {
                    // Near the waypoint, speed is capped by the remaining length. Example:
                    // `moveSpeed` 6, average 6, damper 0.4 and length 2 give 2, since 2 < 2.4.
                    calcMoveSpeed = Mathf.Min(calcMoveSpeed, length);
                }

                // The floor is applied before `angleFactor`, so the pushed value can still drop
                // below `minMoveSpeed`.
                calcMoveSpeed = Mathf.Max(minMoveSpeed, calcMoveSpeed);
                moveVelocity.Push(calcMoveSpeed * angleFactor);
            }

            ApplyRotation(rotateVelocity.Average());
            // Forward speed gives up the share taken by the force drift.
            ApplyPosition(moveVelocity.Average() * (1f - forceFactor));
            ApplyAnimator();
        }
        else
        {
            // With no waypoint, zeros are pushed so both averages decay; `Idle` is set only when
            // both applied speeds are exactly zero.
            rotateVelocity.Push(0);
            moveVelocity.Push(0);
            ApplyRotation(rotateVelocity.Average());
            ApplyPosition(moveVelocity.Average());
            ApplyAnimator();

            if (lastRotateSpeed + lastMoveSpeed == 0)
            {
                this.Status = CharacterWalkerStatus.Idle;
            }
        }
    }

    void ApplyRotation(float speed)
    {
        lastRotateSpeed = speed;
        // Writes the rotation only with `useRotateDirect`. `AddY` receives speed times 90 times
        // `deltaTime`, undoing the 1/90 scaling used for turn speeds.
        if (speed != 0 && useRotateDirect)
        {
            transform.rotation = baseLocalToWorld.rotation *
                currentRotation.eulerAngles
                .AddY(speed * 90f * Time.deltaTime)
                .ToQuaternion();

        }
    }
    void ApplyPosition(float speed)
    {
        lastMoveSpeed = speed;
        if (speed != 0 && useMoveDirect)
        {
            // Moves along the current facing from `currentPosition` and converts back to world
            // space; only with `useMoveDirect`.
            transform.position = baseLocalToWorld.MultiplyPoint(currentPosition + currentRotation * new Vector3(0, 0, speed * Time.deltaTime));
        }
    }
    void ApplyAnimator()
    {
        if (animator != null)
        {
            var move = lastMoveSpeed;
            // The turn value is scaled by 1/moveSpeed clamped to 0..1, so it is unchanged at move
            // speeds up to 1. At zero move speed the infinity clamps to 1.
            var rotate = lastRotateSpeed * Mathf.Clamp01((1 / lastMoveSpeed));

            animator.SetFloat("move", useMoveAnim ? move : 0);
            animator.SetFloat("rotate", useRotateAnim ? rotate : 0);
        }
    }

    void NextTarget()
    {
        targetIndex++;
    }

    bool GetTarget(out Vector3 direction, out float length)
    {
        // False once the index passes the end of the list, which includes an empty list.
        if (targets.Count > targetIndex)
        {
            direction = targets[targetIndex] - currentPosition;
            length = direction.magnitude;
            // 이전 지점과 현재 지점이 급격하게 휘어져있는 상황이라면,
            // 급격하게 휘어진정도에 따라 distance를 늘인다.
            if (targetIndex + 1 < targets.Count)
            {
                var nextDirection = (targets[targetIndex + 1] - targets[targetIndex]);
                var angle = Vector3.Angle(direction, nextDirection);

                // angle will be 0 ~ 180 degree
                var cornerLength = Mathf.Min(nextDirection.magnitude, moveSpeed - length) *
                    Mathf.Clamp01((1 - (angle / 180)) * (rotateSpeed / lastMoveSpeed));
                // When another waypoint follows, length grows by a corner term. The term is the
                // smaller of the next segment and `moveSpeed` minus length, times straightness
                // times `rotateSpeed`/`lastMoveSpeed`, clamped to 0..1. Negative terms are
                // ignored. Example: `moveSpeed` 6, length 2, next segment 10, straight path and a
                // ratio of at least 1 give +4.
                if (cornerLength > 0)
                {
                    // add to corner distance
                    length += cornerLength;
                }
            }
            return true;
        }
        else
        {
            direction = Vector3.zero;
            length = 0f;
            return false;
        }

    }

    public void AddTarget(Transform pos)
    {
        AddTarget(pos.position);
    }
    public void AddTargets(IList<Transform> poses)
    {
        for (var i = 0; i < poses.Count; i++)
            AddTarget(poses[i]);
    }
    public void AddTargets(IList<Vector3> poses)
    {
        for (var i = 0; i < poses.Count; i++)
            AddTarget(poses[i]);
    }

    public void AddTarget(Vector3 worldPos)
    {
        // Refreshes the base matrices so the conversion uses this frame's root transform.
        InitCurrent();

        var localPos = baseWorldToLocal.MultiplyPoint(worldPos);
        targets.Add(localPos);
    }

    public void ClearTargets()
    {
        targets.Clear();
        // `MaxValue` makes the pass check fail on the first frame after new targets are added.
        beforeLen = float.MaxValue;
        targetIndex = 0;
    }

    #endregion

    #region rotate

    public void AddRotate(float angles)
    {
        // Converts degrees into the 90-degree units that `rotateVelocity` holds, after advancing
        // it to the current time.
        rotateVelocity.Update(Time.time).Push(angles / 90f);
    }

    #endregion

    #region moveDirect

    public void AddMove(float moveSpeed)
    {
        // Pushes a raw move speed after advancing the averager to the current time.
        moveVelocity.Update(Time.time).Push(moveSpeed);
    }

    #endregion

    void OnValidate()
    {
        // All three averagers are created together in `OnEnable`, so checking one covers all of
        // them.
        if (forceVelocity != null)
        {
            forceVelocity.LimitTime = velocityLerpDuration;
            moveVelocity.LimitTime = moveLerpDuration;
            rotateVelocity.LimitTime = rotationLerpDuration;
        }
    }

    void OnDrawGizmos()
    {
        if (!Application.isPlaying) return;

        // Recomputes the matrices and pose directly, outside the frame guard, so the path is drawn
        // in the current root space.
        baseWorldToLocal = baseStation.worldToLocalMatrix;
        baseLocalToWorld = baseStation.localToWorldMatrix;

        currentPosition = baseWorldToLocal.MultiplyPoint(transform.position);
        currentRotation = baseWorldToLocal.rotation * transform.rotation;

        Gizmos.color = Color.red;
        // Lines are drawn in base-local coordinates, matching how the targets are stored.
        Gizmos.matrix = baseLocalToWorld;

        // for debugging-path
        Gizmos.color = Color.green;
        for (int i = 0; i < targets.Count - 1; i++)
        {
            Gizmos.DrawLine(targets[i], targets[i + 1]);
        }
    }


}
