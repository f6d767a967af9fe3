// The engine's frame loop, as a stand-in: one Step advances one frame of a given length
// (a swiping finger's step, Start, Update, Invoke, coroutines, LateUpdate, the canvas update (the
// marked UI layouts, then the dirty graphics), end of frame, deferred Destroy), plus the coroutine
// machinery, the yield instructions and Time. The host and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class FrameLoop
    {
        internal class Invocation { public string MethodName; public float Due; public float RepeatRate; }

        static readonly List<KeyValuePair<Object, float>> s_destroys = new List<KeyValuePair<Object, float>>();
        static readonly HashSet<MonoBehaviour> s_invokers = new HashSet<MonoBehaviour>();

        /// <summary>True once Application.Quit has been called.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Runs frames of the given length until the given time has passed or the game quits.</summary>
        public static void Run(float seconds, float frameLength = 1f / 30f)
        {
            for (float t = 0; t < seconds && !QuitRequested; t += frameLength) Step(frameLength);
        }

        /// <summary>Advances one frame of the given length.</summary>
        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            foreach (var op in s_pending.ToArray()) if (op.isDone) s_pending.Remove(op);
            if (s_gesture.Count > 0) s_gesture.Dequeue()();
            foreach (var b in LiveBehaviours())
                if (b.m_awakened && !b.m_started) { b.m_started = true; Messages.Send(b, "Start"); }
            foreach (var b in LiveBehaviours()) if (b.m_started) Messages.Send(b, "Update");
            RunInvokes();
            RunCoroutines(false);
            foreach (var b in LiveBehaviours()) if (b.m_started) Messages.Send(b, "LateUpdate");
            UI.CanvasUpdateRegistry.PerformUpdate();
            RunCoroutines(true);
            // Deferred destroys run after the canvas update and the end-of-frame coroutines,
            // unlike Unity, which finishes them before rendering.
            RunDestroys();
            Input.ReleaseKeys();
        }

        /// <summary>A key the device sends (the back key is Escape): down for the next frame.</summary>
        public static void PressKey(KeyCode key) { Input.PressKey(key); }

        /// <summary>Fingers held on the screen, still, until another count is held (0 lifts them).</summary>
        public static void HoldFingers(int count) { Input.HoldFingers(count); }

        /// <summary>A tap on the object, as the event system sends it: pointer down, up, then click, to its active handlers.</summary>
        public static void Tap(GameObject target)
        {
            var data = new EventSystems.PointerEventData(EventSystems.EventSystem.current);
            foreach (var handler in Handlers<EventSystems.IPointerDownHandler>(target)) handler.OnPointerDown(data);
            foreach (var handler in Handlers<EventSystems.IPointerUpHandler>(target)) handler.OnPointerUp(data);
            foreach (var handler in Handlers<EventSystems.IPointerClickHandler>(target)) handler.OnPointerClick(data);
        }

        static readonly Queue<Action> s_gesture = new Queue<Action>();

        /// <summary>
        /// A finger swiped across the object, a step a frame before the frame's updates, as the device
        /// and the event system report it: the touch begins at from (pointer down), moves to to over the
        /// frames (the object's drag begins, then follows it) and ends (pointer up, the drag ends); the
        /// next frame it is lifted.
        /// </summary>
        public static void Swipe(GameObject target, Vector2 from, Vector2 to, int frames = 6)
        {
            var data = new EventSystems.PointerEventData(EventSystems.EventSystem.current) { position = from };
            s_gesture.Enqueue(() =>
            {
                Input.SetTouch(TouchPhase.Began, from);
                foreach (var handler in Handlers<EventSystems.IPointerDownHandler>(target)) handler.OnPointerDown(data);
            });
            for (int i = 1; i <= frames; i++)
            {
                var position = Vector2.Lerp(from, to, (float)i / frames);
                bool first = i == 1;
                s_gesture.Enqueue(() =>
                {
                    Input.SetTouch(TouchPhase.Moved, position);
                    data.position = position;
                    if (first) foreach (var handler in Handlers<EventSystems.IBeginDragHandler>(target)) handler.OnBeginDrag(data);
                    foreach (var handler in Handlers<EventSystems.IDragHandler>(target)) handler.OnDrag(data);
                });
            }
            s_gesture.Enqueue(() =>
            {
                Input.SetTouch(TouchPhase.Ended, to);
                foreach (var handler in Handlers<EventSystems.IPointerUpHandler>(target)) handler.OnPointerUp(data);
                foreach (var handler in Handlers<EventSystems.IEndDragHandler>(target)) handler.OnEndDrag(data);
            });
            s_gesture.Enqueue(() => Input.HoldFingers(0));
        }

        static IEnumerable<T> Handlers<T>(GameObject target)
        {
            return target.GetComponents<T>().Where(h => ((Behaviour)(object)h).isActiveAndEnabled).ToArray();
        }

        static IEnumerable<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in GameObject.s_all.ToArray())
            {
                if (go.m_isAsset || !go.activeInHierarchy) continue;
                foreach (var c in go.m_components)
                {
                    var mb = c as MonoBehaviour;
                    if (mb != null && mb.enabled && !mb.m_destroyed) list.Add(mb);
                }
            }
            return list.Where(b => !b.m_destroyed && b.isActiveAndEnabled);
        }

        static IEnumerable<MonoBehaviour> AllActiveBehaviours()
        {
            return GameObject.s_all.ToArray().Where(g => !g.m_isAsset && g.activeInHierarchy)
                .SelectMany(g => g.m_components.OfType<MonoBehaviour>().ToArray());
        }

        /// <summary>Sends OnApplicationPause (and OnApplicationFocus) to every active behaviour, as the OS does.</summary>
        public static void SendApplicationPause(bool paused)
        {
            foreach (var b in AllActiveBehaviours()) Messages.Send(b, "OnApplicationPause", paused);
            foreach (var b in AllActiveBehaviours()) Messages.Send(b, "OnApplicationFocus", !paused);
        }

        internal static void SendApplicationQuit()
        {
            foreach (var b in AllActiveBehaviours()) Messages.Send(b, "OnApplicationQuit");
        }

        /// <summary>Destroys every object and resets time and the loaded scene: a fresh engine (for tests).</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.s_all.Where(g => g.transform.parent == null).ToArray()) go.DestroyNow();
            GameObject.s_all.Clear();
            s_destroys.Clear();
            s_invokers.Clear();
            s_pending.Clear();
            s_gesture.Clear();
            Resources.ClearCache();
            SceneManagement.SceneManager.Reset();
            UI.CanvasUpdateRegistry.Reset();
            PlayerPrefs.Reload();
            Time.Reset();
            Input.ReleaseKeys();
            Social.Reset();
            Input.HoldFingers(0);
            QuitRequested = false;
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void RunDestroys()
        {
            foreach (var d in s_destroys.Where(d => d.Value <= Time.time).ToArray())
            {
                s_destroys.Remove(d);
                if (Object.IsAlive(d.Key)) d.Key.DestroyNow();
            }
        }

        static readonly List<AsyncOperation> s_pending = new List<AsyncOperation>();
        /// <summary>An operation that completes on its own (a scene load) is polled each frame.</summary>
        internal static void Pending(AsyncOperation op) { s_pending.Add(op); }

        internal static void RegisterInvoker(MonoBehaviour b) { s_invokers.Add(b); }

        static void RunInvokes()
        {
            foreach (var b in s_invokers.ToArray())
            {
                if (b.m_destroyed) { s_invokers.Remove(b); continue; }
                if (!b.isActiveAndEnabled) continue;
                foreach (var inv in b.m_invokes.Where(i => i.Due <= Time.time).ToArray())
                {
                    if (inv.RepeatRate > 0) inv.Due += inv.RepeatRate; else b.m_invokes.Remove(inv);
                    Messages.Call(b, inv.MethodName, null);
                }
                if (b.m_invokes.Count == 0) s_invokers.Remove(b);
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var go in GameObject.s_all.ToArray())
                foreach (var b in go.m_components.OfType<MonoBehaviour>().ToArray())
                    foreach (var c in b.m_coroutines.ToArray())
                        if (!c.m_done && c.ReadyToResume(endOfFrame)) c.Advance();
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        internal string m_methodName;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        object m_waitingOn;
        float m_waitUntil;
        int m_frameYielded;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_root = routine;
            m_stack.Push(routine);
        }

        internal void Stop() { m_done = true; m_stack.Clear(); }

        internal bool ReadyToResume(bool endOfFrame)
        {
            var w = m_waitingOn;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            // No fixed-step loop runs here, so WaitForFixedUpdate resumes on the next frame like
            // yield null, unlike Unity, which resumes after the next FixedUpdate.
            if (w == null || w is WaitForFixedUpdate) return Time.frameCount > m_frameYielded;
            if (w is WaitForSeconds) return Time.time >= m_waitUntil;
            if (w is Coroutine) return ((Coroutine)w).m_done;
            if (w is CustomYieldInstruction) return Time.frameCount > m_frameYielded && !((CustomYieldInstruction)w).keepWaiting;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            return Time.frameCount > m_frameYielded;
        }

        internal void Advance()
        {
            while (!m_done)
            {
                var top = m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                // Stopped from within its own step (its object deactivated or destroyed).
                if (m_done) return;
                if (!moved)
                {
                    m_stack.Pop();
                    if (m_stack.Count == 0) { Finish(); return; }
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator) { m_stack.Push((IEnumerator)current); continue; }
                m_waitingOn = current;
                m_frameYielded = Time.frameCount;
                var seconds = current as WaitForSeconds;
                if (seconds != null) m_waitUntil = Time.time + seconds.m_Seconds;
                return;
            }
        }

        void Finish()
        {
            m_done = true;
            m_stack.Clear();
            m_owner.m_coroutines.Remove(this);
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting { get { return !m_predicate(); } }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting { get { return m_predicate(); } }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_until;
        public WaitForSecondsRealtime(float time) { m_until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_until; } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> m_isDone = () => true;
        internal Func<float> m_progress;
        public bool isDone { get { return m_isDone(); } }
        public float progress { get { return m_progress != null ? m_progress() : (isDone ? 1f : 0f); } }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else m_completed += value; }
            remove { m_completed -= value; }
        }
        Action<AsyncOperation> m_completed;
        internal void InvokeCompleted() { var c = m_completed; m_completed = null; if (c != null) c(this); }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get { return time - s_levelLoadTime; } }
        /// <summary>
        /// Stored only: no fixed step reads it in this stub, unlike Unity, where it sets the
        /// physics step length.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Equals deltaTime in this stub, unlike Unity, which smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Stored only: Advance never clamps deltaTime to it, unlike Unity, which caps each frame's
        /// deltaTime at this value.
        /// </summary>
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        static float s_levelLoadTime;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledTime += dt;
            // Advances by the stepped frame length rather than by wall-clock time as in Unity, so
            // WaitForSecondsRealtime also follows the steps.
            realtimeSinceStartup += dt;
        }
        internal static void LevelLoaded() { s_levelLoadTime = time; }
        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = s_levelLoadTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
