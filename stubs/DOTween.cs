// Stand-in for DOTween (DG.Tweening), which runs only inside Unity: tweens that the engine stand-in
// advances frame by frame on frame time. A tween starts on the frame after it is made, takes its
// start value when its delay ends (OnStart), and calls OnComplete on its last frame. Only the
// members that the scripts call; a tween without SetEase runs linear.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, OutBack, OutBounce }

    public enum LoopType { Yoyo }

    public class Tween
    {
        readonly float _duration;
        readonly Func<Action<float>> _begin;
        Action<float> _apply;
        float _elapsed;
        internal float delay;
        internal Ease ease;
        internal int loops = 1;
        internal TweenCallback onStart, onComplete;
        internal bool completed;
        internal readonly List<Action> continuations = new();

        // begin is called when the delay ends and gives what sets the value for a progress of 0 to 1.
        internal Tween(float duration, Func<Action<float>> begin)
        {
            _duration = duration;
            _begin = begin;
            Engine.Add(this);
        }

        internal void Update(float seconds)
        {
            _elapsed += seconds;
            if (_elapsed < delay)
                return;
            if (_apply == null)
            {
                _apply = _begin?.Invoke() ?? (_ => { });
                Call(onStart);
            }
            // Each loop runs there and back again (yoyo); a negative count loops for good.
            var played = _duration > 0 ? (_elapsed - delay) / _duration : Math.Max(loops, 0);
            var finished = loops >= 0 && played >= loops;
            var leg = (finished ? loops : played) % 2;
            _apply(Eased(leg <= 1 ? leg : 2 - leg));
            if (!finished)
                return;
            completed = true;
            Call(onComplete);
            continuations.ForEach(continuation => continuation());
        }

        static void Call(TweenCallback callback)
        {
            if (callback != null)
                Engine.Guard(() => callback());
        }

        float Eased(float t)
        {
            switch (ease)
            {
                case Ease.OutBack:
                    const float s = 1.70158f;
                    t -= 1;
                    return t * t * ((s + 1) * t + s) + 1;
                case Ease.OutBounce:
                    if (t < 1 / 2.75f) return 7.5625f * t * t;
                    if (t < 2 / 2.75f) return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
                    if (t < 2.5f / 2.75f) return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
                    return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
                default:
                    return t;
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOFade(this Graphic target, float endValue, float duration) =>
            Lerp(duration, () => target.alpha, value => target.alpha = value, endValue);

        public static Tween DOFillAmount(this Image target, float endValue, float duration) =>
            Lerp(duration, () => target.fillAmount, value => target.fillAmount = value, endValue);

        public static Tween DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            new(duration, () =>
            {
                var from = target.localPosition;
                return progress => target.localPosition = from + (endValue - from) * progress;
            });

        // Types the string out, one character after another.
        public static Tween DOText(this TextMeshProUGUI target, string endValue, float duration) =>
            new(duration, () => progress => target.text = endValue.Substring(0, (int)Math.Round(endValue.Length * progress)));

        static Tween Lerp(float duration, Func<float> get, Action<float> set, float endValue) =>
            new(duration, () =>
            {
                var from = get();
                return progress => set(from + (endValue - from) * progress);
            });
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.ease = ease;
            return tween;
        }

        public static T SetLoops<T>(this T tween, int loops, LoopType loopType) where T : Tween
        {
            tween.loops = loops;
            return tween;
        }

        public static T SetDelay<T>(this T tween, float delay) where T : Tween
        {
            tween.delay = delay;
            return tween;
        }

        public static T OnStart<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onStart = action;
            return tween;
        }

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }
    }
}
