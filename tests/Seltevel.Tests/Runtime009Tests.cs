/*
 * Exercises the loading-handle bookkeeping. Handles taken per loading type drive IsLoading and a
 * weighted progress until each handle is disposed. An object-scoped behaviour then does the same
 * for its own handles and leaves its static list once it is destroyed.
 */
using LoadingProcess;
using UnityEngine;
using Xunit;

namespace Seltevel.Tests
{
    /// <summary>009_Runtime: LoadingProcess handles, per type and per object.</summary>
    [Collection("Engine")]
    public class Runtime009Tests
    {
        [Fact]
        public void LoadingHandles_TrackLoadingAndProgressPerTypeUntilDisposed()
        {
            Assert.False(LoadingProcessSystem.IsLoading(LoadingType.Item));
            var first = LoadingProcessSystem.Take(LoadingType.Item, this);
            var second = LoadingProcessSystem.Take(LoadingType.Item, this, "second", "desc", 300);
            Assert.Equal("Item", first.Name);
            Assert.True(LoadingProcessSystem.IsLoading(LoadingType.Item));
            Assert.False(LoadingProcessSystem.IsLoading(LoadingType.Room));

            first.Process(0.5f);
            second.Process(1f / 3f);
            // The expected ratio is a weighted mean: 0.5×100 + (1/3)×300 gives 150 out of 100 +
            // 300. This fits a default weight of 100 for the first handle and 300 for the second.
            Assert.Equal(150f / 400f, LoadingProcessSystem.GetProgress(LoadingType.Item), 3);
            using (var handles = LoadingProcessSystem.GetHandles(LoadingType.Item)) Assert.Equal(2, handles.Count);

            first.Dispose();
            // A second Dispose on the same handle must not release the other handle of this type.
            first.Dispose();
            Assert.True(LoadingProcessSystem.IsLoading(LoadingType.Item));
            second.Dispose();
            Assert.False(LoadingProcessSystem.IsLoading(LoadingType.Item));
            Assert.Equal(1f, LoadingProcessSystem.GetProgress(LoadingType.Item));

            var go = new GameObject("loader", typeof(LoadingProcessBehaviour));
            var scope = go.GetComponent<LoadingProcessBehaviour>();
            Assert.Equal(1f, scope.Progress);
            using (var handle = scope.Take(this, "scoped"))
            {
                handle.Process(0.25f);
                Assert.True(scope.IsLoading);
                // Passing true counts the scoped handle, giving 0.25. Passing false leaves it out
                // and reports 1.
                Assert.Equal(0.25f, LoadingProcessSystem.GetAllProgress(true), 3);
                Assert.Equal(1f, LoadingProcessSystem.GetAllProgress(false));
            }
            Assert.False(scope.IsLoading);
            Object.Destroy(go);
            // Destroy is deferred, so a frame must run before the static list is checked.
            EngineHost.Frame();
            Assert.DoesNotContain(scope, LoadingProcessBehaviour.list);
        }
    }
}
