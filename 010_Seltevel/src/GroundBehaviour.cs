/*
 * Lays out a ground item's tiles as a grid under this object, and redoes the layout whenever the
 * item's heading changes. Each entry of Indices picks a tile from Tiles. Tiles from the previous
 * layout are reused where possible, new ones are taken from the tile's pool, and leftovers are
 * returned to the pool. When the pool has nothing to give, a per-frame wait places the tile later,
 * and starting a new layout cancels the waits of the previous one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using AlvoVel;
using Seltevel.NetPack;
using UniRx;
using UnityEngine;

namespace Seltevel
{
    /// <summary>
    ///  グラウンドをインスタンスするbehaviour
    /// </summary>
    public class GroundBehaviour : ItemBehaviour
    {
        private const string TAG = nameof(GroundBehaviour);

        private GroundInstance groundItem;

        private CancellationTokenSource canceller;

        private int stride;

        private List<TileBehaviour> generatedTiles = new List<TileBehaviour>();

        public override void AwakeAfter()
        {
            base.AwakeAfter();
            groundItem = (GroundInstance)item;
            groundItem.Heading.ObserveOnMainThread().Subscribe(_ => UpdateTiles()).AddTo(this);
        }

        private void UpdateTiles()
        {
            // The grid is treated as square: 100 indices give a stride of 10, and other counts use
            // the truncated square root, so 64 gives 8 and 50 gives 7.
            if (groundItem.Indices.Value.Length == 100)
            {
                stride = 10;
            }
            else
            {
                stride = (int)Math.Sqrt(groundItem.Indices.Value.Length);
            }

            using (var unusedTiles = generatedTiles.ToPList())
            using (PList.Take<TileInstance>())
            {
                generatedTiles.Clear();
                // Cancels waits left from the previous layout so they cannot place tiles into this
                // one; all waits started below share one new token.
                canceller?.Cancel();
                canceller = null;

                for (int i = 0, n = groundItem.Indices.Value.Length; i < n; i++)
                {
                    byte tileIndex = groundItem.Indices.Value[i];
                    var tileInstance = groundItem.Tiles[tileIndex];
                    if (tileInstance == null)
                    {
                        continue;
                    }

                    TileBehaviour tile = unusedTiles.LastPopEx(tileInstance.Id);
                    if (tile == null)
                    {
                        tile = CreateTile(tileInstance);
                    }

                    //必ず新しい物を返してくるとは限らない
                    if (tile == null)
                    {
                        if (canceller == null)
                        {
                            canceller = new CancellationTokenSource();
                        }

                        // This cell is filled later by WaitForCreate, which adds the tile to
                        // generatedTiles itself.
                        WaitForCreate(i, tileInstance, canceller.Token);

                        continue;
                    }

                    UpdatePose(i, tile);
                    generatedTiles.Add(tile);
                }

                // Tiles from the previous layout that were not reused go back to their pool.
                foreach (var tile in unusedTiles)
                {
                    tile.ReleasePool();
                }
            }
        }

        /// <summary>
        /// Poolができるまで待って置く
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        /// <param name="token"></param>
        private async void WaitForCreate(int index, TileInstance item, CancellationToken token)
        {
            TileInstance waitItem;
            // Retries once per Unity frame, and stops when this behaviour has been destroyed or
            // the layout that started it has been replaced.
            while (true)
            {
                await CoroutineHelper.YieldUnityThread();

                if (!this)
                {
                    return;
                }

                if (token.IsCancellationRequested)
                {
                    return;
                }

                if (item == null)
                {
                    continue;
                }

                waitItem = item;

                var tile = CreateTile(waitItem);
                if (tile != null)
                {
                    UpdatePose(index, tile);
                    generatedTiles.Add(tile);
                    break;
                }
            }
        }

        /// <summary>
        /// タイルをインスタンスして返す
        /// </summary>
        /// <returns></returns>
        private TileBehaviour CreateTile(TileInstance item)
        {
            var tile = item.TakePool();
            if (tile == null)
            {
                return null;
            }

            // Parenting with worldPositionStays false lets UpdatePose set positions relative to
            // the ground.
            tile.transform.SetParent(transform, false);
            return tile;
        }

        /// <summary>
        /// Tileの姿勢データを更新する
        /// </summary>
        /// <param name="index"></param>
        /// <param name="tile"></param>
        private void UpdatePose(int index, TileBehaviour tile)
        {
            // The cell size is the ground size divided by stride. With stride 10, index 23 falls
            // in column 3 and row 2, so x = 3 * tSize.x * UnitFactor and z = 2 * tSize.z *
            // UnitFactor. The rotation comes from the same index in TileRots.
            var tSize = groundItem.Size.Value / stride;
            var x = index % stride * tSize.x * StageManager.UnitFactor;
            var z = index / stride * tSize.z * StageManager.UnitFactor;
            tile.transform.localPosition = new Vector3(x, 0, z);
            tile.transform.localEulerAngles = ((Heading)groundItem.TileRots.Value[index]).ToEulerAngles();
        }
    }
}
