/*
 * Walks an item across the map one grid cell at a time toward the target set by MoveTo. Moving
 * runs for the object's lifetime: it pauses while the stage loads and rebuilds its state once
 * loading ends. Each step aims at the neighbouring cell toward the target and tests the move with
 * the character controller. For the current avatar it also sends a move packet. The object is then
 * slid there over distance / moveSpeed seconds, and the step ends by writing item.Pos.
 */
using System.Collections;
using AlvoVel;
using Seltevel.NetPack;
using MIDERIX;
using UniRx;
using UnityEngine;
using UnityEngine.Networking;

namespace Seltevel
{
    public class ItemMoveBehaviour : ItemBehaviour
    {
        private const string TAG = nameof(ItemMoveBehaviour);

        public float moveSpeed = 1f;
        public float animSpeedFactor = 1f;

        // 内部的に使っているアニメーター
        private Animator anim;

        private SimmulatableCharacterController cc;

        // 目指す位置取り
        private Vector3Int tPosS;

        // 押し続けた時の移動
        bool isPress;

        // 移動中か
        bool isMoving;

        protected override void Awake()
        {
            base.Awake();
        }

        public override void AwakeAfter()
        {
            anim = GetComponent<Animator>();
            // Unlike the base, nothing ties the transform to item.Pos; position flows the other
            // way, from the controller into item.Pos.
            cc = gameObject.GetComponentOrAdd<SimmulatableCharacterController>();
            cc.raycastMask = StageController.main.moveRaycastMask;
            var size = item.Size.Value;
            // The radius is half of size.x + size.y in world units, at least 0.01. The height is
            // size.y in world units, at least 0.5. The center sits at half height, so the capsule
            // stands on the pivot.
            cc.radius = Mathf.Max(0.01f,(size.x + size.y) * 0.5f * ItemManager.ServerToWorldUnitFactor);
            cc.height = Mathf.Max(0.5f, size.y * ItemManager.ServerToWorldUnitFactor);
            cc.center = new Vector3(0,cc.height * 0.5f,0);
            cc.stepOffset = 0.1f;
            StartCoroutine(Moving());
        }

        /// <summary>
        /// 移動指示
        /// </summary>
        /// <param name="target"></param>
        /// <param name="press"></param>
        /// <param name="showUI">UIを出すかどうか</param>
        public void MoveTo(Vector3Int target, bool press , bool showUI)
        {
            tPosS = target;
            isPress = press;
            isMoving = true;

            if (press && showUI)
            {
                StageController.main.TouchEffect(target);
            }
        }

        /// <summary>
        /// 移動指示停止
        /// </summary>
        public void MoveStop()
        {
            isPress = false;
            isMoving = false;
        }

        private IEnumerator Moving()
        {
            while (true)
            {
                yield return null;
                // After loading ends, state is rebuilt from the current transform, and any earlier
                // MoveTo is dropped.
                if(StageManager.main.IsLoading)continue;

                var elapsedTime = 0f;
                var mPos = transform.position;
                var mPosS = ItemManager.WorldToServerPosition(mPos);
                var ePos = mPos;
                var ePosS = mPosS;
                tPosS = mPosS;
                isPress = false;
                isMoving = false;

                while (!StageManager.main.IsLoading)
                {
                    // AvatarItemの場合のみサーバに送りたい
                    bool isSendDestination = item == ItemManager.main.CurrentAvatar;
                    cc.useMoveSimmulation = isSendDestination;
                    
                    // 停止中
                    if (!isMoving)
                    {
                        anim.SetInteger("Action", 0);
                        elapsedTime = 0f;
                        cc.Move(Vector3.zero);
                        yield return null;
                        continue;
                    }
                    else
                    {
                        // 次の位置情報からまずは進行方向のイジる
                        var heading = CalcHeading(mPosS, tPosS);
                        transform.eulerAngles = heading.ToEulerAngles();
                        var clampHeading = heading.ToClampHeading();
                        var tDir = clampHeading.ToDirection().ToV3RoundInt();
                        var targetPos = ItemManager.ServerToWorldPosition(mPosS + tDir);

                        // | 移動体験
                        var toTarget = targetPos - mPos;
                        var canMove = cc.Simmulate(toTarget,out ePos);
                        // A move that would end below y 0 while grounded counts as blocked, and a
                        // blocked move keeps the current position as its end.
                        if (cc.IsGround && ePos.y < 0){
                            canMove = false;
                        }
                        if (canMove)
                        {
                            ePosS = ItemManager.WorldToServerPosition(ePos);
                        }
                        else
                        {
                            ePos = mPos;
                            ePosS = mPosS;
                        }
                        
                        // | 他クライアント移動体験
                        if (isSendDestination)
                        {
                            StageManager.main.Send(C_MovePacket.Take(item.Id, mPosS, ePosS,heading));
                        }

                        // | アニメーション再生
                        var startTime = elapsedTime;
                        // For example, 1 world unit at moveSpeed 2 takes 0.5 s.
                        var duration = Vector3.Distance(mPos, targetPos) / moveSpeed;
                        anim.speed = moveSpeed * animSpeedFactor;
                        anim.SetInteger("Action", 1);

                        while (!StageManager.main.IsLoading)
                        {
                            // Each frame moves by the gap between the interpolated point and the
                            // current position, with Y zeroed; the loop ends after the frame in
                            // which t reaches 1.
                            var t = Mathf.Clamp01(startTime / duration);

                            var nowPos = this.transform.position;
                            var delta = Vector3.Lerp(mPos, ePos, t) - nowPos;

                            cc.Move(delta.ResetY());

                            if (!(t < 1f)) break;
                            yield return null;
                            startTime += Time.deltaTime;
                        }

                        // Time past the end of a step carries into the next one: reaching 0.52 s
                        // on a 0.5 s step starts the next step at 0.02 s.
                        elapsedTime = startTime - duration;
                    }

                    // 現在位置のようする
                    var nPos = this.transform.position;
                    var nPosS = ItemManager.WorldToServerPosition(nPos);

                    if (isMoving)
                    {
                        // 現在位置がほぼ変わっていない
                        if (!isPress && mPos.x == nPos.x && mPos.z == nPos.z)
                        {
                            isMoving = false;
                        }

                        // 目標位置にたどり着いたか
                        if (nPosS.x == tPosS.x && nPosS.z == tPosS.z)
                        {
                            isMoving = false;
                        }
                        
                        item.Pos.Value = nPosS;
                    }

                    mPos = nPos;
                    mPosS = nPosS;
                }
            }
        }

        private Heading CalcHeading(Vector3Int mPos, Vector3Int tPos)
        {
            var pos2D = mPos.ToV2IntXZ();
            var diff = tPos.ToV2IntXZ() - pos2D;
            return Heading.ToHeading(diff);
        }

        void ForceYZero()
        {
            var p = transform.position;
            if (p.y < 0){
                transform.position = p.ResetY();
            }
        }
    }
}
