// Stand-in for the LeanTween tweening library (LeanTween, LTDescr, LeanTweenType): tweens interpolate every frame on
// EngineLoop.OnFrame (scaled time, or unscaled with setIgnoreTimeScale), with delays, easing, loops / ping-pong and
// completion callbacks. A tween whose object was destroyed stops silently.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
    notUsed,
    linear,
    easeInQuad,
    easeInOutQuad,
    easeInSine,
    easeOutSine,
    easeInOutSine,
    easeOutExpo,
    easeOutCirc,
    easeInBack,
    easeOutBack,
    punch
}

/// <summary>One running tween; the set* methods configure it and return it for chaining.</summary>
public class LTDescr
{
    /// <summary>Transform of the tweened object (null for a delayedCall without a GameObject).</summary>
    public Transform trans;

    internal UnityEngine.Object owner;       // destroyed => the tween stops (GameObject or component)
    internal GameObject gameObject;          // for cancel / isTweening
    internal float time;
    internal float delay;
    internal float passed;
    internal bool started;
    internal bool useUnscaledTime;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal int loopCount;                  // clamp loops: 0 = play once, <0 = forever, n = n plays
    internal int loopsDone;
    internal bool pingPong;
    internal int pingPongCycles;             // <=0 forever
    internal bool backwards;
    internal bool done;
    internal Action init;                    // captures the start values when the tween starts (after its delay)
    internal Action<float> apply;            // eased ratio -> property
    internal Action onComplete;
    internal Action<object> onCompleteObject;

    public LTDescr setDelay(float delay)
    {
        this.delay = delay;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    public LTDescr setEase(LeanTweenType easeType)
    {
        ease = easeType == LeanTweenType.notUsed ? LeanTweenType.linear : easeType;
        return this;
    }

    public LTDescr setEaseInQuad() { return setEase(LeanTweenType.easeInQuad); }
    public LTDescr setEaseInOutQuad() { return setEase(LeanTweenType.easeInOutQuad); }
    public LTDescr setEaseInSine() { return setEase(LeanTweenType.easeInSine); }
    public LTDescr setEaseOutSine() { return setEase(LeanTweenType.easeOutSine); }
    public LTDescr setEaseInOutSine() { return setEase(LeanTweenType.easeInOutSine); }
    public LTDescr setEaseOutExpo() { return setEase(LeanTweenType.easeOutExpo); }
    public LTDescr setEaseInBack() { return setEase(LeanTweenType.easeInBack); }
    public LTDescr setEaseOutBack() { return setEase(LeanTweenType.easeOutBack); }
    /// <summary>Shoots towards the target and oscillates back to the start value.</summary>
    public LTDescr setEasePunch() { return setEase(LeanTweenType.punch); }

    public LTDescr setIgnoreTimeScale(bool useUnScaledTime)
    {
        useUnscaledTime = useUnScaledTime;
        return this;
    }

    /// <summary>-1 (or any negative) repeats forever, n plays n times.</summary>
    public LTDescr setLoopCount(int loopCount)
    {
        this.loopCount = loopCount;
        pingPong = false;
        return this;
    }

    /// <summary>Goes to the target and back, forever.</summary>
    public LTDescr setLoopPingPong()
    {
        return setLoopPingPong(-1);
    }

    /// <summary>Goes to the target and back `loops` times (&lt;= 0: forever), then completes at the start value.</summary>
    public LTDescr setLoopPingPong(int loops)
    {
        pingPong = true;
        pingPongCycles = loops;
        loopCount = 0;
        return this;
    }

    internal bool OwnerDestroyed
    {
        get { return !ReferenceEquals(owner, null) && owner == null; }
    }
}

public class LeanTween
{
    private static readonly List<LTDescr> Active = new List<LTDescr>();
    private static bool _hooked;

    /// <summary>Number of tweens (delayed calls included) still running.</summary>
    public static int tweensRunning
    {
        get { return Active.Count; }
    }

    /// <summary>The running tweens that belong to an object (debug listing).</summary>
    public static LTDescr[] Tweens
    {
        get
        {
            var list = new List<LTDescr>();
            foreach (var t in Active)
            {
                if (!t.done && t.trans != null) list.Add(t);
            }
            return list.ToArray();
        }
    }

    // ------------------------------------------------------------------ queries / cancel

    public static bool isTweening(GameObject gameObject)
    {
        if (gameObject == null) return false;
        foreach (var t in Active)
        {
            if (!t.done && ReferenceEquals(t.gameObject, gameObject)) return true;
        }
        return false;
    }

    public static bool isTweening(RectTransform rect)
    {
        return rect != null && isTweening(rect.gameObject);
    }

