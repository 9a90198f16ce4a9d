// Stand-in for the Unity engine's player loop, Time and coroutines: plain and deterministic; Unity is
// not rebuilt. EngineLoop is the host's side (the example and tests call it, src never does).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        internal static bool inFixedStep;
        /// <summary>
        /// Time.time keeps the frame's time during fixed steps in this stub, whereas Unity returns
        /// Time.fixedTime when it is read inside FixedUpdate.
        /// </summary>
        public static float time { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float unscaledTime => time;
        public static float unscaledDeltaTime => deltaTime;
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Every frame advances time by this fixed amount, so runs repeat exactly. Unity instead
        /// measures the real time each frame took.
        /// </summary>
        internal static float frameDeltaTime = 0.02f;
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate) => _predicate = predicate;

        public override bool keepWaiting => !_predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitFor;
        internal float resumeAt;
        internal int yieldedFrame;
        internal int yieldedFixedStep;
        internal bool done;
    }

    /// <summary>The host's driver of the player loop: frames, fixed steps, coroutines, and the scene reset.</summary>
    public static class EngineLoop
    {
        private static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly HashSet<MonoBehaviour> Awake = new HashSet<MonoBehaviour>();
        private static readonly HashSet<MonoBehaviour> Started = new HashSet<MonoBehaviour>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> MessageCache = new Dictionary<(Type, string), MethodInfo>();
        private static int _fixedSteps;

        /// <summary>Called by the physics stand-in each fixed step while Physics.autoSimulation is on.</summary>
        public static Action<float> PhysicsStep;

        /// <summary>Seconds one frame advances Time.time by.</summary>
        public static float FrameStep
        {
            get => Time.frameDeltaTime;
            set => Time.frameDeltaTime = value;
        }

        /// <summary>Destroys every object of the scene and sets time back to zero.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.All.Where(g => g.transform.parent == null).ToList()) Object.Destroy(go);
            GameObject.All.Clear();
            Behaviours.Clear();
            Awake.Clear();
            Started.Clear();
            Coroutines.Clear();
            Time.time = Time.fixedTime = 0f;
            Time.frameCount = 0;
            _fixedSteps = 0;
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) RunFrame();
        }

        /// <summary>Runs frames until the condition holds; false when maxFrames ran out first.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                RunFrame();
            }
            return condition();
        }

        public static void RunFrame()
        {
            Time.frameCount++;
            Time.time += Time.frameDeltaTime;
            foreach (var mb in Live())
            {
                if (Awake.Contains(mb) && mb.enabled && Started.Add(mb)) Send(mb, "Start", null);
            }
            // The stub runs every fixed step the frame's time allows, with no cap. Unity limits
            // how far fixed time may catch up in one frame through Time.maximumDeltaTime.
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.inFixedStep = true;
                Time.fixedTime += Time.fixedDeltaTime;
                _fixedSteps++;
                foreach (var mb in Live().Where(m => m.enabled)) Send(mb, "FixedUpdate", null);
                if (Physics.autoSimulation) PhysicsStep?.Invoke(Time.fixedDeltaTime);
                RunCoroutines(w => w is WaitForFixedUpdate, c => c.yieldedFixedStep < _fixedSteps);
                Time.inFixedStep = false;
            }
            foreach (var mb in Live().Where(m => m.enabled && Started.Contains(m))) Send(mb, "Update", null);
            RunCoroutines(w => !(w is WaitForFixedUpdate) && !(w is WaitForEndOfFrame), c => c.yieldedFrame < Time.frameCount);
            foreach (var mb in Live().Where(m => m.enabled && Started.Contains(m))) Send(mb, "LateUpdate", null);
            // Coroutines waiting on WaitForEndOfFrame resume right after LateUpdate here, since
            // nothing is rendered. In Unity they resume after the frame has been rendered.
            RunCoroutines(w => w is WaitForEndOfFrame, c => true);
        }

        private static List<MonoBehaviour> Live() =>
            Behaviours.Where(m => !m.destroyed && m.gameObject != null && m.gameObject.activeInHierarchy).ToList();

        internal static void Register(MonoBehaviour mb)
        {
            if (!Behaviours.Contains(mb)) Behaviours.Add(mb);
        }

        internal static bool IsAwake(MonoBehaviour mb) => Awake.Contains(mb);

        internal static void Activate(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            if (Awake.Add(mb)) Send(mb, "Awake", null);
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Send(mb, "OnEnable", null);
        }

        internal static void Deactivate(Component c)
        {
            if (!(c is MonoBehaviour mb) || !Awake.Contains(mb)) return;
            Coroutines.RemoveAll(co => co.owner == mb && (co.done = true));
            if (mb.enabled) Send(mb, "OnDisable", null);
        }

        internal static void Destroyed(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            if (Awake.Contains(mb)) Send(mb, "OnDestroy", null);
            Behaviours.Remove(mb);
            Coroutines.RemoveAll(co => co.owner == mb && (co.done = true));
        }

        /// <summary>Finds a message by name on the type or its bases, private ones too, as Unity does.</summary>
        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (MessageCache.TryGetValue((type, name), out var cached)) return cached;
            MethodInfo found = null;
            for (var t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                    .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
            }
            return MessageCache[(type, name)] = found;
        }

        /// <summary>Invokes a message; returns false when the object has none of that name.</summary>
        public static bool Send(Object target, string name, object argument)
        {
            var method = FindMessage(target.GetType(), name);
            if (method == null) return false;
            object result;
            try
            {
                result = method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return true;
            }
            if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
            return true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine };
            Coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine coroutine, IEnumerator routine)
        {
            foreach (var co in Coroutines.Where(c => c.owner == owner && (coroutine == null && routine == null || c == coroutine || c.routine == routine)).ToList())
            {
                co.done = true;
                Coroutines.Remove(co);
            }
        }

        private static void RunCoroutines(Func<object, bool> phase, Func<Coroutine, bool> due)
        {
            foreach (var co in Coroutines.ToList())
            {
                if (co.done || !phase(co.waitFor) || !due(co)) continue;
                bool ready = co.waitFor switch
                {
                    WaitForSeconds _ => Time.time >= co.resumeAt - 1e-5f,
                    Coroutine child => child.done,
                    CustomYieldInstruction custom => !custom.keepWaiting,
                    _ => true
                };
                if (ready) Advance(co);
            }
        }

        private static void Advance(Coroutine co)
        {
            while (true)
            {
                bool moved;
                try
                {
                    moved = co.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    moved = false;
                }
                if (!moved || co.done)
                {
                    co.done = true;
                    Coroutines.Remove(co);
                    return;
                }
                var current = co.routine.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    current = StartCoroutine(co.owner, nested);
                    if (current == null || ((Coroutine)current).done) continue;
                }
                co.waitFor = current;
                co.yieldedFrame = Time.frameCount;
                co.yieldedFixedStep = _fixedSteps;
                if (current is WaitForSeconds wait) co.resumeAt = Time.time + wait.seconds;
                return;
            }
        }
    }
}
