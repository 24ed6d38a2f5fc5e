/*
 * An empty SMonoBehaviour subclass that adds nothing besides the TAG constant holding its class
 * name.
 */
using MIDERIX;
using AlvoVel;
using Seltevel.NetPack;
using UniRx;

namespace Seltevel
{
    /// <summary>
    ///  マップ上にインスタンスされるGameObjectを保持するクラス
    /// </summary>
    public class BaseItemInstance : SMonoBehaviour
    {
        private const string TAG = nameof(BaseItemInstance);
    }
}
