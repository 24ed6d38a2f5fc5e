using UnityEngine;

namespace MINEZA.Utils
{
    /// <summary>
    /// SDK 코루틴 실행기 / The one object that runs the SDK's coroutines, made on first use and kept over scene loads.
    /// </summary>
    public class CoroutineHelperMonoBehaviour : MonoBehaviour
    {
        static CoroutineHelperMonoBehaviour s_Main;

        public static CoroutineHelperMonoBehaviour main
        {
            get
            {
                if (s_Main == null)
                {
                    var go = new GameObject(nameof(CoroutineHelperMonoBehaviour));
                    DontDestroyOnLoad(go);
                    s_Main = go.AddComponent<CoroutineHelperMonoBehaviour>();
                }
                return s_Main;
            }
        }
    }
}
