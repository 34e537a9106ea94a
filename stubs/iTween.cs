// Stand-in for the iTween tweening library: a small working replacement, written from its callers.
// A tween is an iTween component on the tweened object. The engine's loop updates it each frame by
// Time.deltaTime: after its "delay" it starts (and calls "onstart"), runs for its "time" (or, for
// MoveTo, its length over its "speed"), ends exactly on its target value, destroys itself and calls
// "oncomplete". Callbacks go by name with SendMessage to the "...target" object, else to the tweened
// object, with the "...params" value where given. Every ease is linear.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A path laid in the level: the first nodeCount of its nodes are used.</summary>
public class iTweenPath : MonoBehaviour
{
    public string pathName = string.Empty;
    public int nodeCount;
    public List<Vector3> nodes = new List<Vector3>();
}

public class iTween : MonoBehaviour
{
    public enum EaseType { linear }

    private const float Epsilon = 1e-4f;
    private const float Turn = 2 * (float)System.Math.PI;

    private Hashtable mArgs;
    // Run when the delay has passed: reads the start values, sets mStep and gives the duration.
    private System.Func<iTween, float> mBegin;
    // Puts the tweened values where they are at a fraction of the way, from 0 to 1.
    private System.Action<float> mStep;
    private float mDelay;
    private float mDuration;
    private float mElapsed;
    private bool mRunning;

