/*
 * Keeps a character model in step with an avatar item. It subscribes to the item's part list and
 * weight list, queues the parts that are added or removed, and runs one asynchronous refresh at a
 * time. That refresh applies the queues, rebuilds the parts and then applies the weights. Change
 * events only set isDirty and call Refresh: while a run is active Refresh returns at once, and the
 * running loop notices isDirty and starts over after a yield. When a run completes for the current
 * avatar, it captures an icon of this object and uploads it as the user's photo.
 */
using System;
using System.Collections.Generic;
using MIDERIX;
using AlvoVel;
using UniRx;
using UnityEngine;
using Task = System.Threading.Tasks.Task;

namespace Seltevel
{
    /// <summary>
    ///  マップ上にアバターをインスタンスするbehaviour
    /// </summary>
    public class AvatarBehaviour : ItemBehaviour
    {
        private const string TAG = nameof(AvatarBehaviour);
        /// <summary>
        /// キャラクタモデル
        /// </summary>
        private CharacterModel model;
        /// <summary>
        /// Animator
        /// </summary>
        private Animator anim;

        /// <summary>
        /// Queues of parts still to be added to or removed from the model; each is locked while it
        /// is read or changed, and addParts keeps entries that are not loaded yet.
        /// </summary>
        private List<AvatarPartsInstance> addParts = new List<AvatarPartsInstance>();
        private List<AvatarPartsInstance> removeParts = new List<AvatarPartsInstance>();

        /// <summary>
        /// isDirty marks changes that came in after the current run began; status is 0 when no run
        /// is active, then 1 when a run is scheduled, 2 while the queues are applied, and 3 while
        /// the model is built.
        /// </summary>
        private bool isDirty;
        private int status;

        public override void AwakeAfter()
        {
            base.AwakeAfter();
            model = GetComponent<CharacterModel>();
            anim = GetComponentInChildren<Animator>();
            var avatarItem = item as AvatarInstance;
            avatarItem.Parts.ObserveAdd().Subscribe(OnPartsAdd).AddTo(this);
            avatarItem.Parts.ObserveRemove().Subscribe(OnPartsRemove).AddTo(this);
            avatarItem.Weights.Subscribe(OnChangedWeights).AddTo(this);
            // Parts already on the item at start raise no add event, so they are queued here
            // before the first Refresh.
            addParts.AddRange(avatarItem.Parts);
            Refresh();
        }

        private void OnPartsAdd(ListAddEvent<AvatarPartsInstance> val)
        {
            isDirty = true;
            lock (addParts)
            {
                addParts.Add(val.Value);
            }

            Refresh();
        }

        private void OnPartsRemove(ListRemoveEvent<AvatarPartsInstance> val)
        {
            isDirty = true;
            lock (addParts)
            {
                // A part removed before it was applied is dropped from the add queue as well as
                // queued for removal.
                addParts.Remove(val.Value);
            }

            lock (removeParts)
            {
                removeParts.Add(val.Value);
            }

            Refresh();
        }

        private void OnChangedWeights(List<float> obj)
        {
            isDirty = true;
            Refresh();
        }

        [Button]
        private void Refresh()
        {
            lock (this)
            {
                // Only one run at a time: a change made during a run is picked up by that run
                // through isDirty.
                if (status != 0)
                {
                    return;
                }

                SetStatus(1);
                CoroutineHelper.Run(RefreshInternal).ContinueLogException();
            }
        }

        private void SetStatus(int v)
        {
            lock (this)
            {
                status = v;
            }
        }

        private async Task RefreshInternal()
        {
            while (true)
            {
                try
                {
                    var avatarItem = item as AvatarInstance;
                    SetStatus(2);
                    isDirty = false;
                    lock (addParts)
                    {
                        // RemoveAt(i--) keeps the index right. With [A loaded, B not loaded], A is
                        // applied and removed and i drops back to 0. B, now at index 0, is skipped
                        // with isDirty set and stays queued, so the run retries it after a yield.
                        for (var i = 0; i < addParts.Count; i++)
                        {
                            var parts = addParts[i];
                            // まだLoadされていないアイテムはいったん保留
                            if (parts == null || !parts.IsLoaded)
                            {
                                isDirty = true;
                                continue;
                            }

                            model.Parts.Add(parts, true);
                            addParts.RemoveAt(i--);
                        }
                    }

                    lock (removeParts)
                    {
                        for (int i = 0, n = removeParts.Count; i < n; i++)
                        {
                            model.Parts.Remove(removeParts[i]);
                        }

                        removeParts.Clear();
                    }

                    SetStatus(3);
                    // Every await is followed by this check, so a change made meanwhile restarts
                    // from the queues instead of finishing with stale parts or weights.
                    if (isDirty)
                    {
                        await Task.Yield();
                        continue;
                    }

                    await model.CreateParts();
                    if (isDirty)
                    {
                        await Task.Yield();
                        continue;
                    }

                    // Copies only as many values as both lists hold: 5 model weights and 3 item
                    // values set the first 3 and leave the rest unchanged.
                    var wv = avatarItem.Weights.Value;
                    for (var i = 0; i < model.Weights.Length && i < wv.Count; i++)
                    {
                        model.Weights[i].Value = wv[i];
                    }

                    await model.PrepareWeighter(model.Weights);
                    if (isDirty)
                    {
                        await Task.Yield();
                        continue;
                    }

                    await model.UpdateWeights();
                    if (isDirty)
                    {
                        await Task.Yield();
                        continue;
                    }

                    SetStatus(0);

                    if (item != ItemManager.main.CurrentAvatar) break; // only the player's own avatar is its picture
                    var tex = IconCaptureSystem.main.Capture(gameObject);
                    var response = await UserManager.main.ActiveUser.MinezaApp.User
                        .UploadPhotoAsync(tex, "me");
                }
                catch (Exception e)
                {
                    // A failure is logged and status goes back to 0, so the next change can start
                    // a new run; the loop then ends.
                    Debug.LogException(e);
                    SetStatus(0);
                }


                // Reached after a completed or failed run; the loop repeats only through the
                // continue statements above.
                break;
            }
        }

        public Transform GetBone(HumanBodyBones type)
        {
            return anim.GetBoneTransform(type);
        }
    }
}
