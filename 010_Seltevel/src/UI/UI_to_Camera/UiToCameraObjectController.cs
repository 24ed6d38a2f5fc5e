/*
 * Drives a camera from two-finger gestures made on a UI element. Drag handlers record each
 * pointer's press position, last position and status in TouchData. LateUpdate reads
 * Input.touchCount, starts a gesture once there are two or more touches, backs up the FOV and the
 * target rotation, and locks in one function per gesture. A pinch changes the field of view, and a
 * two-finger slide rotates target horizontally or vertically. Every change is applied relative to
 * the backed-up values, not added up frame by frame. onBegin fires when a function is chosen, and
 * onEnd fires when all touches and the mouse are released.
 */
using AlvoVel;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Seltevel
{
    [DescriptionAttribute("UI를 통해서 특정 카메라의 내부 오브젝트를 컨트롤합니다.")]
    public class UiToCameraObjectController : SMonoBehaviour
    , IBeginDragHandler
    , IEndDragHandler
    , IDragHandler
    {
        const string TAG = nameof(UiToCameraObjectController);
        public enum TouchStatus { Begin, Dragging, End }
        public enum FunctionStatus { None, Scaling, RotateVertical, RotateHorizontal, Move }
        /// <summary>
        /// The per-pointer state written by the drag handlers and read by LateUpdate.
        /// </summary>
        public class TouchData
        {
            public int pointerId;
            public TouchStatus status;
            public Vector2 pressPosition;
            public Vector2 lastPosition;
            public Vector2 delta;
            public float beginTime;
        }

        public float minFov = 15f;
        public float maxFov = 30f;
        public float defFov = 30f;
        public Camera cam;                              //조절할 카메라
        public Transform target;                        //회전 기준 포인트, camera.transform.parent.parent
        public float scaleFactor = 1;
        public float rotateFactor = 1;
        public UnityEvent onBegin;
        public UnityEvent onEnd;

        int minTouchCount = 2;                          // 기능을 사용하기 위한 최초의 터치 갯수
        FunctionStatus function;                        // 기능 유무
        /// <summary>
        /// Entries are never removed; each new pointer id adds one and ends reuse them.
        /// </summary>
        List<TouchData> touches = new List<TouchData>(); // 터치를 관리하기 쉽게 (복수 터치 처리시 순서 보장, 터치 회수 여부등
        TouchStatus status;                             // 터치 상태
        /// <summary>
        /// startFov and startRotation are taken when a gesture begins. Every scale and rotation is
        /// computed from them.
        /// </summary>
        float startFov;                                 // FOV 값 백업
        Quaternion startRotation;                       // 회전 각도 백업

        public float selectChangedScale = 0.05f;
        public float selectChangedMove = 0.01f;

        public bool CanDrag => Input.touchCount >= minTouchCount;

        /// <summary>
        /// Each enable resets the field of view to defFov.
        /// </summary>
        void OnEnable()
        {
            isNoGesture = false;
            cam.fieldOfView = defFov;
        }
        void Start()
        {
            FixScale();
        }

        /// <summary>
        /// Sets the camera's local scale to the reciprocal of this object's parent's world scale. A
        /// parent scale of (2,2,2) gives (0.5,0.5,0.5).
        /// </summary>
        public void FixScale()
        {
            Vector3 scale = base.transform.parent.lossyScale;
            Vector3 fixScaleFactor = new Vector3(1 / scale.x, 1 / scale.y, 1 / scale.z);
            cam.transform.localScale = fixScaleFactor; 
        }
        
        /// <summary>
        /// Returns the touches not yet ended, earliest first, so index 0 is the first finger down.
        /// The list is pooled, and the caller disposes it.
        /// </summary>
        public PList<TouchData> GetAvailableTouches()
        {
            var list = PList.Take<TouchData>();
            foreach (var i in touches)
            {
                if (i.status == TouchStatus.End) continue;
                list.Add(i);
            }
            list.Sort((a, b) =>
            {
                return a.beginTime.CompareTo(b.beginTime);
            });
            return list;
        }



        bool isNoGesture = false;
        void LateUpdate()
        {
            if(isNoGesture)
            {
                if(Input.touchCount == 0)
                {
                    isNoGesture = false;
                }
            }

            if (!CanDrag) // 실제로 터치되지 않았습니다. 끝냅니다.
            {
                // While the mouse button or any touch is still down, the current state is kept.
                if (Input.GetMouseButton(0) || Input.touchCount != 0) return;

                // onEnd fires only on the change into End, not on every idle frame.
                if (status != TouchStatus.End) onEnd?.Invoke();
                status = TouchStatus.End;
                foreach (var i in touches) i.status = TouchStatus.End;


            }
            else
            {
                // Touches revived or begun since the last frame move to Dragging.
                foreach (var t in touches)
                {
                    if (t.status == TouchStatus.Begin) t.status = TouchStatus.Dragging;
                }

                // Coming from End means a new gesture: back up the FOV and rotation, and clear the
                // chosen function.
                if (status == TouchStatus.End)          // 마지막 드래그를 끝낸 상태입니다.
                {
                    status = TouchStatus.Begin;
                    startFov = cam.fieldOfView;
                    startRotation = target.localRotation;
                    function = FunctionStatus.None;
                }

                status = TouchStatus.Dragging;          // 무조건 시작합니다. (pressPosition을 재조정)

                using PList<TouchData> atouches = GetAvailableTouches();
                {
                    // With fewer than two live touches, nothing is applied; the pooled list is
                    // still disposed by the using declaration.
                    if (atouches.Count < minTouchCount) return; ;                         // BRUTE 현재 프로젝트에서는 스케일만 혹은 회전만 가능하게 기획했기 때문에 반대편 번호는 무시
                }
                
                // v1 spans the two fingers at their press positions and v2 at their current
                // positions. center1 and center2 are the midpoints of those spans.
                var v1 = atouches[1].pressPosition - atouches[0].pressPosition;
                var v2 = atouches[1].lastPosition - atouches[0].lastPosition;
                var mag1 = v1.magnitude;
                var mag2 = v2.magnitude;
                var center1 = atouches[0].pressPosition + v1 * 0.5f;
                var center2 = atouches[0].lastPosition + v2 * 0.5f;

                // A ratio below 1 means the fingers moved apart. Press distance 200 and current
                // distance 400 give 0.5, so the target FOV is half of startFov before scaleFactor
                // and clamping.
                var scaling = mag1 / mag2;
                var centeroffset = center2 - center1;
                var offsetMag = centeroffset.magnitude;

                switch (function)
                {
                    // The function is decided once per gesture. Until a threshold is passed, this
                    // branch runs again every frame with the original press positions.
                    default:
                        //function 정해지지 않았습니다. function 을 정합니다.
                        var isHorizontalMove = Mathf.Abs(centeroffset.x) > Mathf.Abs(centeroffset.y);
                        var videoMinSize = Mathf.Min(Screen.width, Screen.height);
                        // Both thresholds are fractions of the shorter screen side. On a 1920x1080
                        // screen, scaling needs a 54-pixel distance change, and rotating needs the
                        // midpoint to move 10.8 pixels. Scaling is checked first, so it wins when
                        // both are met.
                        if (Mathf.Abs(mag1 - mag2) / videoMinSize > selectChangedScale)         // 대략 5.0 * 0.05 => 프로젝트의 기준 스크린은 1920의 1080입니다. s
                        {
                            function = FunctionStatus.Scaling;
                            // When scaling is chosen, target is passed startRotation and 0.1
                            // through twnRotateLocalQ.
                            target.twnRotateLocalQ(startRotation, 0.1f);
                        }
                        else if (offsetMag / videoMinSize > selectChangedMove)
                        {
                            function = isHorizontalMove ? FunctionStatus.RotateHorizontal : FunctionStatus.RotateVertical;
                            // When rotation is chosen, the tween callback writes values into
                            // fieldOfView, from its current value toward startFov.
                            STween.value(cam.fieldOfView, startFov, 0.1f, (v)=>
                            {
                                cam.fieldOfView = v;
                            });
                        }

                        // Press positions move to the current positions so later offsets are
                        // measured from the point of decision. Nothing is applied in the frame the
                        // choice is made.
                        if (function != FunctionStatus.None)              // 백업하고 press 를 현재 마우스 위치로 합니다.
                        {
                            onBegin?.Invoke();
                            foreach (var i in atouches)
                            {
                                i.pressPosition = i.lastPosition;
                            }
                            break;
                        }
                        else return;
                    // Horizontal rotation uses only the x part of the midpoint offset, and
                    // vertical rotation only the y part.
                    case FunctionStatus.RotateHorizontal:
                        RotateHorizontal(centeroffset.x);
                        break;
                    case FunctionStatus.RotateVertical:
                        RotateVertical(centeroffset.y);
                        break;
                    case FunctionStatus.Scaling:
                        Scaling(scaling);
                        break;
                }
            }
        }

        #region action
        /// <summary>
        /// The angle in degrees is the offset divided by the shorter screen side, times
        /// rotateFactor. A 540-pixel slide on a 1080-pixel side with factor 1 gives 0.5 degrees
        /// about x.
        /// </summary>
        void RotateVertical(float v)
        {
            Vector3 velocity = new Vector3(v / Mathf.Min(Screen.width, Screen.height) * rotateFactor, 0);     // BRUTE 값을 잡기 쉬운 옵션 값을 곱함.
            target.localRotation = Quaternion.Euler(velocity) * startRotation;
        }

        void RotateHorizontal(float v)
        {
            // The sign is flipped, so sliding right gives a negative angle about y.
            Vector3 velocity = new Vector3(0, -v / Mathf.Min(Screen.width, Screen.height) * rotateFactor);     // BRUTE 값을 잡기 쉬운 옵션 값을 곱함.
            target.localRotation = Quaternion.Euler(velocity) * startRotation;
        }

        void Scaling(float scaling)
        {
            // The FOV moves toward startFov times the ratio times scaleFactor, by a fraction of 20
            // times deltaTime (about 0.33 at 60 fps). It is then clamped to the range from minFov
            // to maxFov.
            cam.fieldOfView = Mathf.Clamp(Mathf.Lerp(cam.fieldOfView, startFov * scaling * scaleFactor, 20f * Time.deltaTime), minFov, maxFov);
        }
        #endregion

        #region dragHandler
        /// <summary>
        /// Linear search by pointer id; an unknown id gets a new entry with default status Begin.
        /// </summary>
        public TouchData GetTouchDataOrCreate(int pointerId)
        {
            for(int i = 0; i < touches.Count; i++)
            {
                if(touches[i].pointerId == pointerId)
                {
                    return touches[i];
                }
            }

            var td = new TouchData();
            td.pointerId = pointerId;
            touches.Add(td);
            return td;
        }

        /// <summary>
        /// A drag that starts with fewer than two touches is marked End, so GetAvailableTouches
        /// skips it until OnDrag revives it. beginTime orders the fingers.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            if(!CanDrag)
            {
                isNoGesture = true;
            }
            var touch = GetTouchDataOrCreate(eventData.pointerId);
            
            touch.status = (CanDrag) ? TouchStatus.Begin : TouchStatus.End;
            touch.pressPosition = eventData.pressPosition;
            touch.lastPosition = eventData.position;
            touch.beginTime = Time.time;
        }

        public void OnDrag(PointerEventData eventData)
        {
            TouchData touch = GetTouchDataOrCreate(eventData.pointerId);

            // A revived touch keeps the press position recorded in OnBeginDrag.
            if (CanDrag && touch.status == TouchStatus.End) touch.status = TouchStatus.Begin;
            touch.lastPosition = eventData.position;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            var touch = GetTouchDataOrCreate(eventData.pointerId);

            // The entry is only marked ended and stays in touches for reuse by the same pointer
            // id.
            touch.status = TouchStatus.End;
            touch.lastPosition = eventData.position;
        }

        #endregion
    }
}
