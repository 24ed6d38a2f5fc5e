/*
 * Loads the server's initial item list, turns each item's JSON contents into avatar parts, avatar
 * presets or the base avatar model, and groups the parts and presets into a four-level tree
 * (category, item, color, skin color) keyed by digits of the item id. The selection methods change
 * indices on that tree, and UpdateAvatar rebuilds RuntimeAvatar from the selected parts by loading
 * their assets and applying the selected preset's weights. IsProcessing is shared state: it is set
 * while loading or rebuilding, and the public setters and RandomAvatar return without effect while
 * it is set. LoadInitItems must finish before any other method is used, because it creates
 * Categories and RuntimeAvatar. CreateAvatar then sends the chosen part ids and weights to the
 * server.
 */
using MIDERIX;
using MINEZA;
using MINEZA.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LitJson;
using Seltevel.NetPack;
using AlvoVel;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Seltevel
{
    public class InitItemManager : SingletonBehaviour<InitItemManager>, ISingletonFindOpt
    {
        private const string TAG = nameof(InitItemManager);

        /// <summary>
        /// Items returned by GetInitAsync; LoadInitItems builds Entities from them.
        /// </summary>
        private List<RItemController.RItemInit> initItems;
        /// <summary>
        /// A single skin color index shared by every category rather than stored per category.
        /// </summary>
        private int skinIdx = 0;
        /// <summary>
        /// Set by UpdateAvatar from category 0 and read after its loop to build the weights; the
        /// local of the same name in LoadInitItems does not set this field.
        /// </summary>
        private AvatarPreset preset;
        /// <summary>
        /// Last icon captured by CreateAvatar for the photo upload.
        /// </summary>
        private Texture2D tempTex;
        /// <summary>
        /// Becomes true only after LoadInitItems has built the tree and the first random avatar.
        /// </summary>
        public bool Inited { get; set; }
        /// <summary>
        /// While true, SetSkinColor, SetItemColor, SetItem and RandomAvatar return without doing
        /// anything.
        /// </summary>
        public bool IsProcessing { get; set; }

        /// <summary>
        /// Flat list of every part and preset entity, in server order; the source that Categories
        /// is grouped from.
        /// </summary>
        public List<Entity> Entities { get; set; }
        public List<CategoryGroup> Categories { get; set; }
        /// <summary>
        /// Component on the loaded avatar asset itself, with ClassId set to the item id.
        /// </summary>
        public CharacterModel Avatar { get; set; }
        /// <summary>
        /// Inactive clone of Avatar parented to this object; UpdateAvatar changes its parts and
        /// weights.
        /// </summary>
        public CharacterModel RuntimeAvatar { get; set; }

        protected override void Awake()
        {
            base.Awake();
        }

        public void LocateCharacter(Transform characterModel)
        {
            // SetParent with worldPositionStays false keeps the local values, so after ResetLocal
            // the avatar sits at the new parent's origin.
            RuntimeAvatar.transform.ResetLocal();
            RuntimeAvatar.transform.SetParent(characterModel, false);
            RuntimeAvatar.gameObject.SetActive(true);
        }

        public void UnlocateCharacter(Transform characterModel)
        {
            // Reparents and hides the avatar without resetting its local transform.
            RuntimeAvatar.transform.SetParent(characterModel, false);
            RuntimeAvatar.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns void, so callers cannot await it; they poll Inited or IsProcessing instead, and
        /// any exception ends in the catch and is only logged.
        /// </summary>
        public async void LoadInitItems()
        {
            IsProcessing = true;

            try
            {
                // Yields until the default app is initialized, and stops if play mode ends while
                // waiting.
                while (!RApp.InitializedDefault)
                {
                    await Task.Yield();
                    if (!Application.isPlaying)
                        return;
                }

                var result = await RApp.DefaultInstance.Item.GetInitAsync();
                if (!result)
                {
                    SLog.Error(TAG, "Not initialized init items");
                }

                initItems = result.Result;
                Entities = new List<Entity>();
                int requestCount = 0;
                int responseCount = 0;
                foreach (var item in initItems)
                {
                    // Contents is parsed as JSON; some keys ("IsRoot", "Cat", "PartsFlag") differ
                    // from the property names they fill.
                    JsonData json = JsonMapper.ToObject(item.Item.Contents);
                    switch (item.Item.Type)
                    {
                        case "AvatarParts":
                        {
                            AvatarPartsInstance part = new AvatarPartsInstance
                            {
                                ClassId = json.GetString(nameof(AvatarPartsInstance.ClassId)),
                                IsSkin = json.GetBoolean(nameof(AvatarPartsInstance.IsSkin)),
                                CanRoot = json.GetBoolean("IsRoot"),
                                HairId = json.GetInt(nameof(AvatarPartsInstance.HairId)),
                                Category = (ECategoryType)json.GetInt("Cat"),
                                BodyFlags = (EBodyFlag)json.GetInt(nameof(AvatarPartsInstance.BodyFlags)),
                                PartsFlags = (EPartsFlag)json.GetInt("PartsFlag")
                            };
                            // Stores the asset path on the item so UpdateAvatar can load the model
                            // later.
                            item.Item.AssetPath = json.GetString("Path");
                            Entities.Add(new Entity { item = item, part = part });
                            break;
                        }

                        case "Avatar":
                        {
                            // The base avatar is loaded but never added to Entities, so it takes
                            // no part in the category tree; an item without a Path is skipped.
                            string assetPath = json.GetString("Path");
                            if (!assetPath.IsExists())
                                break;

                            requestCount++;
                            var request = Addressables.LoadAssetAsync<GameObject>(assetPath);
                            // responseCount is raised in finally, so a failed load still counts
                            // and the wait at the end of the method cannot hang on it.
                            request.Completed += (AsyncOperationHandle<GameObject> op) =>
                            {
                                try
                                {
                                    if (op.Status == AsyncOperationStatus.Succeeded)
                                    {
                                        CharacterModel model = op.Result.GetComponent<CharacterModel>();
                                        model.ClassId = item.Item.Id;
                                        Avatar = model;
                                        // The clone is made under this object and left inactive
                                        // until LocateCharacter shows it.
                                        var clone = Instantiate(model.gameObject, transform);
                                        clone.SetActive(false);
                                        RuntimeAvatar = clone.GetComponent<CharacterModel>();
                                    }
                                    else
                                    {
                                        SLog.Error(TAG, "Not found asset " + assetPath + " in " + item.Item.Id);
                                    }
                                }
                                finally
                                {
                                    responseCount++;
                                }
                            };
                            break;
                        }

                        case "AvatarPreset":
                        {
                            AvatarPreset preset = new AvatarPreset
                            {
                                Id = item.Item.Id,
                                Name = item.Item.Name,
                                Descr = item.Item.Description,
                                ClassId = json.GetString(nameof(AvatarPreset.ClassId)),
                                Weights = JsonMapper.ToObject<AvatarPreset.WeightData[]>(new JsonDataReader(json.GetJson(nameof(AvatarPreset.Weights)) ?? new JsonData()))
                            };
                            Entities.Add(new Entity { item = item, preset = preset });
                            break;
                        }
                    }
                }

                Categories = new List<CategoryGroup>();
                // The id is read as decimal digits: for id 305021203, category = 3, item = 5021203
                // / 1000000 = 5, color = 21203 / 10000 = 2, skin color = 1203 / 100 = 12; the last
                // two digits separate entities within one skin color group. GroupBy keeps
                // first-appearance order, so list positions follow server order, not key values.
                foreach (var categoryEntities in Entities.GroupBy(v => v.item.Id / 100000000))
                {
                    var c = new CategoryGroup();
                    c.id = categoryEntities.Key;
                    Categories.Add(c);
                    foreach (var itemEntities in categoryEntities.GroupBy(v => (v.item.Id % 100000000) / 1000000))
                    {
                        var itemEntity = new ItemEntity();
                        itemEntity.id = itemEntities.Key;
                        c.items.Add(itemEntity);
                        foreach (var colorEntities in itemEntities.GroupBy(v => (v.item.Id % 1000000) / 10000))
                        {
                            var color = new ItemColorGroup();
                            color.id = colorEntities.Key;
                            // Keys are stored with Put, but UpdateAvatar reads Colors and
                            // SkinColors by list position.
                            itemEntity.Colors.Put(colorEntities.Key, color);
                            foreach (var skinColorEntities in colorEntities.GroupBy(v => (v.item.Id % 10000) / 100))
                            {
                                var skinColor = new SkinColorGroup();
                                skinColor.id = skinColorEntities.Key;
                                color.SkinColors.Put(skinColorEntities.Key, skinColor);
                                foreach (var entity in skinColorEntities)
                                {
                                    skinColor.Parts.Add(entity);
                                    // Overwritten for every entity, so the names and thumbnail
                                    // come from the last entity in each group.
                                    c.name = entity.item.Category;
                                    itemEntity.name = entity.item.name;
                                    itemEntity.dscr = entity.item.dscr;
                                    itemEntity.thumb = entity.item.thumb;
                                }
                            }
                        }
                    }
                }

                // Waits until the Completed callback of each base avatar load has run.
                while (requestCount != responseCount)
                {
                    await Task.Yield();
                }
                // Cleared before RandomAvatar, which returns early while IsProcessing is true; the
                // finally clears it again on every exit.
                IsProcessing = false;
                await RandomAvatar(false);
                SLog.Debug(TAG, "Complete load parts.");
                Inited = true;
            }
            catch (Exception e)
            {
                SLog.Exception(TAG, e);
            }
            finally
            {
                IsProcessing = false;
            }
        }

        /// <summary>
        /// The skin index is shared by all categories, so catIdx plays no part.
        /// </summary>
        public async Task SetSkinColor(int catIdx, int skinColorIdx)
        {
            if (IsProcessing)
                return;
            skinIdx = skinColorIdx;
            await UpdateAvatar();
        }

        public async Task SetItemColor(int catIdx, int colorIdx)
        {
            if (IsProcessing)
                return;
            // catIdx is a position in Categories, not a category id.
            Categories[catIdx].colorIdx = colorIdx;
            await UpdateAvatar();
        }

        public async Task SetItem(int catIdx, int selectIdx)
        {
            if (IsProcessing)
                return;
            Categories[catIdx].selectIdx = selectIdx;
            await UpdateAvatar();
        }

        public async Task RandomAvatar(bool isLoadingBar = true)
        {
            if (IsProcessing)
                return;
            // Every category, including category 0 with the presets, gets a new selection and
            // color.
            foreach (var c in Categories)
            {
                // GetItemCount and GetItemColorCount index Categories by position, so this relies
                // on each category's id equaling its position in the list.
                c.selectIdx = GetItemCount(c.id).RandomFromZero();
                c.colorIdx = GetItemColorCount(c.id, c.selectIdx).RandomFromZero();
            }
            // The skin color count is taken from the first item and color of the category at
            // position 4.
            skinIdx = GetSkinColorCount().RandomFrom(1);
            if (isLoadingBar)
            {
                await UpdateAvatar();
            }
            else
            {
                await UpdateAvatar();
            }
        }

        /// <summary>
        /// Sets IsProcessing for the whole rebuild and clears it in finally even if a load or
        /// weighting step throws.
        /// </summary>
        public async Task UpdateAvatar()
        {
            IsProcessing = true;
            try
            {
                // Parts is emptied first so only the current selection is added below.
                RuntimeAvatar.Parts.Clear();
                int requestCount = 0;
                int responseCount = 0;
                foreach (var c in Categories)
                {
                    // Category 0 holds the presets: the first entity of the selected group
                    // supplies the preset and adds no parts.
                    if (c.id == 0)
                    {
                        // If no category has id 0, the preset field keeps the value from the
                        // previous call.
                        var entity = c.items.GetClamp(c.selectIdx).Colors.GetClamp(c.colorIdx).SkinColors.GetClamp(skinIdx);
                        preset = entity.Parts.FirstOrDefault().preset;
                        continue;
                    }
                    {
                        var category = c.items.GetClamp(c.selectIdx);
                        if (category == null)
                        {
                            // The prints report the indices and counts when a lookup returns null.
                            MonoBehaviour.print($"[{nameof(UpdateAvatar)}] Id:{c.id}, Item:{c.selectIdx}/{c.items.Count}");
                        }
                        var color = category.Colors.GetClamp(c.colorIdx);
                        if (color == null)
                        {
                            MonoBehaviour.print($"[{nameof(UpdateAvatar)}] Id:{c.id}, Item:{c.selectIdx}/{c.items.Count}, Color:{c.colorIdx}/{category.Colors.Count}");
                        }
                        var entity = color.SkinColors.GetClamp(skinIdx);
                        if (entity == null)
                        {
                            MonoBehaviour.print($"[{nameof(UpdateAvatar)}] Id:{c.id}, Item:{c.selectIdx}/{c.items.Count}, Color:{c.colorIdx}/{category.Colors.Count}, SC:{skinIdx}/{color.SkinColors.Count}");
                        }
                        foreach (var part in entity.Parts)
                    {
                        MonoBehaviour.print($"[AddAvatar] Id:{part.part.Id}");
                        // Only a part that Add accepts gets its model loaded; a rejected part is
                        // printed as failed.
                        if (RuntimeAvatar.Parts.Add(part.part, true))
                        {
                            string path = part.item.Item.AssetPath;
                            if (path.IsExists())
                            {
                                requestCount++;
                                var request = Addressables.LoadAssetAsync<GameObject>(path);
                                request.Completed += (AsyncOperationHandle<GameObject> op) =>
                                {
                                    try
                                    {
                                        if (op.Status == AsyncOperationStatus.Succeeded)
                                        {
                                            // The loaded asset is assigned to the part instance
                                            // that was added to RuntimeAvatar.
                                            part.part.Model = op.Result;
                                        }
                                        else
                                        {
                                            SLog.Error(TAG, "Not found asset " + path + " in " + part.part.Id);
                                        }
                                    }
                                    finally
                                    {
                                        responseCount++;
                                    }
                                };
                            }
                        }
                        else
                        {
                            MonoBehaviour.print($"[AddAvatar] Id:{part.part.Id}, Failed");
                        }
                    }
                    }
                }

                // Polls every 10 ms until each callback has run, whether it succeeded or not.
                while (requestCount != responseCount)
                {
                    await Task.Delay(10);
                }

                // Parts are created only after every model is assigned, and weights are prepared
                // only after the parts exist.
                await RuntimeAvatar.CreateParts();
                using (var weights = preset.CreateWeights(RuntimeAvatar).ToPList())
                {
                    await RuntimeAvatar.PrepareWeighter(weights);
                    await RuntimeAvatar.UpdateWeights();
                }
            }
            finally
            {
                IsProcessing = false;
            }
        }

        /// <summary>
        /// Sends the ids of the parts selected in every category except 0 and the current weight
        /// values to the server, then uploads an avatar icon and waits for the server to report the
        /// avatar.
        /// </summary>
        public async Task CreateAvatar(RApp app, string userId)
        {
            using (var allParts = Categories
                .Where(c => c.id != 0)
                .Select(c => c.items.GetClamp(c.selectIdx).Colors.GetClamp(c.colorIdx).SkinColors.GetClamp(skinIdx).Parts)
                .SelectMany(v => v)
                .Select(v => v.item.Id)
                .ToPList())
            using (var weights = RuntimeAvatar.Weighter.Parameters.Select(v => v.Value).ToPList())
            {
                MinezaResponse response = await app.Item.InitItem(userId, allParts, weights);
                // A failed InitItem throws with the server's message before any upload.
                if (!response)
                    throw new Exception(response.Message);
                // Up to 5 upload attempts, each with a new capture; if all fail the method still
                // goes on to the avatar check.
                for (int i = 0; i < 5; i++)
                {
                    response = await app.User.UploadPhotoAsync(tempTex = IconCaptureSystem.main.Capture(RuntimeAvatar.gameObject, null), userId);
                    if (response)
                        break;
                }
                // Checks up to 10 times with 100 ms between failed checks; on success it refreshes
                // user properties and returns, otherwise it throws.
                for (int i = 0; i < 10; i++)
                {
                    if (!await UserManager.main.HasAvatarAsync(app, userId))
                    {
                        await Task.Delay(100);
                        continue;
                    }
                    await app.UserProperty.UpdateAsync(false);
                    return;
                }
                throw new Exception("Can't create avatar");
            }
        }

        public int GetSkinColorCount()
        {
            // Reads the category at list position 4, so it needs at least five categories.
            return Categories[4].items[0].Colors[0].SkinColors.Count;
        }

        /// <summary>
        /// The getters index by list position; GetItemColorCount goes through GetClamp, while the
        /// three below use the List indexer and throw ArgumentOutOfRangeException for an index
        /// outside the list.
        /// </summary>
        public int GetItemCount(int catIdx)
        {
            return Categories[catIdx].items.Count;
        }

        public int GetItemColorCount(int catIdx, int itemIdx)
        {
            return Categories[catIdx].items.GetClamp(itemIdx).Colors.Count;
        }

        public string GetThumbnail(int catIdx, int itemIdx)
        {
            return Categories[catIdx].items[itemIdx].thumb;
        }

        public string GetName(int catIdx, int itemIdx)
        {
            return Categories[catIdx].items[itemIdx].name;
        }

        public string GetDescription(int catIdx, int itemIdx)
        {
            return Categories[catIdx].items[itemIdx].dscr;
        }

        /// <summary>
        /// LoadInitItems fills either part or preset, never both.
        /// </summary>
        public class Entity
        {
            public RItemController.RItemInit item;
            public AvatarPartsInstance part;
            public AvatarPreset preset;
        }

        /// <summary>
        /// selectIdx and colorIdx are the current choices that UpdateAvatar and CreateAvatar read.
        /// </summary>
        public class CategoryGroup
        {
            public int id;
            public string name;
            public int selectIdx;
            public int colorIdx;
            public List<ItemEntity> items = new List<ItemEntity>();
        }

        public class ItemEntity
        {
            public int id;
            public string name;
            public string dscr;
            public string thumb;
            public List<ItemColorGroup> Colors = new List<ItemColorGroup>();
        }

        /// <summary>
        /// One color variant of an item, split further by skin color.
        /// </summary>
        public class ItemColorGroup
        {
            public int id;
            public List<SkinColorGroup> SkinColors = new List<SkinColorGroup>();
        }

        /// <summary>
        /// Entities sharing every id digit except the last two.
        /// </summary>
        public class SkinColorGroup
        {
            public int id;
            public List<Entity> Parts = new List<Entity>();
        }
    }
}
