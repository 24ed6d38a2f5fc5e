using System.Collections.Generic;
using System.Linq;
using UnityEngine.AddressableAssets;

namespace Seltevel
{
    /// <summary>The picture quiz's pictures: their addresses (the assets under the label MiniGameImage, by name), indexed by picture id.</summary>
    public class MiniGameImageCache : SingletonBehaviour<MiniGameImageCache>
    {
        public List<string> cachedSpritePaths = new List<string>();

        protected override void Awake()
        {
            base.Awake();
            Addressables.LoadResourceLocationsAsync("MiniGameImage").Completed += op =>
                cachedSpritePaths = op.Result.Select(location => location.PrimaryKey).OrderBy(key => key).ToList();
        }
    }
}
