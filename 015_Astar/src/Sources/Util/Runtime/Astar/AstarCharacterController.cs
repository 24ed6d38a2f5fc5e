/*
 * Drives a character along an A* path from an AstarAgent toward a target Transform or a fixed
 * TargetPosition. StartWalk starts the ProcessWalk coroutine. Each frame it asks the agent to
 * search, picks the current waypoint, steers around obstacles with sphere casts and moves through
 * MoveInternal. Move and rotate values are smoothed by two time-based averages that can also drive
 * an Animator. ProcessWalk writes per-frame status into tempFlags, and LateUpdate adds gravity
 * collision flags before publishing the result as Flags. Physical motion goes through
 * IWrapCharacterController, which wraps a CustomCharacterController or Unity's
 * CharacterController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace AlvoVel.Astar
{
    [SelectionBase]
    public class AstarCharacterController : SMonoBehaviour
    {
        /// <summary>
        /// Registry of every enabled instance: OnEnable adds to it and OnDisable removes from it.
        /// </summary>
        public static List<AstarCharacterController> all { get; private set; } = new List<AstarCharacterController>();

        [Header("Agent")]
        [SerializeField] private CharacterController characterController;
        /// <summary>
        /// CharacterController가 없을때 필요한 방식이다.
        /// </summary>
        [SerializeField] private CustomCharacterController customCharacterController;
        /// <summary>
        /// When set and active in the hierarchy, its position is copied into TargetPosition on
        /// every loop of ProcessWalk.
        /// </summary>
        [SerializeField] private Transform target;
        /// <summary>
        /// If true, the walk stops as soon as the target is missing or inactive. If false, the walk
        /// keeps heading for the last TargetPosition.
        /// </summary>
        [SerializeField] private bool needTargetTransform = true;
        [SerializeField] private Vector3 targetPosition;
        [SerializeField] private AstarAgent agent;
        [SerializeField] private bool autoWalkOnAwake;
        [SerializeField] private bool useWorldScale;

        [Header("Speed")]
        [SerializeField] private float moveSpeed = 1;
        /// <summary>
        /// Multiplied by the signed yaw error in degrees, so the requested turn rate grows with how
        /// far the character faces away from the waypoint.
        /// </summary>
        [SerializeField] private float rotateSpeed = 180f;
        [SerializeField] private float rotateMoveSpeed = 1f;

        /// <summary>
        /// When true, MoveInternal(float, float) never moves the controller, so forward motion is
        /// expected to come from the Animator.
        /// </summary>
        [SerializeField] private bool useMoveFromAnimation = true;
        /// <summary>
        /// When true, RotateInternal leaves the transform's rotation untouched.
        /// </summary>
        [SerializeField] private bool useRotateFromAnimation;

        [Header("Work")]

        [Tooltip("다음 좌표로 이동하기 위한 거리")]
        [SerializeField] private float pathCollisionRadius = 0.3f;
        /// <summary>
        /// Compared with how far the character moved since the position recorded right after the
        /// last frame yield. A larger move makes the agent force a new search.
        /// </summary>
        [Tooltip("목표 좌표가 변경됨을 체크하기 위한 거리.")]
        [SerializeField] private float searchGoalChangeDistance = 0.001f;
        /// <summary>
        /// ProcessWalk raises this to the controller radius if it is smaller, so the stop distance
        /// is never smaller than the body.
        /// </summary>
        [Tooltip("목표 좌표와 값 이하일때 완료가 된다.")]
        [SerializeField] private float forceStopGoalChangeDistance = 0.5f;

        /// <summary>
        /// Off skips the gravity step in LateUpdate entirely. The other modes choose the vector
        /// returned by GetGravity.
        /// </summary>
        [SerializeField] private GravityMode gravityMode = GravityMode.Global;
        [SerializeField] private Vector3 customGravity = Physics.gravity;

        /// <summary>
        /// Becomes the LimitTime of both move and rotate averages on each OnEnable, setting how
        /// long smoothing takes to follow a new value.
        /// </summary>
        [SerializeField] private float parameterTransitionDuration = 0.4f;

        [Header("CollisionSearch")]
        [SerializeField] private LayerMask collisionSearchLayer = -1;
        [SerializeField] private QueryTriggerInteraction collisionSearchTrigger = QueryTriggerInteraction.Ignore;
        /// <summary>
        /// Length of every avoidance sphere cast, measured from a point one unit above the
        /// character along its up axis.
        /// </summary>
        [SerializeField] private float collisionCheckMaxDistance = 1;
        /// <summary>
        /// Largest turn, in degrees, that ExtendedSphereCast tries on either side before giving up.
        /// </summary>
        [SerializeField] private int collisionCheckMaxAngle = 115;
        /// <summary>
        /// Step between the angles that ExtendedSphereCast tries.
        /// </summary>
        [SerializeField] private float collisionCheckDeltaAngle = 15;
        [SerializeField] private float collisionCheckListRadius = 0.5f;

        [Header("Animation")]
        [SerializeField] private bool useAnimator;
        [SerializeField] private Animator animator;

        /// <summary>
        /// Set by PauseWalk. ProcessWalk keeps running but skips its body while this is true.
        /// </summary>
        private bool isPause = false;
        private bool isWalking = false;
        /// <summary>
        /// Recorded obstacles, each with a position, radius, steering direction and timestamp.
        /// ListPop drops entries older than three seconds.
        /// </summary>
        private List<CollisionBlock> collisionBlockList;


        /// <summary>
        /// Raised when the walk advances to a new path cell and the cell after it has a valid grid
        /// link.
        /// </summary>
        public event DelegateWalkTo onWalkTo;

        public float MoveSpeed { get => moveSpeed; set => moveSpeed = value; }
        public float RotateSpeed { get => rotateSpeed; set => rotateSpeed = value; }
        public float RotateMoveSpeed { get => rotateMoveSpeed; set => rotateMoveSpeed = value; }
        /// <summary>
        /// Assigning a different transform clears both flag fields and IsSearchedTarget, so stale
        /// Searched or Complete state is not reported for the new target.
        /// </summary>
        public Transform Target
        {
            get => target;
            set
            {
                if (target != value)
                {
                    target = value;
                    Flags = tempFlags = AstarFlags.None;
                    IsSearchedTarget = false;
                }
            }
        }
        public Vector3 TargetPosition { get => targetPosition; set => targetPosition = value; }
        public bool IsWalking { get => isWalking; set => isWalking = value; }
        public AstarFlags Flags { get; set; }
        /// <summary>
        /// True while the walk coroutine handle is held. ProcessWalk also uses it as its loop
        /// condition.
        /// </summary>
        public bool IsWorking => processWalk != null;
        public bool IsSearchedTarget { get; set; }
        public bool IsSearched => (Flags & AstarFlags.Searched) != 0;
        public bool IsComplete => (Flags & AstarFlags.Complete) != 0;

        public IWrapCharacterController Controller { get => controller; set => controller = value; }
        public AstarAgent Agent { get => agent; set => agent = value; }
        public float ForceStopGoalChangeDistance { get => forceStopGoalChangeDistance; set => forceStopGoalChangeDistance = value; }
        public Animator Animator => animator;
        public List<CollisionBlock> CollisionBlockList { get => collisionBlockList; set => collisionBlockList = value; }

        private void OnEnable()
        {
            // The averages, block list and controller wrapper are built only while no controller
            // exists. The custom controller wins when both are assigned.
            if (controller == null)
            {
                moveAvg = new TimebaseAverageCalcFloat(200, 1);
                rotateAvg = new TimebaseAverageCalcFloat(200, 1);
                CollisionBlockList = new List<CollisionBlock>();

                if (customCharacterController) controller = new WrapCustomCharacterController(customCharacterController);
                else if (characterController) controller = new WrapUnityCharacterController(characterController);
            }

            if (controller != null) controller.enabled = true;

            // Re-applied on every enable so changes to the transition duration take effect. Both
            // averages are then cleared so no motion carries over from before.
            moveAvg.LimitTime = parameterTransitionDuration;
            rotateAvg.LimitTime = parameterTransitionDuration;

            rotateAvg.Clear();
            moveAvg.Clear();
            all.Add(this);

            if (autoWalkOnAwake) StartWalk();

            // Starts the expiry loop for CollisionBlockList. Unity stops it when the component is
            // disabled, and it is started again here.
            StartCoroutine(ListPop());
        }

        /// <summary>
        /// Once per second, removes blocks whose time is more than three seconds older than
        /// Time.time.
        /// </summary>
        IEnumerator ListPop()
        {
            while (true)
            {
                if (CollisionBlockList.Count > 0)
                {
                    for (int i = 0; i < CollisionBlockList.Count; i++)
                    {
                        if ((Time.time - CollisionBlockList[i].time) > 3)
                        {
                            CollisionBlockList.Pop(i);
                        }
                    }
                }

                yield return new WaitForSeconds(1);
            }
        }

        /// <summary>
        /// StopWalk clears the pause first, so a later enable begins a new walk rather than
        /// resuming a paused one.
        /// </summary>
        private void OnDisable()
        {
            isPause = false;

            StopWalk();

            all.Remove(this);

            if (controller != null) controller.enabled = false;
        }

        /// <summary>
        /// Runs after the walk coroutine has resumed in this frame. The status it wrote into
        /// tempFlags is merged with gravity results here and published as Flags.
        /// </summary>
        private void LateUpdate()
        {

            if (gravityMode != GravityMode.Off)
            {
                // Unity's CollisionFlags values Sides, Above and Below equal 1, 2 and 4, which
                // match the first AstarFlags members, so the cast keeps them.
                tempFlags |= (AstarFlags)controller.Gravity(GetGravity() * Time.deltaTime);
            }

            // Keeps the character from going below local height zero, and reports that clamp as
            // ground contact.
            if ((transform.localPosition.y) < 0)
            {
                transform.localPosition = transform.localPosition.SetY(0);
                tempFlags |= AstarFlags.Below;
            }

            Flags = tempFlags;
        }

        private void OnSearchSuccess(AstarAgent agent)
        {

        }

        private void OnSearchFailed(AstarAgent agent)
        {

        }

        /// <summary>
        /// Resumes a paused walk. Otherwise it starts the coroutine only if none is running, so
        /// repeated calls do not stack walks or listeners.
        /// </summary>
        [Button]
        public void StartWalk()
        {
            if (isPause)
            {
                ResumeWalk();
            }
            else if (!IsWorking)
            {
                agent.onSuccess.AddListener(OnSearchSuccess);
                agent.onFailed.AddListener(OnSearchFailed);

                processWalk = StartCoroutine(ProcessWalk());
            }

            IsWalking = true;
        }

        /// <summary>
        /// Ends the coroutine, unhooks the listeners added by StartWalk and stops the agent's
        /// search. Flags are cleared only when the coroutine is running.
        /// </summary>
        [Button]
        public void StopWalk()
        {
            isPause = false;

            if (IsWorking)
            {
                agent.onSuccess.RemoveListener(OnSearchSuccess);
                agent.onFailed.RemoveListener(OnSearchFailed);

                TryStopCoroutine(ref processWalk);
                agent.StopSearch();
            }

            Flags = tempFlags = AstarFlags.None;
            IsWalking = false;
        }

        /// <summary>
        /// Only sets state. ProcessWalk checks the pause each frame and idles without moving.
        /// </summary>
        [Button]
        public void PauseWalk()
        {
            isPause = true;
            IsWalking = false;
        }

        [Button]
        public void ResumeWalk()
        {
            isPause = false;
            IsWalking = true;
        }

        Coroutine processWalk;
        TimebaseAverageCalcFloat moveAvg;
        TimebaseAverageCalcFloat rotateAvg;
        IWrapCharacterController controller;
        /// <summary>
        /// Status collected during the current frame. ProcessWalk resets it each loop, and
        /// LateUpdate copies it into Flags.
        /// </summary>
        AstarFlags tempFlags;

        /// <summary>
        /// Per-frame walk loop. It tracks the agent's PathVersion to notice new paths, walks
        /// pathIndex along agent.Path and falls back to moving straight at TargetPosition when no
        /// search has succeeded.
        /// </summary>
        IEnumerator ProcessWalk()
        {
            int pathVersion = 0;
            int pathIndex = 0;
            float minDiff = float.PositiveInfinity;
            bool complete = false;
            bool nextIndex = false;
            Vector3 beforeMyPosition = transform.position;
            Transform beforeTarget = null;

            IsSearchedTarget = false;

            // StartCoroutine runs the body up to its first yield before returning. Without this
            // yield, processWalk would still be null and the loop below would exit at once.
            yield return null;

            bool isFirst = true;

            if (controller.radius > forceStopGoalChangeDistance) forceStopGoalChangeDistance = controller.radius;

            while (IsWorking)
            {
                if (isPause)
                {
                    yield return null;
                    continue;
                }

                bool forceSearch = false;

                if (target && target.gameObject.activeInHierarchy)
                {
                    // On the first pass beforeTarget is null, so an active target always forces a
                    // fresh search once.
                    forceSearch = target != beforeTarget;

                    TargetPosition = target.position;
                    beforeTarget = target;

                    if (forceSearch)
                    {
                        IsSearchedTarget = false;
                        isFirst = true;
                        pathVersion = agent.PathVersion;
                    }
                }
                else if (needTargetTransform)
                {
                    // StopWalk stops this coroutine. The yield break ends it here as well, in case
                    // execution has not yet left the body.
                    StopWalk();
                    yield break;
                }

                tempFlags = AstarFlags.None;

                if (isFirst)
                {
                    isFirst = false;

                    pathVersion = agent.PathVersion;
                    // Keeps requesting a search every frame until the agent produces a new path
                    // version, or its last searched position is within one map unit of the target.
                    while (pathVersion == agent.PathVersion && Vector3.Distance(TargetPosition, agent.LastSearchedPosition) >= agent.Map.UnitFactor)
                    {
                        agent.StartSearch(TargetPosition, true, forceSearch);
                        yield return null;
                    }
                }

                AstarProfiler.Begin();

                // Called on every loop iteration. The forceSearch argument is true only on a frame
                // where the target transform changed.
                agent.StartSearch(TargetPosition, true, forceSearch);

                if (agent.IsSuccess)
                {
                    IsSearchedTarget = true;

                    tempFlags |= AstarFlags.Searched;

                    if (Vector3.Distance(transform.position, beforeMyPosition) > searchGoalChangeDistance)
                    {
                        agent.ForceSearch();
                    }

                    // A new path version restarts waypoint tracking at index zero. Incremental
                    // searches may choose a better starting point below.
                    if (pathVersion != agent.PathVersion)
                    {
                        nextIndex = true;
                        complete = false;
                        pathIndex = 0;

                        pathVersion = agent.PathVersion;

                        if (agent.IncrementSearch)
                        {
                            using (PList<int> indices = PList.Take<int>())
                            {
                                // Collects passable path points from index 1. A blocked point ends
                                // the scan only after index 10, so early blocked points are
                                // skipped instead.
                                for (int i = 1; i < agent.Path.Count; i++)
                                {
                                    if (IsPass(agent.Path[i], false))
                                    {
                                        indices.Add(i);
                                    }
                                    else if (i > 10) break;
                                }

                                Vector3 mPos = agent.LocalMyPosition;
                                Quaternion mRot = agent.LocalMyRotation;
                                Vector3 mDir = (mRot * Vector3.forward);

                                // Widens the view cone from 30 to 180 degrees until some collected
                                // point lies inside it, preferring points ahead of the character.
                                pathIndex = Search(indices, mPos, mDir, 30);
                                if (pathIndex == -1) pathIndex = Search(indices, mPos, mDir, 60);
                                if (pathIndex == -1) pathIndex = Search(indices, mPos, mDir, 90);
                                if (pathIndex == -1) pathIndex = Search(indices, mPos, mDir, 180);

                                // Steps back one index because the nextIndex block increments
                                // pathIndex before using it. If Search picked 5, this stores 4 and
                                // the walk targets 5. If every cone failed (-1), Max gives 0 and
                                // the walk targets 1.
                                pathIndex = Mathf.Max(0, pathIndex - 1);
                            }
                        }
                    }

                    if (nextIndex)
                    {
                        try
                        {
                            nextIndex = false;
                            // Advances to the next waypoint. bef is the cell just passed, and
                            // befPos falls back to the current position when there is no earlier
                            // path point.
                            pathIndex++;
                            AstarCell bef = agent.PathCell.TryGet(pathIndex - 1);
                            AstarCell next = agent.PathCell[pathIndex];
                            if (pathIndex + 1 < agent.PathCell.Count)
                            {
                                AstarCell future = agent.PathCell[pathIndex + 1];
                                // The event fires only when a cell exists beyond the new one and
                                // the grid has a valid link at that cell's position.
                                if (agent.Grid.FindLink(future.Position).IsValid())
                                {
                                    onWalkTo?.Invoke(this, bef, agent.Path.TryGet(pathIndex - 1, transform.position), next, agent.Path[pathIndex]);
                                }
                            }
                        }
                        catch (Exception e)
                        {

                        }
                    }

                    // pathIndex beyond the path, including int.MaxValue set on arrival, falls
                    // through to the idle and complete branch.
                    if (pathIndex < agent.Path.Count)
                    {
                        Vector3 tPos = agent.GetWorldPosition(agent.Path[pathIndex]);
                        Vector3 mPos = transform.position;

                        Vector3 dir = (tPos - mPos);
                        float posDiff = dir.magnitude;

                        CalculateCollisionDirection(mPos, ref dir);

                        // Smallest waypoint distance seen so far. Once a waypoint is close, a
                        // distance that grows past this value means the character has passed it.
                        minDiff = Mathf.Min(minDiff, posDiff);

                        // Arrival on the last waypoint: the index is pushed past the path and the
                        // distance zeroed, so no movement is requested this frame.
                        if (pathIndex + 1 == agent.Path.Count && posDiff < forceStopGoalChangeDistance)
                        {
                            pathIndex = int.MaxValue;
                            posDiff = 0;
                            tempFlags |= AstarFlags.Complete;
                        }
                        else if (complete && posDiff > minDiff)
                        {
                            // The character was close to this waypoint and is now moving away,
                            // e.g. distances 0.25, 0.18, then 0.21, so the walk advances.
                            nextIndex = true;
                            complete = false;
                        }
                        else if (posDiff < pathCollisionRadius)
                        {
                            // Within pathCollisionRadius, a distance below the controller's
                            // minimum move advances at once. Otherwise the waypoint is marked
                            // close and approached until the distance starts growing.
                            if (posDiff < controller.minMoveDistance)
                            {
                                nextIndex = true;
                                complete = false;
                            }
                            else
                            {
                                complete = true;
                            }
                        }

                        // Passing posDiff as the move limit keeps a frame's step from carrying the
                        // character past the waypoint.
                        if (posDiff >= controller.minMoveDistance)
                        {
                            MoveInternal(dir, posDiff, out beforeMyPosition);
                        }
                        else
                        {
                            if (useAnimator) Idle();
                        }
                    }
                    else
                    {
                        if (useAnimator) Idle();
                        tempFlags |= AstarFlags.Complete;
                    }
                }
                else
                {
                    // Without a successful search, the character stops near the target transform.
                    // Otherwise it heads straight for TargetPosition, still steering around
                    // obstacles.
                    if (IsTargetComplete())
                    {
                        if (useAnimator) Idle();
                        tempFlags |= AstarFlags.Complete;
                    }
                    else
                    {
                        Vector3 mPos = transform.position;

                        Vector3 dir = TargetPosition - mPos;
                        CalculateCollisionDirection(mPos, ref dir);

                        MoveInternal(dir, dir.magnitude, out beforeMyPosition);
                    }
                }

                AstarProfiler.End();

                yield return null;

                // Recorded after the yield so the next loop's search-change check measures
                // movement from this point.
                beforeMyPosition = transform.position;

                // Returns the path index with the lowest score tDist * (70 + tAngle) among points
                // strictly inside minAngle, or -1. A point 2 units away at 10° scores 160, and 1
                // unit away at 50° scores 120, so within a 60° cone the nearer point wins.
                int Search(List<int> indices, Vector3 mPos, Vector3 mDir, float minAngle)
                {
                    int searched = -1;
                    float searchDiff = float.MaxValue;
                    for (int i = 0; i < indices.Count; i++)
                    {
                        Vector3 tPos = agent.Map.WorldToLocalPosition(agent.Path[indices[i]]);
                        Vector3 tDir = (tPos - mPos);

                        float tDist = tDir.magnitude;
                        float tAngle = Vector3.Angle(mDir, tDir);

                        if (tAngle < minAngle)
                        {
                            float sum = tDist * 70 + tAngle * tDist;
                            if (sum < searchDiff)
                            {
                                searchDiff = sum;
                                searched = i;
                            }
                        }
                    }

                    if (searched == -1)
                    {
                        return -1;
                    }
                    else
                    {
                        return indices[searched];
                    }
                }
            }

            // Reached when the loop ends because the coroutine handle was released.
            StopWalk();
        }

        /// <summary>
        /// Public way to steer and move toward a direction using the same smoothing and animator
        /// output as the walk.
        /// </summary>
        public void MoveTo(Vector3 dir, float moveMax = float.MaxValue)
        {
            MoveInternal(dir, moveMax, out _);
        }

        /// <summary>
        /// Turns a world direction into a yaw error and a speed. The out value is the position
        /// after the move.
        /// </summary>
        Vector3 MoveInternal(Vector3 dir, float posDiff, out Vector3 beforePosition)
        {
            Quaternion rot = Quaternion.LookRotation(dir, transform.up);

            float tAngle = rot.eulerAngles.y;
            float mAngle = transform.eulerAngles.y;

            float deltaAngle = Mathf.DeltaAngle(mAngle, tAngle);

            // Forward speed factor: 1 when facing the direction, 0.5 at 45°, 0 at 90° or more, so
            // the character turns in place before moving.
            float spx = ((90 - Mathf.Clamp(Mathf.Abs(deltaAngle), 0, 90)) / 90f);

            MoveAndRotate(spx * moveSpeed, deltaAngle * RotateSpeed, posDiff);
            beforePosition = transform.position;

            return beforePosition;
        }

        public void Rotate(float rotate) => MoveAndRotate(0, rotate);
        public void Move(float move, float moveMax = float.MaxValue) => MoveAndRotate(move, 0, moveMax);
        public void Idle() => MoveAndRotate(0, 0);

        /// <summary>
        /// Pushes the raw values into the time-based averages and applies the averaged values, so
        /// sudden changes ramp in over the averaging window.
        /// </summary>
        void MoveAndRotate(float move, float rotate, float moveMax = float.MaxValue)
        {
            moveAvg.Update(Time.time).Push(move);
            rotateAvg.Update(Time.time).Push(rotate);

            // Rotations whose raw size is below 1 scale down the average, so the turn fades toward
            // zero. For example, a raw value of 0.4 keeps 40% of the averaged rotation.
            float clampAbs = Mathf.Clamp(Mathf.Abs(rotate), 0, 1);

            move = moveAvg.Average();
            rotate = rotateAvg.Average() * clampAbs;

            if (useAnimator)
            {
                // Animator parameters: status 0 when both averages are exactly zero and 1
                // otherwise, rotate divided by 90, and move as averaged.
                animator.SetInteger("status", (move == 0 && rotate == 0) ? 0 : 1);
                animator.SetFloat("rotate", rotate / 90f);
                animator.SetFloat("move", move);
            }

            RotateInternal(rotate);
            MoveInternal(move, moveMax);
        }

        public void ClearMoveRotateAnimateValues()
        {
            moveAvg.Clear();
            rotateAvg.Clear();
        }

        public void ZeroMoveRotateAnimateValues()
        {
            moveAvg.Update(Time.time).Clear();
            rotateAvg.Update(Time.time).Clear();
        }

        public void PushZeroMoveRotateAnimateValues()
        {
            moveAvg.Update(Time.time).Push(0);
            rotateAvg.Update(Time.time).Push(0);
        }

        /// <summary>
        /// rotate is treated as degrees per second around the local Y axis.
        /// </summary>
        void RotateInternal(float rotate)
        {
            if (!useRotateFromAnimation)
            {
                transform.localRotation *= Quaternion.Euler(0, rotate * Time.deltaTime, 0);
            }
        }

        /// <summary>
        /// Moves along the current forward axis. The step is clamped to the range 0 to moveMax, so
        /// a negative speed produces no motion.
        /// </summary>
        void MoveInternal(float move, float moveMax)
        {
            if (!useMoveFromAnimation && move != 0)
            {
                Vector3 dir = (transform.rotation * Vector3.forward);
                controller.Move(dir * Mathf.Clamp(Time.deltaTime * move, 0, moveMax));
            }
        }

        /// <summary>
        /// Local modes rotate the vector by the map's transform, so gravity follows a tilted map.
        /// Global and any unmatched mode use Physics.gravity.
        /// </summary>
        public Vector3 GetGravity()
        {
            switch (gravityMode)
            {
                case GravityMode.Local:
                    return agent.Map.transform.rotation * Physics.gravity;
                case GravityMode.CustomGlobal:
                    return customGravity;
                case GravityMode.CustomLocal:
                    return agent.Map.transform.rotation * customGravity;
            }

            return Physics.gravity;
        }

        public bool IsPass(Vector3 position, bool buildGrid)
        {
            return agent.IsPass(position, buildGrid);
        }

        public bool IsSeeThrough(Vector3 position, bool buildGrid)
        {
            return agent.IsSeeThrough(position, buildGrid);
        }

        #region Custom Navigation

        /// <summary>
        /// Hit buffers shared by every instance. A cast keeps at most 32 hits.
        /// </summary>
        static RaycastHit[] results = new RaycastHit[32];
        static RaycastHit[] leftHits = new RaycastHit[32];
        static RaycastHit[] rightHits = new RaycastHit[32];

        /// <summary>
        /// Obstacle record used by IsCollisionInList and CheckPositionInLastOfList. The time field
        /// drives expiry in ListPop.
        /// </summary>
        [Serializable]
        public class CollisionBlock
        {
            public Vector3 pos;
            public Vector3 dir;
            public float radius;
            public float time;
        }

        /// <summary>
        /// Replaces the desired direction with an unblocked one when the straight sphere cast hits
        /// something. A short white debug ray shows the result.
        /// </summary>
        private void CalculateCollisionDirection(Vector3 mPos, ref Vector3 tDir)
        {
            tDir = Temp_SphereCast(mPos, tDir);
            Debug.DrawRay(mPos, tDir, Color.white, 0.01f);
        }

        private Vector3 Temp_SphereCast(Vector3 mPos, Vector3 tDir)
        {
            // Raises the cast origin one unit along the character's up axis.
            Vector3 fixPos = (mPos + transform.rotation * new Vector3(0, 1, 0));
            Ray ray = new Ray(fixPos, tDir.normalized);

            int length = Physics.SphereCastNonAlloc(ray, Controller.radiusWithoutSkin, results, collisionCheckMaxDistance, collisionSearchLayer, collisionSearchTrigger);
            bool blocked = false;
            if (length > 0)
            {
                for (int i = 0; i < length; i++)
                {
                    // Hits on this object's own GameObject are ignored. Any other hit counts as
                    // blocked.
                    if (results[i].collider.gameObject != gameObject)
                    {
                        blocked = true;
                        break;
                    }
                }
            }

            // When clear, the direction is returned unchanged, including its length.
            if (!blocked) return tDir;

            return ExtendedSphereCast(fixPos, tDir, collisionCheckDeltaAngle);
        }

        /// <summary>
        /// Rotates the direction about the character's up axis and casts along it. result always
        /// receives the rotated direction, and the return value says whether it was clear.
        /// </summary>
        private bool ExtendedSphereCastDeltaAngle(Vector3 mPos, Vector3 tDir, float angle, out Vector3 result)
        {
            Quaternion rot = Quaternion.AngleAxis(angle, transform.up);
            Vector3 dir = rot * tDir;

            Ray ray = new Ray(mPos, dir.normalized);
            bool blocked = false;
            int length = Physics.SphereCastNonAlloc(ray, Controller.radiusWithoutSkin, results, collisionCheckMaxDistance, collisionSearchLayer, collisionSearchTrigger);
            for (int i = 0; i < length; i++)
            {
                if (results[i].transform.gameObject != gameObject)
                {
                    blocked = true;
                }
            }

            // A rotation keeps the length of the original direction.
            result = dir;
            if (!blocked)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries angles in alternating steps, for example +15, -15, +30, -30, with positive angles
        /// tried first. A positive angle about up turns toward the character's right.
        /// </summary>
        private Vector3 ExtendedSphereCast(Vector3 mPos, Vector3 tDir, float deltaAngle)
        {
            float angle = deltaAngle;
            Vector3 result = tDir;

            // The limit is checked before the angle is raised. With defaults 15 and 115, angles up
            // to 120 are tried.
            for (int i = 1; angle <= collisionCheckMaxAngle; i++)
            {
                angle = deltaAngle * i;
                if (ExtendedSphereCastDeltaAngle(mPos, tDir, angle, out result))
                {
                    return result;
                }

                if (ExtendedSphereCastDeltaAngle(mPos, tDir, -angle, out result))
                {
                    return result;
                }
                else
                {
                    // When no angle is clear, the last positive rotation tried is returned.
                    result = Quaternion.AngleAxis(angle, transform.up) * tDir;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the steering direction stored in the first block that the ray test reports as
        /// hit.
        /// </summary>
        private bool IsCollisionInList(Vector3 pos, Vector3 tDir, float radius, out Vector3 dirAtFindList)
        {
            dirAtFindList = Vector3.zero;
            for (int i = 0; i < CollisionBlockList.Count; i++)
            {
                if (CollisionRayForKevin(pos, CollisionBlockList[i].pos, tDir, radius, CollisionBlockList[i].radius))
                {
                    dirAtFindList = CollisionBlockList[i].dir;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the two spheres overlap, or when a point along dir, as far as pos2 is from
        /// pos1, lies within both radii of pos2.
        /// </summary>
        private bool CollisionRayForKevin(Vector3 pos1, Vector3 pos2, Vector3 dir, float radius1, float radius2)
        {
            float dist = (pos2 - pos1).magnitude;

            if (dist <= radius1 + radius2)
            {
                return true;
            }
            else
            {
                // Example: pos1 at the origin, pos2 at (3,0,0) and radii 0.5 each. Along +X the
                // end point lands on pos2 and hits. Along (1,0,1) it lands about 2.3 away and
                // misses.
                Vector3 simpleEnd = pos1 + (dir.normalized * dist);

                if ((simpleEnd - pos2).magnitude <= radius1 + radius2)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Tests only the most recently added block: true if pos is inside its radius.
        /// </summary>
        private bool CheckPositionInLastOfList(Vector3 pos)
        {
            if (CollisionBlockList.Count == 0) return false;
            CollisionBlock lastBlock = CollisionBlockList[CollisionBlockList.Count - 1];
            Vector3 lastPos = lastBlock.pos;
            float lastRadius = lastBlock.radius;

            if ((lastPos - pos).magnitude <= lastRadius) return true;
            return false;
        }
        #endregion

        /// <summary>
        /// False without a target transform, so walks driven only by TargetPosition never complete
        /// through this check.
        /// </summary>
        public bool IsTargetComplete()
        {
            if (!target) return false;

            return (target.position - transform.position).magnitude < forceStopGoalChangeDistance;
        }

        private class WrapUnityCharacterController : IWrapCharacterController
        {
            private CharacterController con;
            public WrapUnityCharacterController(CharacterController con) => this.con = con;

            public bool enabled { get => con.enabled; set => con.enabled = value; }
            public float radius => con.radius;
            public float height => con.height;
            /// <summary>
            /// Subtracts half the skin width. For example, radius 0.5 and skin 0.08 give 0.46,
            /// which is the radius used by the avoidance casts.
            /// </summary>
            public float radiusWithoutSkin => con.radius - con.skinWidth * .5f;
            public float minMoveDistance => con.minMoveDistance;

            public CollisionFlags Move(Vector3 motion) => con.Move(motion);
            /// <summary>
            /// Unity's controller has no separate gravity call, so gravity goes through Move.
            /// </summary>
            public CollisionFlags Gravity(Vector3 motion) => con.Move(motion);
        }

        private class WrapCustomCharacterController : IWrapCharacterController
        {
            private CustomCharacterController con;
            public WrapCustomCharacterController(CustomCharacterController con) => this.con = con;

            public bool enabled { get => con.enabled; set => con.enabled = value; }
            public float radius => con.radius;
            public float radiusWithoutSkin => con.radiusWithoutSkin;
            public float height => con.height;
            public float minMoveDistance => con.minMoveDistance;

            public CollisionFlags Move(Vector3 motion) => con.Move(motion);
            public CollisionFlags Gravity(Vector3 motion) => con.Gravity(motion);

        }

        /// <summary>
        /// Bit flags combined with OR into tempFlags.
        /// </summary>
        [Flags]
        public enum AstarFlags
        {
            None = 0,
            /// <summary>
            /// Sides, Above and Below carry contact results from the gravity move.
            /// </summary>
            Sides = 1,
            Above = 2,
            Below = 4,
            /// <summary>
            /// Searched means the agent's search succeeded this frame. Complete means the
            /// destination was reached.
            /// </summary>
            Searched = 8,
            Complete = 16,
        }

        /// <summary>
        /// Receives the controller, the cell just left with its position, and the next cell with
        /// its position.
        /// </summary>
        public delegate void DelegateWalkTo(AstarCharacterController con, AstarCell bef, Vector3 befPos, AstarCell next, Vector3 nextPos);

        public enum GravityMode
        {
            Off,
            Global,
            Local,
            CustomGlobal,
            CustomLocal,
        }

        /// <summary>
        /// Common surface over both controller kinds, so the walker can move, apply gravity and
        /// read sizes without knowing which one is present.
        /// </summary>
        public interface IWrapCharacterController
        {
            bool enabled { get; set; }
            float radius { get; }
            float height { get; }
            float minMoveDistance { get; }
            float radiusWithoutSkin { get; }

            CollisionFlags Move(Vector3 vector3);
            CollisionFlags Gravity(Vector3 vector3);
        }
    }
}
