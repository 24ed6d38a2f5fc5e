/*
 * Models a placeable item whose state lives in reactive properties. A registry built by reflection
 * maps type names to subclasses for Create, and OnDeserialize fills the properties from a binary
 * stream. Subscriptions set up in the constructor react to those changes. A change of ParentId
 * links the item into its parent's Children, or hands it to ItemManager.main until the parent
 * exists. A change of AssetPath loads an Addressables prefab and clones it under the parent's
 * GameObject or the stage; setting UnityObject then attaches behaviours, reparents transforms and
 * notifies children. Dispose undoes the links.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using UniRx;
using AlvoVel;
using LoadingProcess;
using Seltevel.NetPack;
using MINEZA;

namespace Seltevel
{
    public class ItemInstance : ObjectInstance
    {
        private const string TAG = "ItemInstance";

        // Default createItemInstanceMap
        static ItemInstance()
        {
            // Runs once before ItemInstance is first used. It scans this assembly for ItemInstance
            // subclasses that have a public parameterless constructor and registers each one under
            // its class name minus a trailing "Instance", so TextureInstance is keyed "Texture"
            // and ModelItemInstance "ModelItem". Both maps use Add, so two subclasses whose
            // stripped names match (for example in different namespaces) make the type initializer
            // throw.
            createItemInstanceMap = new Dictionary<string, Type>();
            typeToTypeName = new Dictionary<Type, string>();
            int suffixLength = "Instance".Length;
            Type[] emptyCtorType = new Type[0];
            foreach (Type type in typeof(ItemInstance).Assembly.GetTypes())
            {
                if (type.IsSubclassOf(typeof(ItemInstance)))
                {
                    // A type whose constructor lookup throws is skipped just like one without a
                    // public parameterless constructor, since Activator.CreateInstance in Create
                    // needs that constructor.
                    try
                    {
                        if (type.GetConstructor(emptyCtorType) == null)
                        {
                            continue;
                        }
                    }
                    catch
                    {
                        continue;
                    }
                    string name = type.Name;
                    if (name.EndsWith("Instance")) name = name.Substring(0, name.Length - suffixLength);
                    createItemInstanceMap.Add(name, type);
                    typeToTypeName.Add(type, name);
                }
            }
        }

        /// <summary>
        /// Builds an item from its registered type name and sets Id and Type. Example:
        /// Create("Texture", 7) yields a TextureInstance with Id 7 and Type.Value "Texture". An
        /// unknown name is logged and throws NotSupportedException; the name is also cached with a
        /// null type, so every later call with it goes straight to the same log and throw.
        /// </summary>
        public static ItemInstance Create(string type, int id)
        {
            if (createItemInstanceMap.TryGetValue(type, out Type instanceType))
            {
                if (instanceType != null)
                {
                    ItemInstance instance = Activator.CreateInstance(instanceType) as ItemInstance;
                    if (instance == null)
                        throw new NotSupportedException(string.Format("Unkown Item type '{0}'", instanceType));
                    instance.Id = id;
                    instance.Type.Value = type;
                    return instance;
                }
            }
            else
            {
                createItemInstanceMap.Add(type, null);
            }
            SLog.Error(TAG, "Can't found item type (" + type + ")");
            throw new NotSupportedException("Unkown Item type '" + type + "'");

        }

        // static instance
        static Dictionary<string, Type> createItemInstanceMap;
        /// <summary>
        /// Reverse of createItemInstanceMap, from each registered subclass to its stripped name.
        /// </summary>
        static Dictionary<Type, string> typeToTypeName;

        // virtual abstract members - Item spec.
        public virtual bool IsInstantiateUnityObject => true;
        /// <summary>
        /// Component types fetched or added on the loaded GameObject, one ItemBehaviour per entry
        /// in this order; GetBehaviour searches in the same order.
        /// </summary>
        public virtual Type[] BehaviourTypes => new Type[] { typeof(ItemBehaviour) };
        /// <summary>
        /// Comparing a UnityEngine.Object with null uses Unity's check, so this turns false again
        /// once the object has been destroyed.
        /// </summary>
        public bool IsLoaded => UnityObject.HasValue && UnityObject.Value != null;

        // public serializable members
        public readonly ReactiveProperty<int> ParentId = new ReactiveProperty<int>(0); // 부모 글로벌 ID
        public readonly ReactiveProperty<string> Type = new ReactiveProperty<string>(); // 아이템의 클래스명

        public readonly ReactiveProperty<string> Name = new ReactiveProperty<string>("");  // 아이템 이름
        public readonly ReactiveProperty<string> Description = new ReactiveProperty<string>("");  // 아이템 설명
        public readonly ReactiveProperty<string> Thumbnail = new ReactiveProperty<string>(""); // 아이템 preview imgProperty<URI>
        public readonly ReactiveProperty<int> Count = new ReactiveProperty<int>(1); // 개수
        /// <summary>
        /// When false, the stream carries no count and Count keeps its current value, 1 unless
        /// something else set it.
        /// </summary>
        public readonly ReactiveProperty<bool> IsCountable = new ReactiveProperty<bool>(false); // 개수 속성
        public readonly ReactiveProperty<ItemEditStatus> EditStatus = new ReactiveProperty<ItemEditStatus>(ItemEditStatus.None); // 동작 속성
        public readonly ReactiveProperty<PublicPolicy> EditPolicy = new ReactiveProperty<PublicPolicy>(PublicPolicy.OnlyMe);
        public readonly ReactiveProperty<PublicPolicy> ViewPolicy = new ReactiveProperty<PublicPolicy>(PublicPolicy.OnlyMe);
        public readonly ReactiveProperty<Vector3Int> Pos = new ReactiveProperty<Vector3Int>(); // 위치
        public readonly ReactiveProperty<Vector3Int> Size = new ReactiveProperty<Vector3Int>(); // 위치 + 강제 크기
        public readonly ReactiveProperty<Heading> Heading = new ReactiveProperty<Heading>(); // 방향
        public readonly ReactiveProperty<string> AssetPath = new ReactiveProperty<string>(""); // 오브젝트들 프리팹 경로
        /// <summary>
        /// Kept in step with each child's Parent by AddChild and RemoveChild.
        /// </summary>
        public readonly ReactiveList<ItemInstance> Children = new ReactiveList<ItemInstance>();

        // Serializable unity object
        public readonly ReactiveProperty<UnityEngine.Object> UnityObject = new ReactiveProperty<UnityEngine.Object>(null);
        /// <summary>
        /// One entry per BehaviourTypes element while a GameObject is loaded, null otherwise.
        /// </summary>
        public readonly ReactiveProperty<ItemBehaviour[]> UnityBehaviours = new ReactiveProperty<ItemBehaviour[]>(null);
        public readonly ReactiveProperty<Sprite> UnityThumbnail = new ReactiveProperty<Sprite>();

        public ItemInstance()
        {
            // bid is captured by the ParentId callback and carries the previous parent id between
            // calls, so OnChangedParentId can detach from the old parent. ReactiveProperty
            // delivers its current value on subscribe, so the callback runs once at once with 0.
            // This subscription runs on whatever thread sets ParentId, while the three below are
            // moved to the main thread because they touch Unity objects.
            int bid = 0;
            ParentId.Subscribe(pid =>
            {
                OnChangedParentId(ref bid, pid);
            });

            AssetPath
                .ObserveOnMainThread()
                .Subscribe(OnChangedPath)
                ;
            UnityObject
                .ObserveOnMainThread()
                .Subscribe(OnChangedUnityObject)
                ;
            Parent
                .ObserveOnMainThread()
                .Subscribe(OnChangedParent)
                ;
        }

        /// <summary>
        /// Links both sides: AddIfHaveNot keeps Children free of duplicates, and setting
        /// child.Parent fires the child's OnChangedParent, which moves its GameObject under this
        /// item's GameObject.
        /// </summary>
        public void AddChild(ItemInstance child)
        {
            Children.AddIfHaveNot(child);
            child.Parent.Value = this;
        }
        /// <summary>
        /// Clearing child.Parent leaves the child's GameObject where it is, because OnChangedParent
        /// does nothing for a null parent.
        /// </summary>
        public void RemoveChild(ItemInstance child)
        {
            Children.Remove(child);
            child.Parent.Value = null;
        }

        /// <summary>
        /// Reads the common item header. Fields carry no tags, so the read order must match the
        /// writer exactly, and Count is present only when the countable flag just read is true.
        /// Subclass data comes last through OnDeserializeInternal.
        /// </summary>
        public override void OnDeserialize(System.IO.BinaryReader s)
        {
            base.OnDeserialize(s);
            s.SerializeInt32(ParentId);
            s.SerializeString(Name);
            s.SerializeString(Description);
            s.SerializeString(Thumbnail);
            s.SerializeBool(IsCountable);
            if (IsCountable.Value) s.SerializeInt32(Count);
            s.SerializeUInt8(EditStatus);
            s.SerializeUInt8(EditPolicy);
            s.SerializeUInt8(ViewPolicy);
            s.SerializeVector3Int(Pos);
            s.SerializeVector3Int(Size);
            // Heading is read as one byte and cast straight to the enum.
            Heading.Value = (Heading)s.ReadByte();
            OnDeserializeInternal(s);
        }
        /// <summary>
        /// Reads only the asset path plus, in overrides, subclass data. SerializeInnerInstance
        /// calls this alone for nested entries, so those entries carry no header. A change of
        /// AssetPath starts a load through OnChangedPath.
        /// </summary>
        public virtual void OnDeserializeInternal(System.IO.BinaryReader s)
        {
            s.SerializeString(AssetPath);
        }

        /// <summary>
        /// Detaches from the parent, then releases Unity objects. Instantiating items own their
        /// clone and behaviours, so those are destroyed through CoroutineHelper.Run.
        /// Non-instantiating items such as textures hold the loaded asset itself, which is only
        /// dropped. Resetting ParentId to 0 runs OnChangedParentId one last time.
        /// </summary>
        public void Dispose()
        {
            var parent = Parent.Value as ItemInstance;
            if (parent != null)
            {
                parent.RemoveChild(this);
            }

            if (IsInstantiateUnityObject)
                CoroutineHelper.Run(() =>
                {
                    if (UnityObject.Value) UnityEngine.Object.DestroyImmediate(UnityObject.Value);

                    if (UnityBehaviours.Value != null)
                        foreach (var behaviour in UnityBehaviours.Value)
                            MonoBehaviour.DestroyImmediate(behaviour);

                    UnityObject.Value = null;
                    UnityBehaviours.Value = null;
                    ParentId.Value = 0;
                });
            else
            {
                UnityObject.Value = null;
                UnityBehaviours.Value = null;
                ParentId.Value = 0;
            }
        }

        /// <summary>
        /// bid is the previous parent id and pid the new one. Example: moving from parent 5 to 9
        /// first removes this item from parent 5's Children, or from ItemManager.main's waiting
        /// entries if parent 5 was never found. It then looks up 9: if found, Parent is set and
        /// this item joins its Children, otherwise it is registered to wait. Storing pid in bid
        /// last makes the next change detach from 9.
        /// </summary>
        void OnChangedParentId(ref int bid, int pid)
        {
            if (bid != 0)
            {
                var parent = Parent.Value as ItemInstance;
                if (parent != null)
                {
                    parent.RemoveChild(this);
                }
                else
                {
                    ItemManager.main.RemoveWaitForParent(this, bid);
                }
            }

            if (pid != 0)
            {
                Parent.Value = ItemManager.main.FindById(pid);
                if (Parent.Value != null)
                {
                    var parent = Parent.Value as ItemInstance;
                    if (parent != null)
                    {
                        parent.AddChild(this);
                    }
                }
                else
                    ItemManager.main.AddWaitForParents(this);
            }
            else
            {
                Parent.Value = null;
            }
            bid = pid;
        }

        // called in main thread
        protected virtual void OnChangedPath(string path)
        {

            // An empty path unloads. The object is destroyed only for instantiating items, because
            // otherwise UnityObject is the asset itself.
            if (path.IsNullOrWhiteSpace())
            {
                if (IsInstantiateUnityObject && UnityObject.Value) UnityEngine.Object.Destroy(UnityObject.Value);

                UnityObject.Value = null;
                UnityBehaviours.Value = null;
            }
            else
            {
                // This handle spans the whole asynchronous load and is released in finally even
                // when OnLoad throws; exceptions are logged, not passed on.
                var loading = LoadingProcessSystem.Take(LoadingType.Item, this, "OnChangedPath", path);
                CoroutineHelper.Run(async () =>
                {
                    try
                    {
                        await OnLoad(path);
                    }
                    catch (Exception e)
                    {
                        SLog.Exception(TAG, e);
                    }
                    finally
                    {
                        loading.Dispose();
                    }
                });
            }
        }

        /// <summary>
        /// Polls the Addressables handle, reporting progress between yields. The result is dropped
        /// if AssetPath changed meanwhile, so a slow earlier load cannot overwrite a newer one.
        /// </summary>
        protected virtual async Task OnLoad(string path)
        {
            var loading = LoadingProcessSystem.Take(LoadingType.Item, this, "OnLoad", path);
            try
            {
                AsyncOperationHandle<GameObject> op = Addressables.LoadAssetAsync<GameObject>(path);
                while (op.Status == AsyncOperationStatus.None)
                {
                    loading.Process(op.PercentComplete);
                    await Task.Yield();
                }
                if (op.Status != AsyncOperationStatus.Succeeded)
                {
                    SLog.Error(TAG, string.Format("Not found addressables '{0}'", AssetPath));
                    return;
                }
                if (AssetPath.Value != path) return;
                var asset = op.Result;

                GameObject instance = null;
                OnLoadNow(asset);

                // Instantiating items clone the prefab under the parent item's GameObject, or
                // under StageManager.main when the parent is missing or not loaded yet; the
                // previous clone is destroyed only after the new one exists. Other items store the
                // prefab asset itself.
                if (IsInstantiateUnityObject)
                {
                    Transform parent = null;
                    if (Parent.Value is ItemInstance item &&
                        item.UnityObject.Value is GameObject obj)
                        parent = obj.transform;
                    else
                        parent = StageManager.main.transform;

                    instance = UnityEngine.GameObject.Instantiate(asset, parent);
                    if (UnityObject.Value) UnityEngine.Object.Destroy(UnityObject.Value);
                }
                else
                    instance = asset;
                // Assigning UnityObject fires OnChangedUnityObject on the main thread, which
                // finishes the setup.
                UnityObject.Value = instance;
            }
            finally
            {
                loading.Dispose();
            }
        }

        /// <summary>
        /// Hook that sees the loaded prefab before any clone is made; empty here.
        /// </summary>
        protected virtual void OnLoadNow(GameObject prefab)
        {
        }

        /// <summary>
        /// Runs on every UnityObject change. For a GameObject it gets or adds each BehaviourTypes
        /// component and links it back to this item. It reparents this object and pulls
        /// already-loaded child GameObjects under it, keeping their world pose. It calls AwakeAfter
        /// only on instantiated objects, then runs each child's OnChangedParentUnityObject. Any
        /// other object, or null, clears UnityBehaviours; textures take that path, so their null
        /// BehaviourTypes is never read.
        /// </summary>
        protected virtual void OnChangedUnityObject(UnityEngine.Object obj)
        {
            GameObject instance = obj as GameObject;
            if (instance != null)
            {
                var behaviours = new ItemBehaviour[BehaviourTypes.Length];
                for (int i = 0, n = behaviours.Length; i < n; ++i)
                {
                    behaviours[i] = instance.GetComponentOrAdd(BehaviourTypes[i]) as ItemBehaviour;
                    behaviours[i].item = this;
                }
                UnityBehaviours.Value = behaviours;

                // OnChangedParent를 먼저 수행한 후에 OnChangedParentUnityObject 수행
                OnChangedParent(Parent.Value);

                for (int i = 0; i < Children.Count; ++i)
                {
                    ItemInstance childItem = Children[i];
                    if (childItem.IsInstantiateUnityObject)
                    {
                        if (childItem.UnityObject.Value is GameObject go)
                        {
                            go.transform.SetParent(instance.transform, true);
                        }
                    }
                }
                if (IsInstantiateUnityObject && UnityBehaviours.Value != null)
                {
                    for (int i = 0, n = UnityBehaviours.Value.Length; i < n; ++i)
                        UnityBehaviours.Value[i].AwakeAfter();
                }

                foreach (ItemInstance child in Children)
                    child.OnChangedParentUnityObject(child);
            }
            else
            {
                UnityBehaviours.Value = null;
            }
        }
        /// <summary>
        /// Hook for children once the parent's GameObject is ready; empty here.
        /// </summary>
        protected virtual void OnChangedParentUnityObject(ItemInstance parent) { }

        /// <summary>
        /// Moves the transform only when both this item and the new parent have GameObjects; a null
        /// or unloaded parent leaves it in place. SetParent with true keeps the world position.
        /// </summary>
        void OnChangedParent(ObjectInstance parent)
        {
            if (!IsInstantiateUnityObject) return;
            GameObject instance = UnityObject.Value as GameObject;
            if (instance == null) return;

            if (parent != null)
            {
                var parentItem = parent as ItemInstance;
                if (parentItem != null &&
                    parentItem.UnityObject.Value is GameObject parentGo)
                {
                    instance.transform.SetParent(parentGo.transform, true);
                }
            }
        }


        /// <summary>
        /// Returns the first behaviour assignable to T, or null when nothing is loaded or nothing
        /// matches.
        /// </summary>
        public T GetBehaviour<T>() where T : ItemBehaviour
        {
            if (UnityBehaviours.Value != null)
            {
                for (int i = 0, n = UnityBehaviours.Value.Length; i < n; ++i)
                {
                    T b = UnityBehaviours.Value[i] as T;
                    if (b != null) return b;
                }
            }
            return null;
        }

        /// <summary>
        /// Syncs list with a nested block: a one-byte count (0 to 255), then per entry an Int32 id
        /// and that entry's OnDeserializeInternal data. Entries reuse the child with the same id
        /// and type, or create and attach a new one. Entries never seen are dropped from list. With
        /// enableZero, id 0 marks an empty slot with no data. Example, unsorted: list [A, B] and
        /// stream ids A, D give [A, B, D]; removing B leaves [A, D].
        /// </summary>
        protected void SerializeInnerInstance<T>(System.IO.BinaryReader s, ReactiveList<T> list, bool sorted, bool enableZero) where T:ItemInstance, new()
        {
            using (PList<T> remains = list.ToPList())
            {
                byte count = s.ReadByte();
                for (int i = 0; i < count; ++i)
                {
                    bool isNew = false;
                    T instance = default;
                    s.SerializeInt32(out int id);
                    if (enableZero == false ||
                       id != 0)
                    {
                        instance = FindChildById<T>(id);
                        isNew = instance == null;
                        if (isNew)
                        {
                            AddChild(instance = new T { Id = id });
                        }
                        else
                        {
                            remains.Remove(instance);
                        }
                        instance.OnDeserializeInternal(s);
                    }
                    // When sorted, each entry is written at index i, so the list follows stream
                    // order and an id-0 slot is stored as null; unsorted, only new entries are
                    // appended.
                    if (sorted)
                    {
                        if (i < list.Count) list[i] = instance;
                        else list.Add(instance);
                    }
                    else if (isNew)
                        list.Add(instance);
                }
                foreach (var remain in remains)
                    list.Remove(remain);
            }
        }
        /// <summary>
        /// Countable items show their Count; others show 1.
        /// </summary>
        public override string ToString() => $"{GetType().Name.Replace("Instance", "")}(Id:{Id}, PID:{ParentId}, Name:{Name}, Descr:{Description.Value.TrySubstring(10)}, Thumb:{Thumbnail}, Count:{(IsCountable.Value ? Count.Value : 1)}, ES:{EditStatus}, EP:{EditPolicy}, VP:{ViewPolicy}, POS:{Pos}, Size:{Size}, H:{Heading}, Path:{AssetPath})";
        /// <summary>
        /// The empty pair separates the serialized fields above from the runtime state below.
        /// </summary>
        public virtual List<KeyValuePair<string, object>> GetInfos() => new List<KeyValuePair<string, object>>{
                new KeyValuePair<string, object>("Id", System.Convert.ToString(Id)),
                new KeyValuePair<string, object>("ParentId", System.Convert.ToString(ParentId.Value)),
                new KeyValuePair<string, object>("Name", System.Convert.ToString(Name)),
                new KeyValuePair<string, object>("Descr", System.Convert.ToString(Description)),
                new KeyValuePair<string, object>("Thumb", System.Convert.ToString(Thumbnail)),
                new KeyValuePair<string, object>("Countable", System.Convert.ToString(IsCountable)),
                new KeyValuePair<string, object>("Count", System.Convert.ToString(Count)),
                new KeyValuePair<string, object>("EditStatus", System.Convert.ToString(EditStatus)),
                new KeyValuePair<string, object>("EditPolicy", System.Convert.ToString(EditPolicy)),
                new KeyValuePair<string, object>("ViewPolicy", System.Convert.ToString(ViewPolicy)),
                new KeyValuePair<string, object>("Pos", System.Convert.ToString(Pos)),
                new KeyValuePair<string, object>("Size", System.Convert.ToString(Size)),
                new KeyValuePair<string, object>("Heading", System.Convert.ToString(Heading)),
                new KeyValuePair<string, object>("PrefabPath", System.Convert.ToString(AssetPath)),
                new KeyValuePair<string, object>("", ""),
                new KeyValuePair<string, object>("Parent", Parent),
                new KeyValuePair<string, object>("Children", System.Convert.ToString(Children.Count)),
                new KeyValuePair<string, object>("UnityObject", UnityObject.Value),
                new KeyValuePair<string, object>("UnityBehaviour", UnityBehaviours.Value),
                new KeyValuePair<string, object>("IsInstantiateUnityObject", System.Convert.ToString(IsInstantiateUnityObject)),
                new KeyValuePair<string, object>("BehaviourType", System.Convert.ToString(BehaviourTypes)),
            };

        /// <summary>
        /// Linear scan for the first child of type T with this id; null when there is none.
        /// </summary>
        T FindChildById<T>(int id) where T:ItemInstance
        {
            if (Children != null)
                foreach (var child in Children)
                {
                    if (child is T t &&
                       child.Id == id)
                        return t;
                }
            return default;
        }
    }
}
