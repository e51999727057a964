// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets and the handle of
// UnityEngine.ResourceManagement), which runs only inside Unity. The game's art and sounds are
// missing, so a load finishes on a later frame with a blank placeholder asset named after the
// reference's GUID. Only the members that the scripts call.
using System;
using System.Threading.Tasks;
using DG.Tweening;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID = "";

        public string AssetGUID => m_AssetGUID;
    }

    [Serializable]
    public class AssetReferenceSprite : AssetReference { }

    public static class Addressables
    {
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(AssetReference reference) where T : Object, new()
        {
            var handle = new AsyncOperationHandle<T>();
            new Tween(0, null).OnComplete(() => handle.Finish(new T { name = reference.AssetGUID }));
            return handle;
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public class AsyncOperationHandle<T>
    {
        readonly TaskCompletionSource<T> _source = new();

        public T Result { get; private set; }
        public Task<T> Task => _source.Task;
        public event Action<AsyncOperationHandle<T>> Completed;

        internal void Finish(T result)
        {
            Result = result;
            _source.SetResult(result);
            Completed?.Invoke(this);
        }
    }
}
