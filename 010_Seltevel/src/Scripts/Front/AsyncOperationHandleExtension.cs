using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;

public static class AsyncOperationHandleExtension
{
    /// <summary>The operation's result once it completes; its exception when it fails.</summary>
    public static async Task<T> GetOrThrow<T>(this AsyncOperationHandle<T> handle)
    {
        var result = await handle.Task;
        if (handle.Status != AsyncOperationStatus.Succeeded)
            throw handle.OperationException ?? new System.Exception("Operation failed: " + typeof(T).Name);
        return result;
    }
}
