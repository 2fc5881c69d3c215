// Stand-in for iTween: each tween is an iTween component on its target, run over frames by the engine's frame loop
// with scaled time. "oncomplete" / "onupdate" are delegates (Action, Action<object>) or method names sent with
// SendMessage to the target (or to "oncompletetarget" / "onupdatetarget"). "orienttopath" is accepted and not applied.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { easeInQuad, easeInCubic, easeInCirc, easeOutCirc, easeOutExpo, easeInBack, easeOutBack, linear }

    enum Kind { Move, Scale, Rotate, Shake, Value }

    Kind m_Kind;
    Hashtable m_Args;
    float m_Time, m_Elapsed, m_FromValue, m_ToValue;
    EaseType m_Ease;
    bool m_Local;
    Vector3 m_From, m_To;
    Vector3[] m_Path;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable h = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
        return h;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        iTween t = Launch(target, args, Kind.Move);
        t.m_From = t.Position;
        // With a path, the tween starts from the path's first point, not the current position;
        // real iTween's default "movetopath" first curves from the current position to the path's
        // start.
        t.m_Path = args["path"] as Vector3[];
        t.m_To = t.m_Path != null && t.m_Path.Length > 0 ? t.m_Path[t.m_Path.Length - 1] : Pick(args, t.m_From);
    }

    /// <summary>Moves the target at once to the given x/y/z and tweens it back to where it was.</summary>
    public static void MoveFrom(GameObject target, Hashtable args)
    {
        iTween t = Launch(target, args, Kind.Move);
        t.m_To = t.Position;
        t.m_From = Pick(args, t.m_To);
        t.Position = t.m_From;
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        iTween t = Launch(target, args, Kind.Scale);
        t.m_From = target.transform.localScale;
        t.m_To = Pick(args, t.m_From);
    }

    public static void RotateTo(GameObject target, Hashtable args)
    {
        iTween t = Launch(target, args, Kind.Rotate);
        t.m_From = t.m_Local ? target.transform.localEulerAngles : target.transform.eulerAngles;
        t.m_To = Pick(args, t.m_From);
    }

    /// <summary>Shakes by up to x/y/z around the start position, less as time goes on, and ends where it began.</summary>
    public static void ShakePosition(GameObject target, Hashtable args)
    {
        iTween t = Launch(target, args, Kind.Shake);
        t.m_From = t.Position;
        t.m_To = Pick(args, Vector3.zero);
    }

    /// <summary>Tweens a number from "from" to "to", handing each value to "onupdate".</summary>
    public static void ValueTo(GameObject target, Hashtable args)
    {
        iTween t = Launch(target, args, Kind.Value);
        // Only numbers are tweened here; real iTween's ValueTo also takes Vector2, Vector3, Color
        // and Rect values.
        t.m_FromValue = Convert.ToSingle(args["from"]);
        t.m_ToValue = Convert.ToSingle(args["to"]);
    }

    /// <summary>Stops every tween on the target; their callbacks are not called.</summary>
    public static void Stop(GameObject target)
    {
        foreach (iTween t in target.GetComponents<iTween>())
        {
            t.enabled = false;
            Destroy(t);
        }
    }

    static iTween Launch(GameObject target, Hashtable args, Kind kind)
    {
        // Earlier tweens on the target keep running; real iTween stops an older tween of the same
        // kind when a new one starts.
        iTween t = target.AddComponent<iTween>();
        t.m_Kind = kind;
        t.m_Args = args;
        // Only "time" sets the length; real iTween's "delay", "speed" and "looptype" are not read.
        t.m_Time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
        t.m_Ease = args.ContainsKey("easetype") ? (EaseType)args["easetype"] : EaseType.easeOutExpo;
        t.m_Local = args.ContainsKey("islocal") && (bool)args["islocal"];
        return t;
    }

    static Vector3 Pick(Hashtable args, Vector3 v)
    {
        if (args.ContainsKey("x")) v.x = Convert.ToSingle(args["x"]);
        if (args.ContainsKey("y")) v.y = Convert.ToSingle(args["y"]);
        if (args.ContainsKey("z")) v.z = Convert.ToSingle(args["z"]);
        return v;
    }

    Vector3 Position
    {
        get { return m_Local ? transform.localPosition : transform.position; }
        set { if (m_Local) transform.localPosition = value; else transform.position = value; }
    }

    void Update()
    {
        m_Elapsed += Time.deltaTime;
        float t = m_Time <= 0f ? 1f : Mathf.Clamp01(m_Elapsed / m_Time);
        float e = Ease(m_Ease, t);
        object value = null;
        switch (m_Kind)
        {
            case Kind.Move: Position = m_Path != null && m_Path.Length > 1 ? OnPath(m_Path, e) : Vector3.LerpUnclamped(m_From, m_To, e); break;
            case Kind.Scale: transform.localScale = Vector3.LerpUnclamped(m_From, m_To, e); break;
            case Kind.Rotate:
                Vector3 r = new Vector3(Angle(m_From.x, m_To.x, e), Angle(m_From.y, m_To.y, e), Angle(m_From.z, m_To.z, e));
                if (m_Local) transform.localEulerAngles = r; else transform.eulerAngles = r;
                break;
            case Kind.Shake:
                Vector3 a = m_To * (1f - t);
                Position = t < 1f ? m_From + new Vector3(UnityEngine.Random.Range(-a.x, a.x), UnityEngine.Random.Range(-a.y, a.y), UnityEngine.Random.Range(-a.z, a.z)) : m_From;
                break;
            case Kind.Value: value = Mathf.LerpUnclamped(m_FromValue, m_ToValue, e); break;
        }
        Callback("onupdate", value);
        if (t < 1f) return;
        enabled = false;
        Destroy(this);
        // No argument is passed; real iTween's "oncompleteparams" is not read.
        Callback("oncomplete", null);
    }

    void Callback(string key, object value)
    {
        object cb = m_Args[key];
        if (cb is Action) ((Action)cb)();
        else if (cb is Action<object>) ((Action<object>)cb)(value);
        else if (cb is string)
        {
            GameObject target = m_Args[key + "target"] as GameObject ?? gameObject;
            if (value != null) target.SendMessage((string)cb, value, SendMessageOptions.DontRequireReceiver);
            else target.SendMessage((string)cb, SendMessageOptions.DontRequireReceiver);
        }
    }

    static float Angle(float from, float to, float e)
    {
        float d = ((to - from) % 360f + 540f) % 360f - 180f;
        return from + d * e;
    }

    /// <summary>A Catmull-Rom curve through every point of the path.</summary>
    static Vector3 OnPath(Vector3[] p, float e)
    {
        int n = p.Length;
        float u = Mathf.Clamp01(e) * (n - 1);
        int i = Mathf.Min((int)u, n - 2);
        float s = u - i;
        Vector3 p0 = p[Mathf.Max(i - 1, 0)], p1 = p[i], p2 = p[i + 1], p3 = p[Mathf.Min(i + 2, n - 1)];
        return 0.5f * (2f * p1 + (p2 - p0) * s + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (s * s) + (3f * p1 - p0 - 3f * p2 + p3) * (s * s * s));
    }

    static float Ease(EaseType type, float t)
    {
        const float back = 1.70158f;
        switch (type)
        {
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeInCubic: return t * t * t;
            case EaseType.easeInCirc: return 1f - Mathf.Sqrt(1f - t * t);
            case EaseType.easeOutCirc: return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
            case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            case EaseType.easeInBack: return t * t * ((back + 1f) * t - back);
            case EaseType.easeOutBack: t -= 1f; return t * t * ((back + 1f) * t + back) + 1f;
            default: return t;
        }
    }
}
