using System.Threading.Tasks;
using LitJson;

namespace Seltevel
{
    /// <summary>
    /// An NPC's lines (?messages=["KEY", …], Localize keys) shown one after another through Localize; tapping goes on to
    /// the next, and after the last the page goes back.
    /// </summary>
    public class Pages_NPC_Message : BasePage
    {
        private const string TAG = nameof(Pages_NPC_Message);

        private NPCMessageData data;
        private int index;

        public override Task OnLoad()
        {
            data = new NPCMessageData { datakeys = JsonMapper.ToObject<string[]>(GetParameter("messages", "[]")) };
            return base.OnLoad();
        }

        protected override Task OnReady()
        {
            Show(0);
            return base.OnReady();
        }

        public async Task Next()
        {
            if (index + 1 < data.datakeys.Length)
                Show(index + 1);
            else
                await Back();
        }

        private void Show(int i)
        {
            index = i;
            if (i < data.datakeys.Length)
                Context.SelectFirst<LocalizeText>("#message").Key = data.datakeys[i];
        }
    }
}
