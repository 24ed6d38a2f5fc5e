/*
 * Sets up a painting session for one item: OnLoad takes the item id from the "item" parameter or,
 * if it is absent, from a randomly chosen FurnitureBehaviour in the scene. It clones that item's
 * object, strips it down to a static mesh under paintObject, and hands its paintable renderers to
 * PaintIn3DInRuntime.Generate. OnReady points screen hits at previewCam and starts the rotation
 * views. The pen, tab and undo handlers then act on the P3d components found in Awake. Save bakes
 * every entry of paints, uploads the images, sends the returned tokens to the stage server and
 * moves on to the reward page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ElementManagement;
using LoadingProcess;
using PaintIn3D;
using MINEZA;
using MINEZA.Utils;
using AlvoVel;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Seltevel
{
    public class Pages_Contents_Paint : BasePage
    {
        private const string TAG = nameof(Pages_Contents_Paint);

        [SerializeField]
        private Transform paintObject;

        [SerializeField]
        private RawImage previewImage;

        [SerializeField]
        private Camera previewCam;

        /// <summary>
        /// Indexed by ChangePen's penIndex, so pens[i] pairs with the i-th entry of the sorted
        /// penActives list.
        /// </summary>
        [SerializeField]
        private Color[] pens;

        private P3dPaintSphere paint;
        private P3dHitScreen paintHit;
        private ItemInstance item;

        /// <summary>
        /// One entry per distinct renderer; Save relies on this list's order to match uploaded
        /// images with the tokens in the response.
        /// </summary>
        private PList<PaintIn3DInRuntime.PaintInfo> paints;

        private List<Element> rotations;
        private STweenState rotationState;
        /// <summary>
        /// Index into the six preset views in SetRotation; SetRotationLoop advances it.
        /// </summary>
        private int currentRotationIndex;

        private List<Element> penActives;

        /// <summary>
        /// Each P3d component is looked up on this same GameObject only when the field was not
        /// already set.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (paint == null)
            {
                paint = GetComponent<P3dPaintSphere>();
            }

            if (paintHit == null)
            {
                paintHit = GetComponent<P3dHitScreen>();
            }
        }

        public override Task OnLoad()
        {
            penActives = Select("#pens .active");
            // ChangePen activates penActives[i] for pens[i], so this string-based sort decides
            // which marker belongs to which color.
            penActives.Sort((a, b) => a.ToString().CompareTo(b.ToString()));

            // With no "item" parameter, a random furniture in the scene supplies the id; its
            // item's Id becomes path.
            if (!Parameters.TryGetValue("item", out var path))
            {
                var furnitures = FindObjectsOfType<FurnitureBehaviour>();

                var selected = furnitures.ToRandom();

                if (selected)
                {
                    path = selected.item.Id.ToString();
                }
            }

            // The path text is parsed with ToInt(0); an unknown id or an item whose UnityObject is
            // not a GameObject shows an alert and leaves the page.
            item = ItemManager.main.FindById(path.ToInt(0));
            if (item == null || !(item.UnityObject.Value is GameObject origin))
            {
                UIMessageBox.Alert("Paint", "Not found item", null, true);
                Back();
                return base.OnLoad();
            }

            // The clone is created under an inactive holder so that its components do not start
            // running before they are stripped below.
            var go = new GameObject("hide");
            go.SetActive(false);

            var destination = GameObject.Instantiate(origin, go.transform);

            using (var behaviours = destination.GetComponentsInChildrenList<Behaviour>(true))
            {
                foreach (var behaviour in behaviours)
                {
                    // Animators are kept for now so the mesh's initial pose can be sampled further
                    // down.
                    if (behaviour is Animator) continue;
                    // DestroyImmediate removes the components at once, before reparenting makes
                    // the clone active.
                    DestroyImmediate(behaviour);
                }
            }

            using (var colliders = destination.GetComponentsInChildrenList<Collider>(true))
            {
                foreach (var collider in colliders)
                {
                    DestroyImmediate(collider);
                }
            }

            // worldPositionStays is false, and ResetLocal then places the clone at paintObject's
            // origin.
            destination.transform.SetParent(paintObject, false);
            destination.transform.ResetLocal();

            // The holder is empty by now because the clone has moved under paintObject.
            Destroy(go);

            using (var _animators = destination.GetComponentsInChildrenList<Animator>(true))
            {
                foreach (var animator in _animators)
                {
                    // Evaluating each animator once at zero delta applies its starting pose, and
                    // removing it afterwards leaves the bones where that pose put them.
                    animator.Update(0f);
                    DestroyImmediate(animator);
                }
            }

            paints = PList.Take<PaintIn3DInRuntime.PaintInfo>();

            foreach (var child in item.Children)
            {
                if (child is TextureInstance ic)
                {
                    // Target is a child path under the clone; entries whose path or renderer
                    // cannot be found are skipped.
                    var target = destination.transform.Find(ic.Target.Value);

                    if (target == null) continue;

                    var rend = target.GetComponent<Renderer>();
                    if (rend == null) continue;

                    // The first TextureInstance found for a renderer wins, and later ones on the
                    // same renderer are ignored.
                    if (false == paints.Contains(v => v.renderer == rend)) paints.Add(new PaintIn3DInRuntime.PaintInfo() { renderer = rend, item = ic });
                }
            }

            PaintIn3DInRuntime.Generate(destination, paints);

            CenterPose(destination);
            // Pen 0 is selected first, which also sets the color button and closes the tab.
            ChangePen(0);

            return base.OnLoad();
        }

        protected override Task OnReady()
        {
            // Screen hits are cast through the preview camera, so touches on the preview image
            // land on the painted model.
            GetComponent<P3dHitScreen>().Camera = previewCam;
            previewImage.gameObject.SetActive(true);

            // Every rotation button is hidden first, and SetRotation(0) then shows the one for the
            // starting view.
            rotations = Select("#rotations btn");
            rotations.SetGameObjectActive(false);
            SetRotation(0);

            return base.OnReady();
        }

        private void SetRotationLoop()
        {
            // Cycles through 0 to 5, so index 5 wraps back to 0.
            SetRotation((currentRotationIndex + 1) % 6);
        }

        private void SetRotation(int index)
        {
            Vector3 angle;

            // Views 0 to 3 turn around the Y axis and 4 and 5 tilt 90 degrees up or down. Any
            // index outside 1 to 5, including 0, falls to the 180-degree default; the position of
            // default inside the switch has no effect.
            switch (index)
            {
                case 1: angle = new Vector3(0, -90); break;
                case 2: angle = new Vector3(0, 0); break;
                case 3: angle = new Vector3(0, 90); break;
                default: angle = new Vector3(0, 180); break;

                case 4: angle = new Vector3(90, 180); break;
                case 5: angle = new Vector3(-90, 180); break;
            }

            // A running tween is stopped before the new 0.2 second rotation starts, so two tweens
            // never drive paintObject at once.
            rotationState.TryStop();
            rotationState = paintObject.transform.twnRotateLocalQ(Quaternion.Euler(angle), 0.2f);

            rotations.SetGameObjectActive(index, true);
            currentRotationIndex = index % 6;
        }

        /// <summary>
        /// Merges the world bounds of every collider under go and shifts go so that their center
        /// sits at the parent's origin. Because the clone's local transform was reset, its local
        /// and parent axes agree: a center at local (0, 1, 0) gives a localPosition of (0, -1, 0).
        /// </summary>
        private void CenterPose(GameObject go)
        {
            using (var colliders = go.GetComponentsInChildrenList<Collider>(true))
            {
                // With no colliders the position is left unchanged.
                if (colliders.Count == 0) return;

                Bounds center = colliders[0].bounds;
                for (int i = 1; i < colliders.Count; i++)
                {
                    center.Encapsulate(colliders[i].bounds);
                }

                var sbPos = go.transform.InverseTransformPoint(center.center);
                go.transform.localPosition = -sbPos;
            }
        }

        #region Color

        [SerializeField] private string savePath = @"D:/Work/Metaverse/Project/MetaverseR/Assets/Tests/";
        private string loadPath = @"Assets/Tests/";

        public void Undo()
        {
            if (P3dStateManager.CanUndo)
            {
                P3dStateManager.UndoAll();
            }
        }

        /// <summary>
        /// Repeats until the state manager reports nothing left to undo.
        /// </summary>
        public void UndoAll()
        {
            while (P3dStateManager.CanUndo)
            {
                P3dStateManager.UndoAll();
            }
        }

        public void Redo()
        {
            if (P3dStateManager.CanRedo)
            {
                P3dStateManager.RedoAll();
            }
        }

        /// <summary>
        /// async void, so failures cannot reach the caller; any exception is caught and logged, and
        /// the loading scope covers the whole upload.
        /// </summary>
        public async void Save()
        {
            try
            {
                using (LoadingProcessSystem.Take(LoadingType.Project, this, nameof(Save), null))
                {
                    var jsonPath = item.Id.ToString();

                    // Each paint is baked into an image named after the file name of its asset
                    // path, in the same order as paints.
                    using (var textures = PList.ToPList<IWritableContent>(paints.Select(v =>
                    {
                        return new ImageWritableContent(Path.GetFileName(v.item.AssetPath.Value), v.BakeTexture());
                    })))
                    {
                        var response = await UserManager.main.ActiveUser.MinezaApp.Item.PostItemImage(item.Id.ToString(), textures);

                        // On a failed response an alert is shown and nothing is sent.
                        if (!response)
                        {
                            UIMessageBox.Alert("Error", response.Message);
                            return;
                        }

                        using (var tokens = PList.Take<KeyValuePair<int, string>>())
                        {
                            // Tokens pair by position: response.Result[i] belongs to paints[i], so
                            // the second baked image's token goes with the second texture item's
                            // id.
                            for (var i = 0; i < textures.Count; ++i)
                            {
                                tokens.Add(new KeyValuePair<int, string>((int)paints[i].item.Id, response.Result[i]));
                            }

                            StageManager.main.Send(C_ItemChangeTexturePacket.Take((int)item.Id, tokens));

                            // A 500 ms pause follows the send before navigation.
                            await Task.Delay(500);

                            await GoPage("Contents/RewardGet", EPageNavigationFlags.LockCanvas);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                SLog.Exception(TAG, exception);
            }
        }

        #endregion

        public void ChangeColor(int penIndex) => ChangePen(penIndex);

        /// <summary>
        /// penIndex must be a valid index into pens, or the array access throws before anything
        /// changes.
        /// </summary>
        public void ChangePen(int penIndex)
        {
            var color = pens[penIndex];
            paint.Color = color;

            var selector = Context.SelectFirst<Element>("#colorBtn");

            selector.SetAttribute("color", color);

            for (int i = 0; i < penActives.Count; i++)
            {
                penActives[i].SetActive(i == penIndex);
            }

            OnHideTabItem();
        }

        public void ChangeRainbowColor()
        {
        }

        /// <summary>
        /// Toggles the "close" class, so each click alternates between opening and closing the tab.
        /// </summary>
        public void OnClickTabItem()
        {
            var item = Context.SelectFirst<Element>("#tab");

            if (item.HasClassName("close"))
            {
                item.RemoveClassName("close");
            }
            else
            {
                item.AddClassName("close");
            }
        }

        /// <summary>
        /// Only closes the tab and never opens it.
        /// </summary>
        private void OnHideTabItem()
        {
            var item = Context.SelectFirst<Element>("#tab");

            if (item.HasClassName("close") == false)
            {
                item.AddClassName("close");
            }
        }

        public void SetDrawing(bool drawing)
        {
            // Clearing tracked fingers first drops any touch in progress, so toggling does not
            // carry an old stroke into the new state.
            paintHit.inputManager?.Fingers.Clear();
            paintHit.enabled = drawing;
        }
    }
}
