/*
 * Runs the in-game inventory page: a grid of item slots next to a live preview of the player's
 * avatar. OnEnable registers the pose camera, shows its render texture in avatarView and rebuilds
 * the grid whenever the main inventory gains or loses a child; OnDisable undoes the camera and
 * scroll hooks. OnReady finds the container and slot template, builds the grid and loads the
 * resource counters. Grid slots live in itemList and are reused by position. The context-menu
 * actions work on selectedElement, which only ExtendMenu sets, so a slot's menu must be opened
 * before Paint or UseItem runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using AlvoVel;
using UniRx;
using MINEZA;

namespace Seltevel
{
    public class Pages_InGame_Inventory : BasePage
    {
        private const string TAG = "Pages_InGame_Inventory";
        [SerializeField] RadioGroup tabRadioGroup;
        [SerializeField] Transform content;
        [SerializeField] GameObject itemPrefab;
        [SerializeField] GameObject infoWindow;
        [SerializeField] Animator contextMenu;

        [Header("Avatar")]
        [SerializeField] RawImage avatarView;
        [SerializeField] GameObject avatarPose;
        [SerializeField] StageVirtualCamera camPose;

        /// <summary>
        /// Both are resolved in OnReady; until then itemTemplate is null and OnEnable skips the
        /// grid rebuild.
        /// </summary>
        ElementManagement.IElement itemContainer;
        ElementManagement.IElement itemTemplate;

        public class ItemEntity
        {
            public int id;
            public ItemInstance item;
            public ElementManagement.Element elem;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Dragging the scroll view closes any open context menu; OnDisable removes the same
            // listener.
            GetComponentInChildren<UnityEngine.UI.RwScrollRect>().onStartDragEvent.AddListener(HideExtendMenu);

            StageCamera.AddCamera(camPose);

            // The captured render texture is released and cleared again in OnDisable.
            avatarView.texture = StageCamera.main.CaptureRT();

            if( ItemManager.main.MainInventory != null )
            {
                // Add and remove events are handled on the main thread before the grid is rebuilt;
                // AddTo(this) ends the subscriptions with this component.
                ItemManager.main.MainInventory.Children.ObserveAdd()
                    .ObserveOnMainThread().Subscribe( (e)=>{ SetItemTable(); } )
                    .AddTo(this);
                ItemManager.main.MainInventory.Children.ObserveRemove()
                    .ObserveOnMainThread().Subscribe( (e)=>{ SetItemTable(); } )
                    .AddTo(this);
            }
            if( this.itemTemplate != null )
            {
                SetItemTable();
            }
            StageCamera.main.UpdateCamera(10);
            contextMenu.gameObject.SetActive(false);
        }

        void OnDisable()
        {
            GetComponentInChildren<UnityEngine.UI.RwScrollRect>().onStartDragEvent.RemoveListener(HideExtendMenu);

            StageCamera.RemoveCamera(camPose);
            StageCamera.main.ReleaseRT();
            avatarView.texture = null;
        }

        protected override System.Threading.Tasks.Task OnReady()
        {
            itemContainer = Context.SelectFirst("#itemContainer");
            itemTemplate = Context.SelectFirst("#itemTemplate");

            // The template has to be prepared here before AddItem can clone slots from it.
            itemTemplate.MakeTemplate(transform);

            HideExtendMenu();
            SelectRadioItem("0");

            SetItemTable();

            SetResource();

            StageCamera.main.UpdateCamera(10);

            return base.OnReady();
        }

        void Update()
        {
            var avatar = ItemManager.main.CurrentAvatarBehaviour;
            if( avatar == null )
            {
                return;
            }
            avatarPose.transform.position = avatar.transform.position;
            avatarPose.transform.rotation = avatar.transform.rotation;

            // Sets the near clip 0.4 units in front of the avatar pose, so the camera at distance
            // 3.0 clips at 2.6.
            camPose.nearClip = Vector3.Distance(avatarPose.transform.position, camPose.transform.position) - 0.4f;
        }
        void LateUpdate()
        {
        }

        /// <summary>
        /// Refreshes the user properties, then writes the integers stored under cache0 to cache4
        /// into the ".value" child of the element with the matching class.
        /// </summary>
        async void SetResource()
        {
            await UserManager.main.ActiveUser.MinezaApp.UserProperty.UpdateAsync(false);
            for( int i = 0; i < 5; i ++ )
            {
                var key = "cache" + i.ToString();
                Body.SelectFirst<ElementManagement.Element>("." + key + " .value").SetAttribute("text", UserManager.main.ActiveUser.MinezaApp.UserProperty.GetInt(key).ToString());
            }
        }

        /// <summary>
        /// Entry i is the slot shown at sibling position i; entries are reused across rebuilds and
        /// never removed.
        /// </summary>
        List<ItemEntity> itemList = new List<ItemEntity>();
        /// <summary>
        /// Fills slots in order with the current inventory, then pads with empty slots; any
        /// exception is logged and not rethrown.
        /// </summary>
        void SetItemTable()
        {
            try
            {
                int index = 0;
                foreach( var item in ItemManager.main.GetInventoryItems() )
                {
                    AddItem(index ++, item);
                }
                // Padding ends only at a multiple of 4, at least 12 and at least the existing slot
                // count: 5 items give 12 slots, 13 give 16, and 5 items with 20 old slots blank
                // slots 5 to 19.
                while( index < 12 || index % 4 != 0 || index < itemList.Count )
                {
                    AddItem(index ++, null);
                }
            }
            catch( System.Exception ex )
            {
                SLog.Error(ex);
            }
        }

        void AddItem(int index, ItemInstance item)
        {
            // Indices arrive in order from 0, so a missing entry means index equals itemList.Count
            // and the new entity is appended at that position.
            var entity = itemList.TryGet(index);
            if( entity == null )
            {
                entity = new ItemEntity();
                ElementManagement.Element.LOGG = true;
                entity.elem = itemTemplate.Clone(itemContainer) as ElementManagement.Element;
                ElementManagement.Element.LOGG = false;
                // Caches the empty marker, the item button and the icon under data keys so later
                // updates can skip the selector lookups.
                entity.elem.SetData("empty", entity.elem.Select(".empty"));
                entity.elem.SetData("exist", entity.elem.Select("btn"));
                entity.elem.SetData("img", entity.elem.Select(".icon"));
                itemList.Add(entity);
            }
            entity.item = item;

            entity.elem.SetSibling(index);
            entity.elem.SetData("index", index);
            entity.elem.SetData("item", item);
            if( item != null )
            {
                entity.elem.GetDataElem("empty").SetActive(false);
                entity.elem.GetDataElem("exist").SetActive(true);
                entity.elem.GetDataElem("exist").SetData("item", item);
                entity.elem.GetDataElem("img").SetAttribute("sprite", item.Thumbnail.Value);
                // A blank thumbnail path falls back to rendering the item's object into an icon.
                if( item.Thumbnail.Value.IsNullOrWhiteSpace() )
                {
                    Capture(item, entity);
                }
            }
            else
            {
                entity.elem.GetDataElem("empty").SetActive(true);
                entity.elem.GetDataElem("exist").SetActive(false);
                entity.elem.GetDataElem("exist").SetData("item", null);
            }
        }


        void Capture(ItemInstance item, ItemEntity entity)
        {
            var go = item.UnityObject.Value as GameObject;
            if( go != null )
            {
                var thumbnail = IconCaptureSystem.main.Capture(go);
                // Wraps the whole captured texture in a sprite with a centred pivot.
                entity.elem.GetDataElem("img").GetComponent<Image>().sprite = Sprite.Create(thumbnail, new Rect(0, 0, thumbnail.width, thumbnail.height), Vector2.one *0.5f );
            }
        }

        public void SelectRadioItem(string value)
        {
            // The string is parsed to an int index, for example "0" selects the first tab.
            var index = PrimitiveExtension.ToInt(value);
            if( this.tabRadioGroup != null )
            {
                this.tabRadioGroup.SelectedIndex = index;
            }
        }

        ElementManagement.IElement selectedElement;

        public void Paint()
        {
            // Reads the item stored on the slot chosen in ExtendMenu; an empty slot holds null and
            // nothing happens.
            var item = selectedElement.GetData("item") as ItemInstance;
            if( item != null )
            {
                GoPage(string.Format("Contents/Paint?item={0}", item.Id), EPageNavigationFlags.LockCanvas).ContinueLogException();
                HideExtendMenu();
            }
        }

        public void ViewInfo()
        {
            infoWindow?.SetActive(true);
            HideExtendMenu();
        }

        public void ExitInfo()
        {
            infoWindow?.SetActive(false);
        }

        public void UseItem( ElementManagement.Element elem )
        {
            var item = selectedElement.GetData("item") as ItemInstance;
            if( item != null )
            {
                var avatar = ItemManager.main.CurrentAvatar;
                var pos = avatar.Pos.Value;
                // Drops the item two units ahead of the avatar along its heading, rounded to whole
                // grid cells, with a heading of 180 degrees.
                pos += Vector3Int.RoundToInt(avatar.Heading.Value.ToDirection() * 2);
                StageManager.main.Send(C_ItemDropPacket.Take(item.Id, pos, Seltevel.NetPack.Heading.Compress(180)));
                
                HideExtendMenu();
            }

        }

        public void ExtendMenu( ElementManagement.Element elem )
        {
            print($"ExtendMenu {elem}");
            Debug.Log(elem.GetData<int>("index"));

            // Moves the menu onto the pressed slot's screen position.
            var pos = elem.GetComponent<RectTransform>().position;
            (contextMenu.transform as RectTransform).position = pos;

            // Turning the menu off and on again restarts its Animator, so the opening plays even
            // if the menu was already shown.
            contextMenu.gameObject.SetActive(false);
            contextMenu.gameObject.SetActive(true);
            // A cancel outside the menu closes it through the same path as the other actions.
            EventSystemContextCancelChecker.StartCancelCheck(contextMenu.gameObject, ()=>{
                HideExtendMenu();
            });

            this.selectedElement = elem;
        }

        public void HideExtendMenu()
        {
            // Hiding goes through the Animator's "End" trigger; the GameObject itself is not
            // deactivated here.
            contextMenu.SetTrigger("End");
        }

        public void GoPayment()
        {
            SLog.Debug(TAG, "GoPaymentPage");
        }
    }
}
