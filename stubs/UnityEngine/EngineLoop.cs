// Stand-in for the Unity engine's player loop: the host advances it a frame at a time. Awake when a
// script is on an active object, Start before its first Update, Update once a frame while active
// and enabled, coroutines, layout and destruction at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private class Routine
        {
            public MonoBehaviour Owner;
            public IEnumerator Body;
            public object Waiting;
            public float ResumeTime;
        }

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static List<Routine> routines = new List<Routine>();

        /// <summary>
        /// Set while Instantiate builds a clone, which wakes only once its references are mended.
        /// </summary>
        internal static bool Cloning;

        /// <summary>
        /// Seconds of simulated time per frame.
        /// </summary>
        public const float FrameTime = 0.05f;

        /// <summary>
        /// Forgets every object and restarts the clock, for a new scene.
        /// </summary>
        public static void Reset()
        {
            objects.Clear();
            pendingDestroy.Clear();
            routines.Clear();
            Time.timeAsDouble = 0;
            Time.deltaTime = 0f;
        }

        internal static void Register(GameObject gameObject) => objects.Add(gameObject);

        /// <summary>
        /// Root objects in creation order, each followed by its descendants.
        /// </summary>
        public static IEnumerable<GameObject> Hierarchy =>
            objects.Where(o => o.transform.parent is null).ToList().SelectMany(o => o.SelfAndDescendants());

        internal static void Destroy(Object obj)
        {
            if (!(obj is null))
            {
                pendingDestroy.Add(obj);
            }
        }

        /// <summary>
        /// Wakes the scripts of every object below this one that has just become active.
        /// </summary>
        internal static void Activated(GameObject gameObject)
        {
            if (Cloning || !gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (MonoBehaviour script in gameObject.GetComponentsInChildren<MonoBehaviour>())
            {
                if (!script.awoken && script.gameObject.activeInHierarchy)
                {
                    script.awoken = true;
                    Call(script, "Awake");
                }
            }
        }

        public static void RunFrame()
        {
            Time.deltaTime = FrameTime;
            Time.timeAsDouble = Math.Round(Time.timeAsDouble + FrameTime, 6);

            List<MonoBehaviour> scripts = Running().ToList();
            foreach (MonoBehaviour script in scripts.Where(s => !s.started))
            {
                script.started = true;
                Call(script, "Start");
            }
            foreach (MonoBehaviour script in scripts.Where(IsRunning))
            {
                Call(script, "Update");
            }
            Step(r => r.Waiting == null || r.Waiting is WaitForSeconds && Time.time >= r.ResumeTime);

            foreach (HorizontalLayoutGroup layout in Hierarchy.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<HorizontalLayoutGroup>()))
            {
                layout.Arrange();
            }
            Step(r => r.Waiting is WaitForEndOfFrame);

            foreach (Object obj in pendingDestroy.ToList())
            {
                GameObject gameObject = obj as GameObject;
                if (gameObject is null)
                {
                    obj.destroyed = true;
                    continue;
                }
                foreach (GameObject o in gameObject.SelfAndDescendants())
                {
                    o.destroyed = true;
                    o.components.ForEach(c => c.destroyed = true);
                    objects.Remove(o);
                }
                gameObject.transform.SetParent(null, false);
            }
            pendingDestroy.Clear();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            var routine = new Routine { Owner = owner, Body = body };
            Advance(routine);
            return new Coroutine();
        }

        private static bool IsRunning(MonoBehaviour script) =>
            !script.destroyed && script.enabled && script.gameObject.activeInHierarchy;

        private static IEnumerable<MonoBehaviour> Running() =>
            Hierarchy.SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(s => s.awoken && IsRunning(s));

        private static void Step(Func<Routine, bool> ready)
        {
            List<Routine> due = routines.Where(r => IsRunning(r.Owner) && ready(r)).ToList();
            routines = routines.Except(due).Where(r => !r.Owner.destroyed).ToList();
            due.ForEach(Advance);
        }

        private static void Advance(Routine routine)
        {
            if (!routine.Body.MoveNext())
            {
                return;
            }
            routine.Waiting = routine.Body.Current;
            if (routine.Waiting is WaitForSeconds wait)
            {
                routine.ResumeTime = Time.time + wait.Seconds;
            }
            routines.Add(routine);
        }

        /// <summary>
        /// Lifecycle methods are found by name, private or public, as the engine does.
        /// </summary>
        private static void Call(MonoBehaviour script, string method)
        {
            for (Type type = script.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (info != null)
                {
                    try
                    {
                        info.Invoke(script, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                    return;
                }
            }
        }
    }

    public sealed class Coroutine { }

    public sealed class WaitForEndOfFrame { }

    public sealed class WaitForSeconds
    {
        public readonly float Seconds;

        public WaitForSeconds(float seconds) => Seconds = seconds;
    }
}
