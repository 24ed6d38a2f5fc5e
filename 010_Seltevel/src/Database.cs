/*
 * A ScriptableObject with a private SDatabase field and an empty private method, so it adds no
 * members that other code can call.
 */
using UnityEngine;
using LitJson;
using AlvoVel;
using Task = System.Threading.Tasks.Task;

namespace Seltevel
{
    /// <summary>
    /// ローカルに保存するデータベースクラス
    /// MobileでいうSQLiteの役割
    /// </summary>
    public class Database : ScriptableObject
    {
        private const string TAG = nameof(Database);
        private SDatabase v;

        private void aadd()
        {
        }
    }
}
