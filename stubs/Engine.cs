// Not Unity API: the stand-in's own frame driver, doing what the engine's player loop would. Each Step
// advances stand-in time by Time.deltaTime, runs Start once before a behaviour's first Update, then
// Update and the waiting coroutines, then carries out the destroys that are due. Reset destroys every
// object, for tests.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int wakeFrame;
            public float wakeTime;
        }

        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<(Object obj, float due)> doomed = new List<(Object, float)>();

        public static void Step()
        {
            Time.frameCount++;
            Time.time += Time.deltaTime;
            var running = Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled).ToList();
            foreach (MonoBehaviour b in running.Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in running.Where(b => !b.destroyed)) Call(b, "Update");
            foreach (Routine r in routines.ToList())
                if (Time.frameCount >= r.wakeFrame && Time.time >= r.wakeTime && !Advance(r)) routines.Remove(r);
            foreach (var d in doomed.Where(d => d.due <= Time.time).ToList())
            {
                doomed.Remove(d);
                DestroyNow(d.obj);
            }
        }

        public static void Reset()
        {
            foreach (Object o in Object.live.ToList()) DestroyNow(o);
            routines.Clear();
            doomed.Clear();
            Time.time = 0f;
            Time.frameCount = 0;
            Shader.KnowDefaults();
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            var r = new Routine { owner = owner, body = body };
            if (Advance(r)) routines.Add(r);
        }

        // Runs a coroutine to its next yield; false once it has ended or its behaviour is gone.
        static bool Advance(Routine r)
        {
            if (r.owner.destroyed || !r.body.MoveNext()) return false;
            r.wakeFrame = Time.frameCount + 1;
            r.wakeTime = r.body.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
            return true;
        }

        internal static void Awaken(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (MonoBehaviour b in go.transform.GetComponentsInChildren<MonoBehaviour>())
            {
                if (b.awoke || !b.gameObject.activeInHierarchy) continue;
                b.awoke = true;
                Call(b, "Awake");
            }
        }

        // Finds Awake, Start or Update by name, private ones too, as Unity does.
        static void Call(MonoBehaviour b, string method)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, flags, null, System.Type.EmptyTypes, null);
                if (m == null) continue;
                m.Invoke(b, null);
                return;
            }
        }

        internal static void DestroyLater(Object obj, float t) => doomed.Add((obj, Time.time + t));

        // Destroying a GameObject takes its children and components with it.
        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            obj.destroyed = true;
            Object.live.Remove(obj);
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                go.transform.SetParent(null, false);
                foreach (Component c in go.components.ToList()) DestroyNow(c);
            }
            else if (obj is Component c) c.gameObject.components.Remove(c);
        }
    }
}
