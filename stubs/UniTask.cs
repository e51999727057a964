// Stand-in for UniTask (Cysharp.Threading.Tasks), which runs only inside Unity: UniTask.Delay on
// frame time, and awaiting a DOTween tween as UniTask's DOTween support allows, which resumes after
// the tween's OnComplete. Only the members that the scripts call.
using System;
using System.Runtime.CompilerServices;
using DG.Tweening;

namespace Cysharp.Threading.Tasks
{
    public readonly struct UniTask
    {
        readonly Tween _timer;

        UniTask(Tween timer)
        {
            _timer = timer;
        }

        // A wait of that many milliseconds of frame time.
        public static UniTask Delay(int millisecondsDelay) => new(new Tween(millisecondsDelay / 1000f, null));

        public TweenAwaiter GetAwaiter() => _timer.GetAwaiter();
    }

    public static class DOTweenAsyncExtensions
    {
        public static TweenAwaiter GetAwaiter(this Tween tween) => new(tween);
    }

    public readonly struct TweenAwaiter : INotifyCompletion
    {
        readonly Tween _tween;

        internal TweenAwaiter(Tween tween)
        {
            _tween = tween;
        }

        public bool IsCompleted => _tween.completed;

        public void OnCompleted(Action continuation) => _tween.continuations.Add(continuation);

        public void GetResult() { }
    }
}
