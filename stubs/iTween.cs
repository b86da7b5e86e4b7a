// Replacement for iTween, the tween library: each tween is a component on the moved object, stepped
// every frame in LateUpdate. Motion is linear (the ease type is accepted and not applied); a path is
// followed point to point at a constant speed. A tween that starts ends any running tween of the
// same kind on the object; at the end it sends oncomplete (with oncompleteparams) to its target.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeInBounce,
        easeOutBounce
    }

    bool configured;
    bool scaling;
    bool running;
    bool finished;
    Vector3[] path;
    Vector3 target;
    Vector3 startScale;
    float time = 1f;
    float speed;
    float delay;
    double createdAt;
    string onComplete;
    GameObject onCompleteTarget;
    object onCompleteParams;

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    // Keys: path (Vector3[]) or position, time or speed, delay, easeType, oncomplete,
    // oncompletetarget (default: the moved object), oncompleteparams.
    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, false, args);
    }

    public static void MoveTo(GameObject target, Vector3 position, float time)
    {
        MoveTo(target, Hash("position", position, "time", time));
    }

    // Keys: scale (local), time or speed, delay, easeType, oncomplete, oncompletetarget,
    // oncompleteparams.
    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, true, args);
    }

    // Ends the object's tweens where they are, without their oncomplete.
    public static void Stop(GameObject target)
    {
        foreach (Component c in target.components.ToArray())
            if (c is iTween tween) tween.End();
    }

    static void Launch(GameObject go, bool scaling, Hashtable args)
    {
        iTween tween = go.AddComponent<iTween>();
        tween.configured = true;
        tween.scaling = scaling;
        tween.createdAt = Engine.now;
        foreach (DictionaryEntry e in args)
        {
            object value = e.Value;
            switch (((string)e.Key).ToLowerInvariant())
            {
                case "path": tween.path = (Vector3[])value; break;
                case "position":
                case "scale": tween.target = (Vector3)value; break;
                case "time": tween.time = Convert.ToSingle(value); break;
                case "speed": tween.speed = Convert.ToSingle(value); break;
                case "delay": tween.delay = Convert.ToSingle(value); break;
                case "easetype": break;
                case "oncomplete": tween.onComplete = (string)value; break;
                case "oncompletetarget": tween.onCompleteTarget = (GameObject)value; break;
                case "oncompleteparams": tween.onCompleteParams = value; break;
                default: throw new NotSupportedException("iTween argument not supported: " + e.Key);
            }
        }
    }

    void End()
    {
        finished = true;
        Destroy(this);
    }

    void LateUpdate()
    {
        if (finished) return;
        if (!configured)
        {
            End();
            return;
        }
        double startAt = createdAt + delay;
        if (Engine.now + Engine.Epsilon < startAt) return;
        if (!running) Begin();

        double elapsed = Engine.now - startAt;
        float progress = time <= 0f || elapsed + Engine.Epsilon >= time ? 1f : (float)(elapsed / time);
        if (scaling) transform.localScale = Vector3.Lerp(startScale, target, progress);
        else transform.position = PointOnPath(progress);
        if (progress < 1f) return;

        End();
        if (onComplete == null) return;
        GameObject receiver = ReferenceEquals(onCompleteTarget, null) ? gameObject : onCompleteTarget;
        if (receiver != null) Engine.SendMessage(receiver, onComplete, onCompleteParams, false);
    }

    void Begin()
    {
        running = true;
        foreach (Component c in gameObject.components.ToArray())
            if (c is iTween other && other != this && other.running && !other.finished && other.scaling == scaling) other.End();
        float length;
        if (scaling)
        {
            startScale = transform.localScale;
            length = (target - startScale).Length();
        }
        else
        {
            if (path == null || path.Length == 0) path = new[] { transform.position, target };
            length = PathLength();
        }
        if (speed > 0f) time = length / speed;
    }

    float PathLength()
    {
        float length = 0f;
        for (int i = 1; i < path.Length; i++) length += (path[i] - path[i - 1]).Length();
        return length;
    }

    Vector3 PointOnPath(float progress)
    {
        float distance = progress * PathLength();
        for (int i = 1; i < path.Length; i++)
        {
            float segment = (path[i] - path[i - 1]).Length();
            if (distance <= segment && segment > 0f) return Vector3.Lerp(path[i - 1], path[i], distance / segment);
            distance -= segment;
        }
        return path[path.Length - 1];
    }
}