    /// <summary>Moves along "path" (Vector3[]) or to "position" (a Transform or a Vector3).</summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, args, tween =>
        {
            Transform moved = tween.transform;
            Vector3[] points;
            if (args["path"] is Vector3[])
                points = (Vector3[])((Vector3[])args["path"]).Clone();
            else
            {
                object to = args["position"];
                Vector3 end = to is Transform ? ((Transform)to).position : (to is Vector3 ? (Vector3)to : moved.position);
                points = new Vector3[] { moved.position, end };
            }
            if (points.Length == 0)
                points = new Vector3[] { moved.position };
            // Distance along the path at each node.
            float[] at = new float[points.Length];
            for (int i = 1; i < points.Length; i++)
                at[i] = at[i - 1] + (points[i] - points[i - 1]).magnitude;
            float length = at[points.Length - 1];
            bool orient = args.Contains("orienttopath") && (bool)args["orienttopath"];
            tween.mStep = t =>
            {
                if (points.Length == 1)
                {
                    moved.position = points[0];
                    return;
                }
                float distance = t >= 1 ? length : t * length;
                int i = 1;
                while (i < points.Length - 1 && at[i] < distance)
                    i++;
                float segment = at[i] - at[i - 1];
                moved.position = segment > 0 ? Between(points[i - 1], points[i], (distance - at[i - 1]) / segment) : points[i];
                if (orient && segment > 0)
                    moved.rotation = Quaternion.LookRotation(points[i] - points[i - 1]);
            };
            float speed = Number(args, "speed", 0);
            return speed > 0 ? length / speed : Number(args, "time", 1);
        });
    }

    /// <summary>The scale bumps by the amount and wobbles back to where it was.</summary>
    public static void PunchScale(GameObject target, Vector3 amount, float time)
    {
        Hashtable args = new Hashtable();
        args.Add("time", time);
        Launch(target, args, tween =>
        {
            Transform scaled = tween.transform;
            Vector3 from = scaled.localScale;
            tween.mStep = t => scaled.localScale = t >= 1 ? from : from + amount * (Mathf.Sin(3 * Turn * t) * (1 - t));
            return time;
        });
    }

    public static void ShakeScale(GameObject target, Vector3 amount, float time)
    {
        Hashtable args = new Hashtable();
        args.Add("amount", amount);
        args.Add("time", time);
        ShakeScale(target, args);
    }

    /// <summary>The scale shakes at random around where it was by up to "amount", less and less.</summary>
    public static void ShakeScale(GameObject target, Hashtable args)
    {
        Launch(target, args, tween =>
        {
            Transform scaled = tween.transform;
            Vector3 from = scaled.localScale;
            Vector3 amount = args["amount"] is Vector3 ? (Vector3)args["amount"] : Vector3.zero;
            tween.mStep = t =>
            {
                if (t >= 1)
                {
                    scaled.localScale = from;
                    return;
                }
                Vector3 shake = new Vector3(amount.x * (2 * Random.value - 1), amount.y * (2 * Random.value - 1),
                                            amount.z * (2 * Random.value - 1));
                scaled.localScale = from + shake * (1 - t);
            };
            return Number(args, "time", 1);
        });
    }

    /// <summary>The "alpha" of the GUITexture's colour and of the materials' "_Color".</summary>
    public static void FadeTo(GameObject target, Hashtable args)
    {
        Launch(target, args, tween =>
        {
            float to = Number(args, "alpha", 0);
            GUITexture texture = tween.GetComponent<GUITexture>();
            MeshRenderer renderer = tween.GetComponent<MeshRenderer>();
            Material[] materials = renderer != null ? renderer.materials : new Material[0];
            float textureFrom = texture != null ? texture.color.a : 0;
            float[] from = new float[materials.Length];
            for (int i = 0; i < materials.Length; i++)
                from[i] = materials[i].GetColor("_Color").a;
            tween.mStep = t =>
            {
                if (texture != null)
                {
                    Color c = texture.color;
                    c.a = Between(textureFrom, to, t);
                    texture.color = c;
                }
                for (int i = 0; i < materials.Length; i++)
                {
                    Color c = materials[i].GetColor("_Color");
                    c.a = Between(from[i], to, t);
                    materials[i].SetColor("_Color", c);
                }
            };
            return Number(args, "time", 1);
        });
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, args, tween =>
        {
            Transform scaled = tween.transform;
            Vector3 from = scaled.localScale;
            Vector3 to = args["scale"] is Vector3 ? (Vector3)args["scale"] : from;
            tween.mStep = t => scaled.localScale = Between(from, to, t);
            return Number(args, "time", 1);
        });
    }

    /// <summary>Sends "onupdate" each frame with the value between "from" and "to".</summary>
    public static void ValueTo(GameObject target, Hashtable args)
    {
        Launch(target, args, tween =>
        {
            float from = Number(args, "from", 0);
            float to = Number(args, "to", 0);
            tween.mStep = t => tween.Callback("onupdate", Between(from, to, t));
            return Number(args, "time", 1);
        });
    }

    /// <summary>The AudioSource's volume goes to "volume".</summary>
    public static void AudioTo(GameObject target, Hashtable args)
    {
        Launch(target, args, tween =>
        {
            AudioSource source = tween.audio;
            float from = source != null ? source.volume : 0;
            float to = Number(args, "volume", from);
            tween.mStep = t =>
            {
                if (source != null)
                    source.volume = Between(from, to, t);
            };
            return Number(args, "time", 1);
        });
    }

    /// <summary>Ends every tween on the object at once, without callbacks.</summary>
    public static void Stop(GameObject target)
    {
        if (target == null)
            return;
        foreach (Component c in target.mComponents.ToArray())
            if (c is iTween && !c.mDestroying)
                Destroy(c);
    }

    private static void Launch(GameObject target, Hashtable args, System.Func<iTween, float> begin)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.mArgs = args;
        tween.mBegin = begin;
        tween.mDelay = Number(args, "delay", 0);
    }

    private void Update()
    {
        mElapsed += Time.deltaTime;
        if (!mRunning)
        {
            if (mElapsed < mDelay - Epsilon)
                return;
            mRunning = true;
            Callback("onstart", null);
            if (mDestroying)
                return;
            mDuration = mBegin(this);
        }
        float run = mElapsed - mDelay;
        bool done = run >= mDuration - Epsilon;
        mStep(done ? 1 : Mathf.Clamp01(run / mDuration));
        if (!done || mDestroying)
            return;
        Destroy(this);
        Callback("oncomplete", null);
    }

    /// <summary>Sends the message named by the key, with the value, else with the key's "params" if given.</summary>
    private void Callback(string key, object value)
    {
        if (!mArgs.Contains(key))
            return;
        GameObject target = mArgs[key + "target"] as GameObject ?? gameObject;
        if (target == null)
            return;
        if (value == null && mArgs.Contains(key + "params"))
            value = mArgs[key + "params"];
        if (value != null)
            target.SendMessage((string)mArgs[key], value);
        else
            target.SendMessage((string)mArgs[key]);
    }

    private static float Number(Hashtable args, string key, float fallback)
    {
        return args.Contains(key) ? System.Convert.ToSingle(args[key]) : fallback;
    }

    private static float Between(float a, float b, float t) { return t >= 1 ? b : a + (b - a) * t; }

    private static Vector3 Between(Vector3 a, Vector3 b, float t) { return t >= 1 ? b : a + (b - a) * t; }
}
