// Stand-in for the four members of UniRx's Unity bridge (UnityEngineBridge/, which needs the engine)
// that the scripts call. The rest of UniRx is the real package from npm.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UniRx
{
    public static class UnityBridgeExtensions
    {
        public static IObservable<Unit> AsObservable(this UnityEvent unityEvent) =>
            Observable.FromEvent<UnityAction>(handler => new UnityAction(handler), unityEvent.AddListener, unityEvent.RemoveListener);

        public static IObservable<Unit> OnClickAsObservable(this Button button) => button.onClick.AsObservable();

        // The current value on subscribe, then each change.
        public static IObservable<float> OnValueChangedAsObservable(this Slider slider) =>
            Observable.FromEvent<float>(handler => slider.changed += handler, handler => slider.changed -= handler)
                .StartWith(() => slider.value);

        // Disposed with the component's scene, when it is unloaded.
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            Engine.disposables.Add(disposable);
            return disposable;
        }
    }
}
