// Stand-in for Unity's player loop, which the host program drives: it holds the loaded scene and
// advances it one frame at a time by a given frame time. Awake runs when a script is first active
// in the hierarchy, Start before its first frame; tweens, delays, loads and the continuations posted
// to the main thread run frame by frame on this one thread. An exception in a script is logged and
// play goes on.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using DG.Tweening;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> roots = new();
        static readonly List<Tween> tweens = new();
        static readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> posted = new();
        static readonly MainThread mainThread = new();
        internal static readonly List<IDisposable> disposables = new();

        // Every object of the loaded scene, parents first.
        public static IEnumerable<GameObject> Objects => roots.SelectMany(root => root.transform.Walk()).Select(t => t.gameObject).ToList();

        // Whether anything but an endless loop is still to run.
        public static bool Busy => !posted.IsEmpty || tweens.Any(tween => tween.loops >= 0) || Unstarted().Any();

        // Loads a scene of these root objects; a prefab, kept out of it, never runs.
        public static void Load(params GameObject[] sceneRoots)
        {
            roots.AddRange(sceneRoots);
            Run(Wake);
        }

        // Unloads the scene: what was added to it is disposed and nothing of it runs any more.
        public static void Unload()
        {
            disposables.ForEach(d => d.Dispose());
            disposables.Clear();
            roots.Clear();
            tweens.Clear();
            posted.Clear();
        }

        public static void Step(float seconds) => Run(() =>
        {
            Wake();
            foreach (var script in Unstarted().ToList())
            {
                script.started = true;
                Guard(() => script.Call("Start"));
            }
            foreach (var tween in tweens.ToList())
                Guard(() => tween.Update(seconds));
            tweens.RemoveAll(tween => tween.completed);
        });

        // Runs host code, such as a user's click, on the main thread, then what it posted there.
        public static void Run(Action action)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(mainThread);
            try
            {
                Guard(action);
                while (posted.TryDequeue(out var item))
                    Guard(() => item.callback(item.state));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        internal static void Add(Tween tween) => tweens.Add(tween);

        internal static void Wake()
        {
            foreach (var script in Scripts().Where(s => !s.awoken && s.gameObject.activeInHierarchy).ToList())
            {
                script.awoken = true;
                Guard(() => script.Call("Awake"));
            }
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException { InnerException: { } inner } ? inner : e);
            }
        }

        static IEnumerable<MonoBehaviour> Scripts() => Objects.SelectMany(o => o.components.OfType<MonoBehaviour>());

        // Awake and active, and Start still to run.
        static IEnumerable<MonoBehaviour> Unstarted() => Scripts().Where(s => s.awoken && !s.started && s.gameObject.activeInHierarchy);

        sealed class MainThread : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state) => posted.Enqueue((callback, state));
        }
    }
}
