using System.Collections.Generic;
using System.Threading.Tasks;
using MINEZA.Utils;
using UnityEngine.Scripting;

namespace MINEZA
{
    /// <summary>
    /// 아이템 / Items: the catalogue a new user picks from, a user's starting items, and painted item images.
    /// </summary>
    [Controller("Item")]
    public class RItemController : BaseController
    {
        /// <summary>
        /// 초기 아이템 / A catalogue entry. Id codes its place: category / 1e8, item / 1e6, colour / 1e4, skin colour / 1e2.
        /// </summary>
        [Preserve]
        public class RItemInit
        {
            [Preserve] public int Id { get; internal set; }
            [Preserve] public string Category { get; internal set; }
            [Preserve] public string name;
            [Preserve] public string dscr;
            [Preserve] public string thumb;
            [Preserve] public RItem Item { get; internal set; }
        }

        public RItemController(RApp app) : base(app) { }

        public Task<MinezaResponse<List<RItemInit>>> GetInitAsync()
        {
            return GetAsync<List<RItemInit>>(API_URI + "/Init");
        }

        /// <summary>
        /// 초기 아이템 지급 / Gives a user (me or my child) its starting items, by catalogue id, and body weights.
        /// </summary>
        public Task<MinezaResponse> InitItem(string userId, IEnumerable<int> itemIds, IEnumerable<float> weights)
        {
            var content = FormPostContent.Take();
            foreach (var id in itemIds)
                content.Add("items", id);
            foreach (var weight in weights)
                content.Add("weights", weight);
            return PostAuthAsync(API_URI + "/" + Escape(userId) + "/Init", content);
        }

        /// <summary>
        /// 아이템 이미지 업로드 / Uploads an item's images; the result holds one token an image, in order.
        /// </summary>
        public Task<MinezaResponse<List<string>>> PostItemImage(string itemId, IEnumerable<IWritableContent> images)
        {
            var content = FormPostContent.Take();
            foreach (var image in images)
                content.Add("image", image);
            return PostAuthAsync<List<string>>(API_URI + "/" + Escape(itemId) + "/Image", content);
        }
    }
}
