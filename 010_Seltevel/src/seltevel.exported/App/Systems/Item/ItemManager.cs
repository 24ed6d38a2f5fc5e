/*
 * Keeps every item instance in a dictionary keyed by id, locking on that dictionary for each
 * change, and attaches children that were registered before their parent once the parent is added.
 * It also tracks the current map, avatar and two inventories, clearing each of them when its item
 * is removed. Static helpers convert positions between world units and the server's integer units,
 * which are ten times finer.
 */
using MINEZA;
using System;
using System.Collections.Generic;
using Seltevel.NetPack;
using AlvoVel;
using System.Runtime.CompilerServices;
using UnityEngine;
using System.Linq;

namespace Seltevel
{
    public class ItemManager : SingletonBehaviour<ItemManager>, ISingletonFindOpt
    {
        private const string TAG = nameof(ItemManager);
        /// <summary>
        /// World 1.2 becomes 12 server units; ServerToWorldUnitFactor turns 12 back into 1.2.
        /// Because the server form holds integers, detail finer than 0.1 world units is lost.
        /// </summary>
        public const int WorldToServerUnitFactor = 10;
        public const float ServerToWorldUnitFactor = 0.1f;

        private Dictionary<InstanceId, ItemInstance> items;
        /// <summary>
        /// Children waiting for a parent id that has not been added yet.
        /// </summary>
        private Dictionary<InstanceId, PList<ItemInstance>> findParents;
        /// <summary>
        /// toServerPosition
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3Int WorldToServerPosition(Vector3 position)
        {
            return (position * WorldToServerUnitFactor).ToV3RoundInt();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 ServerToWorldPosition(Vector3Int position)
        {
            return position * ServerToWorldUnitFactor;
        }

        public MapInstance CurrentMap { get; set; }
        public AvatarInstance CurrentAvatar { get; set; }
        public InventoryInstance MainInventory { get; set; }
        public InventoryInstance MapInventory { get; set; }
        /// <summary>
        /// Null when no avatar is set.
        /// </summary>
        public AvatarBehaviour CurrentAvatarBehaviour
        {
            get
            {
                if (CurrentAvatar == null)
                    return null;
                return CurrentAvatar.GetBehaviour<AvatarBehaviour>();
            }
        }

        public Texture2D tex;
        [Button]
        public void CaptureAvatar()
        {
            // Passes the previous tex back into Capture and stores the result.
            tex = IconCaptureSystem.main.Capture(CurrentAvatarBehaviour.gameObject, tex);
        }

        protected override void Awake()
        {
            base.Awake();
            items = new Dictionary<InstanceId, ItemInstance>();
            findParents = new Dictionary<InstanceId, PList<ItemInstance>>();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        private void Update()
        {
        }

        /// <summary>
        /// Lazily yields main inventory children, then map inventory children, skipping any of type
        /// "AvatarParts"; a null inventory is skipped.
        /// </summary>
        public IEnumerable<ItemInstance> GetInventoryItems()
        {
            if (MainInventory != null)
            {
                foreach (var c in MainInventory.Children)
                {
                    if (c.Type.Value == "AvatarParts")
                        continue;
                    yield return c;
                }
            }
            if (MapInventory != null)
            {
                foreach (var c in MapInventory.Children)
                {
                    if (c.Type.Value == "AvatarParts")
                        continue;
                    yield return c;
                }
            }
        }

        public ItemInstance GetRandomFurniture()
        {
            return items.Values.Where(v => v is FurnitureInstance).ToRandom();
        }

        public void AddItem(ItemInstance item)
        {
            lock (items)
            {
                // Dictionary.Add throws on a duplicate id, before any waiting children are
                // attached.
                items.Add(item.Id, item);
                // Children registered earlier for this id are attached now, and the waiting entry
                // is removed.
                if (findParents.TryGetValue(item.Id, out var list))
                {
                    foreach (var child in list)
                    {
                        item.AddChild(child);
                    }
                    findParents.Remove(item.Id);
                }
            }
        }

        public void RemoveItem(InstanceId id)
        {
            lock (items)
            {
                // The item is disposed before removal; an unknown id is ignored.
                if (items.TryGetValue(id, out var v))
                {
                    v.Dispose();
                    items.Remove(id);
                }
            }
            // The current references are cleared outside the lock when they point to the removed
            // id.
            if (CurrentMap != null && CurrentMap.Id == id)
                CurrentMap = null;
            if (CurrentAvatar != null && CurrentAvatar.Id == id)
                CurrentAvatar = null;
            if (MainInventory != null && MainInventory.Id == id)
                MainInventory = null;
            if (MapInventory != null && MapInventory.Id == id)
                MapInventory = null;
        }

        public ItemInstance FindById(int id)
        {
            lock (items)
            {
                return items.TryGetValue(id, out var item) ? item : null;
            }
        }

        public T FindById<T>(int id) where T : ItemInstance
        {
            lock (items)
            {
                // Returns null both when the id is unknown and when the item is not a T.
                return items.TryGetValue(id, out var item) ? (item as T) : null;
            }
        }

        public void DestroyAllItems()
        {
            lock (items)
            {
                // Disposes every item, then clears both maps and all current references under the
                // lock.
                foreach (var v in items)
                {
                    v.Value.Dispose();
                }
                items.Clear();
                findParents.Clear();
                CurrentMap = null;
                CurrentAvatar = null;
                MainInventory = null;
                MapInventory = null;
            }
        }

        public void AddWaitForParents(ItemInstance item)
        {
            lock (items)
            {
                // Children are grouped by their ParentId; a pooled list is taken on first use.
                if (!findParents.TryGetValue(item.ParentId.Value, out var list))
                {
                    findParents[item.ParentId.Value] = list = PList.Take<ItemInstance>();
                }
                list.AddIfHaveNot(item);
            }
        }

        public void RemoveWaitForParent(ItemInstance item, int parentId)
        {
            lock (items)
            {
                if (findParents.TryGetValue(parentId, out var list))
                {
                    list.Remove(item);
                    // An emptied list is removed and handed back with Release.
                    if (list.Count == 0)
                    {
                        findParents.Remove(parentId);
                        list.Release();
                    }
                }
            }
        }
    }
}