    /// <summary>Stops every tween and delayed call on the object, without calling their completion.</summary>
    public static void cancel(GameObject gameObject)
    {
        if (ReferenceEquals(gameObject, null)) return;
        foreach (var t in Active)
        {
            if (ReferenceEquals(t.gameObject, gameObject)) t.done = true;
        }
        Active.RemoveAll(t => t.done);
    }

    public static void cancel(RectTransform rect)
    {
        if (rect == null) return;
        cancel(rect.gameObject);
    }

    // ------------------------------------------------------------------ delayed calls

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        var d = Create(null, null, delayTime);
        d.onComplete = callback;
        return d;
    }

    public static LTDescr delayedCall(float delayTime, Action<object> callback)
    {
        var d = Create(null, null, delayTime);
        d.onCompleteObject = callback;
        return d;
    }

    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
    {
        var d = Create(gameObject, gameObject, delayTime);
        d.onComplete = callback;
        return d;
    }

    // ------------------------------------------------------------------ value

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        var d = Create(gameObject, gameObject, time);
        d.apply = e => callOnUpdate(Mathf.LerpUnclamped(from, to, e));
        return d;
    }

    // ------------------------------------------------------------------ alpha

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        return Tween(canvasGroup != null ? canvasGroup.gameObject : null, canvasGroup, time, () => canvasGroup.alpha, v => canvasGroup.alpha = v, to, Mathf.LerpUnclamped);
    }

    // ------------------------------------------------------------------ position

    /// <summary>World position.</summary>
    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        return Tween(gameObject, gameObject, time, () => gameObject.transform.position, v => gameObject.transform.position = v, to, Vector3.LerpUnclamped);
    }

    /// <summary>UI position (anchoredPosition3D).</summary>
    public static LTDescr move(RectTransform rect, Vector3 to, float time)
    {
        return Tween(rect != null ? rect.gameObject : null, rect, time, () => rect.anchoredPosition3D, v => rect.anchoredPosition3D = v, to, Vector3.LerpUnclamped);
    }

    /// <summary>World position along a Bezier path given in groups of four points (point, handle, handle, point).</summary>
    public static LTDescr move(GameObject gameObject, Vector3[] to, float time)
    {
        var curve = PathCurve.Bezier(to);
        var d = Create(gameObject, gameObject, time);
        d.apply = e => gameObject.transform.position = curve.Evaluate(e);
        return d;
    }

    /// <summary>World position along a Catmull-Rom spline; the first and last points only shape the ends.</summary>
    public static LTDescr moveSpline(GameObject gameObject, Vector3[] to, float time)
    {
        var curve = PathCurve.Spline(to);
        var d = Create(gameObject, gameObject, time);
        d.apply = e => gameObject.transform.position = curve.Evaluate(e);
        return d;
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        return Tween(gameObject, gameObject, time, () => gameObject.transform.localPosition, v => gameObject.transform.localPosition = v, to, Vector3.LerpUnclamped);
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        return Tween(gameObject, gameObject, time, () => gameObject.transform.localPosition.y, v =>
        {
            var p = gameObject.transform.localPosition;
            p.y = v;
            gameObject.transform.localPosition = p;
        }, to, Mathf.LerpUnclamped);
    }

    /// <summary>UI: anchoredPosition.y.</summary>
    public static LTDescr moveY(RectTransform rect, float to, float time)
    {
        return Tween(rect != null ? rect.gameObject : null, rect, time, () => rect.anchoredPosition.y, v =>
        {
            var p = rect.anchoredPosition;
            p.y = v;
            rect.anchoredPosition = p;
        }, to, Mathf.LerpUnclamped);
    }

    // ------------------------------------------------------------------ scale

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        return Tween(gameObject, gameObject, time, () => gameObject.transform.localScale, v => gameObject.transform.localScale = v, to, Vector3.LerpUnclamped);
    }

    public static LTDescr scale(RectTransform rect, Vector3 to, float time)
    {
        return Tween(rect != null ? rect.gameObject : null, rect, time, () => rect.localScale, v => rect.localScale = v, to, Vector3.LerpUnclamped);
    }

    /// <summary>UI size (sizeDelta).</summary>
    public static LTDescr size(RectTransform rect, Vector2 to, float time)
    {
        return Tween(rect != null ? rect.gameObject : null, rect, time, () => rect.sizeDelta, v => rect.sizeDelta = v, to, Vector2.LerpUnclamped);
    }

    // ------------------------------------------------------------------ rotation

    /// <summary>Local Euler angles, each axis the short way round.</summary>
    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time)
    {
        var d = Create(gameObject, gameObject, time);
        Vector3 from = Vector3.zero;
        Vector3 target = to;
        d.init = () =>
        {
            from = gameObject.transform.localEulerAngles;
            target = new Vector3(
                from.x + Mathf.DeltaAngle(from.x, to.x),
                from.y + Mathf.DeltaAngle(from.y, to.y),
                from.z + Mathf.DeltaAngle(from.z, to.z));
        };
        d.apply = e => gameObject.transform.localRotation = Quaternion.Euler(Vector3.LerpUnclamped(from, target, e));
        return d;
    }

    /// <summary>Turns the object by `add` degrees about a world axis through its own pivot.</summary>
    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
    {
        var d = Create(gameObject, gameObject, time);
        Quaternion start = Quaternion.identity;
        d.init = () => start = gameObject.transform.rotation;
        d.apply = e => gameObject.transform.rotation = Quaternion.AngleAxis(add * e, axis) * start;
        return d;
    }

    /// <summary>Turns the object by `add` degrees about one of its own (local) axes.</summary>
    public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float add, float time)
    {
        var d = Create(gameObject, gameObject, time);
        Quaternion start = Quaternion.identity;
        d.init = () => start = gameObject.transform.localRotation;
        d.apply = e => gameObject.transform.localRotation = start * Quaternion.AngleAxis(add * e, axis);
        return d;
    }

    // ------------------------------------------------------------------ engine side

    /// <summary>A tween of a value from what it is when the tween starts to `to`.</summary>
    private static LTDescr Tween<T>(GameObject gameObject, UnityEngine.Object owner, float time, Func<T> read, Action<T> write, T to, Func<T, T, float, T> lerp)
    {
        var d = Create(gameObject, owner, time);
        T from = default(T);
        d.init = () => from = read();
        d.apply = e => write(lerp(from, to, e));
        return d;
    }

    private static LTDescr Create(GameObject gameObject, UnityEngine.Object owner, float time)
    {
        Hook();
        var d = new LTDescr
        {
            gameObject = gameObject,
            owner = owner,
            trans = gameObject != null ? gameObject.transform : null,
            time = time
        };
        if (!ReferenceEquals(owner, null) && owner == null)
        {
            Debug.LogWarning("LeanTween: tween on a destroyed object ignored");
            d.done = true;
            return d;
        }
        Active.Add(d);
        return d;
    }

    private static void Hook()
    {
        if (_hooked) return;
        _hooked = true;
        EngineLoop.OnFrame += Update;
        EngineLoop.OnReset += () => Active.Clear(); // a fresh engine has no tweens of the last one
    }

    private static void Update()
    {
        if (Active.Count == 0) return;
        var snapshot = Active.ToArray();
        foreach (var t in snapshot)
        {
            if (t.done) continue;
            if (t.OwnerDestroyed)
            {
                t.done = true;
                continue;
            }
            float dt = t.useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            try
            {
                Advance(t, dt);
            }
            catch (Exception e)
            {
                t.done = true;
                Debug.LogException(e);
            }
        }
        Active.RemoveAll(t => t.done);
    }

    private static void Advance(LTDescr t, float dt)
    {
        if (t.delay > 0f)
        {
            t.delay -= dt;
            if (t.delay > 0f) return;
            dt = -t.delay;
            t.delay = 0f;
        }
        if (!t.started)
        {
            t.started = true;
            if (t.init != null) t.init();
        }
        t.passed += dt;

        while (true)
        {
            float ratio = t.time <= 0f ? 1f : Mathf.Clamp01(t.passed / t.time);
            float along = t.backwards ? 1f - ratio : ratio;
            if (t.apply != null) t.apply(Ease(t.ease, along));
            if (ratio < 1f) return;

            float overflow = t.time <= 0f ? 0f : t.passed - t.time;
            if (t.pingPong)
            {
                if (!t.backwards)
                {
                    t.backwards = true;
                }
                else
                {
                    t.backwards = false;
                    t.loopsDone++;
                    if (t.pingPongCycles > 0 && t.loopsDone >= t.pingPongCycles)
                    {
                        Complete(t);
                        return;
                    }
                }
            }
            else if (t.loopCount < 0 || (t.loopCount > 0 && ++t.loopsDone < t.loopCount))
            {
                // next loop starts again from the start values
            }
            else
            {
                Complete(t);
                return;
            }
            if (t.time <= 0f) return; // zero-length loops: one pass per frame
            t.passed = overflow;
            if (overflow <= 0f) return;
        }
    }

    private static void Complete(LTDescr t)
    {
        t.done = true;
        if (t.onComplete != null) t.onComplete();
        // The object callback always receives null in this stub, while real LeanTween passes
        // whatever value was set with setOnCompleteParam, which this stub does not offer.
        if (t.onCompleteObject != null) t.onCompleteObject(null);
    }

    internal static float Ease(LeanTweenType type, float t)
    {
        const float c1 = 1.70158f;
        const float c3 = c1 + 1f;
        switch (type)
        {
            case LeanTweenType.easeInQuad:
                return t * t;
            case LeanTweenType.easeInOutQuad:
                return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
            case LeanTweenType.easeInSine:
                return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case LeanTweenType.easeOutSine:
                return Mathf.Sin(t * Mathf.PI / 2f);
            case LeanTweenType.easeInOutSine:
                return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
            case LeanTweenType.easeOutExpo:
                return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            case LeanTweenType.easeOutCirc:
                return Mathf.Sqrt(Mathf.Max(0f, 1f - (t - 1f) * (t - 1f)));
            case LeanTweenType.easeInBack:
                return c3 * t * t * t - c1 * t * t;
            case LeanTweenType.easeOutBack:
                return 1f + c3 * Mathf.Pow(t - 1f, 3f) + c1 * Mathf.Pow(t - 1f, 2f);
            case LeanTweenType.punch:
                // reaches the target early, swings past the start a little and settles back at 0
                return t <= 0f || t >= 1f ? 0f : Mathf.Sin(t * Mathf.PI * 3f) * (1f - t) * 1.2f;
            default:
                return t;
        }
    }

    /// <summary>A path sampled densely and walked by distance, so speed is even along it.</summary>
    private sealed class PathCurve
    {
        private readonly List<Vector3> _points = new List<Vector3>();
        private readonly List<float> _distances = new List<float>();

        private PathCurve() { }

        private const int SamplesPerSegment = 24;

        public static PathCurve Bezier(Vector3[] pts)
        {
            var c = new PathCurve();
            if (pts == null || pts.Length == 0) return c;
            if (pts.Length < 4 || pts.Length % 4 != 0)
            {
                Debug.LogError("LeanTween: a Bezier path needs groups of 4 points; moving along the points instead");
                foreach (var p in pts) c.Add(p);
                return c;
            }
            for (int g = 0; g < pts.Length; g += 4)
            {
                // This stub reads each group as point, start handle, end handle, point, whereas
                // real LeanTween documents its Bezier groups as start point, end control, start
                // control, end point, so the same array bends differently here.
                Vector3 p0 = pts[g], c1 = pts[g + 1], c2 = pts[g + 2], p1 = pts[g + 3];
                for (int s = (g == 0 ? 0 : 1); s <= SamplesPerSegment; s++)
                {
                    float t = s / (float)SamplesPerSegment;
                    float u = 1f - t;
                    c.Add(p0 * (u * u * u) + c1 * (3f * u * u * t) + c2 * (3f * u * t * t) + p1 * (t * t * t));
                }
            }
            return c;
        }

        public static PathCurve Spline(Vector3[] pts)
        {
            var c = new PathCurve();
            if (pts == null || pts.Length == 0) return c;
            if (pts.Length < 4)
            {
                Debug.LogError("LeanTween: a spline needs at least 4 points; moving along the points instead");
                foreach (var p in pts) c.Add(p);
                return c;
            }
            for (int i = 1; i < pts.Length - 2; i++)
            {
                Vector3 p0 = pts[i - 1], p1 = pts[i], p2 = pts[i + 1], p3 = pts[i + 2];
                for (int s = (i == 1 ? 0 : 1); s <= SamplesPerSegment; s++)
                {
                    float t = s / (float)SamplesPerSegment;
                    float t2 = t * t, t3 = t2 * t;
                    c.Add(0.5f * ((2f * p1) + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (-p0 + 3f * p1 - 3f * p2 + p3) * t3));
                }
            }
            return c;
        }

        private void Add(Vector3 p)
        {
            float d = _points.Count == 0 ? 0f : _distances[_distances.Count - 1] + Vector3.Distance(_points[_points.Count - 1], p);
            _points.Add(p);
            _distances.Add(d);
        }

        public Vector3 Evaluate(float ratio)
        {
            if (_points.Count == 0) return Vector3.zero;
            if (_points.Count == 1) return _points[0];
            float total = _distances[_distances.Count - 1];
            if (total <= 0f) return _points[_points.Count - 1];
            float target = Mathf.Clamp01(ratio) * total;
            int lo = 0, hi = _distances.Count - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (_distances[mid] <= target) lo = mid; else hi = mid;
            }
            float span = _distances[hi] - _distances[lo];
            float f = span <= 0f ? 0f : (target - _distances[lo]) / span;
            return Vector3.LerpUnclamped(_points[lo], _points[hi], f);
        }
    }
}
