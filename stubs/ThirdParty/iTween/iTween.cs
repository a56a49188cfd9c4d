// Stand-in for iTween: tweens of position, scale, rotation and plain values, each a component stepped on the frame loop.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInQuad,
		easeOutQuad,
		easeOutQuart,
		easeOutExpo,
		linear,
	}

	enum Kind
	{
		Move,
		Scale,
		Rotate,
		Value,
	}

	// The arguments, by lower-case name; null on a copy made by Instantiate, which has no tween to run.
	Hashtable args;
	Kind kind;
	float duration;
	float delay;
	float elapsed;
	EaseType easeType;
	bool isLocal;
	bool started;
	bool paused;
	bool stopped;

	Vector3 fromVector;
	Vector3 toVector;
	Vector3[] pathPoints;
	float fromValue;
	float toValue;
	bool wholeValue;

	// A table of the argument pairs: name, value, name, value...
	public static Hashtable Hash(params object[] args)
	{
		if (args.Length % 2 != 0)
		{
			Debug.LogError("Tween Error: Hash requires an even number of arguments!");
			return null;
		}
		Hashtable table = new Hashtable(args.Length / 2);
		for (int i = 0; i < args.Length; i += 2)
		{
			table[args[i]] = args[i + 1];
		}
		return table;
	}

	// Moves to "x", "y", "z" (the axes not given stay) or along "path" (Vector3[]; from the current position first
	// unless "movetopath" is false); "islocal" moves the local position.
	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Move);
	}

	// Scales to "x", "y", "z" (local scale; the axes not given stay).
	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Scale);
	}

	// Turns to the Euler angles "x", "y", "z" in degrees (the axes not given stay), going through every angle between,
	// so 1440 on an axis is four turns; "islocal" turns the local rotation.
	public static void RotateTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Rotate);
	}

	// Runs a number from "from" to "to", handing it to "onupdate" each frame (a whole number when both are ints).
	public static void ValueTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Value);
	}

	// Ends the object's tweens where they are, without their oncomplete.
	public static void Stop(GameObject target)
	{
		Stop(target, false);
	}

	public static void Stop(GameObject target, bool includechildren)
	{
		foreach (iTween tween in TweensOf(target, includechildren))
		{
			tween.stopped = true;
			Destroy(tween);
		}
	}

	// Holds the object's tweens (and their delays) until Resume.
	public static void Pause(GameObject target, bool includechildren)
	{
		foreach (iTween tween in TweensOf(target, includechildren))
		{
			tween.paused = true;
		}
	}

	public static void Resume(GameObject target, bool includechildren)
	{
		foreach (iTween tween in TweensOf(target, includechildren))
		{
			tween.paused = false;
		}
	}

	static iTween[] TweensOf(GameObject target, bool includechildren)
	{
		if (target == null)
		{
			return new iTween[0];
		}
		return includechildren ? target.GetComponentsInChildren<iTween>(true) : target.GetComponents<iTween>();
	}

	// The arguments: "time" (seconds, 1 by default), "delay", "easetype" (easeOutExpo by default), "islocal", and the
	// callbacks "onstart", "onupdate", "oncomplete", each sent to its "...target" (the tweened object by default)
	// with its "...params". Names are read in any case.
	static void Launch(GameObject target, Hashtable args, Kind kind)
	{
		if (target == null || args == null)
		{
			return;
		}
		Hashtable named = new Hashtable();
		foreach (DictionaryEntry entry in args)
		{
			named[entry.Key.ToString().ToLowerInvariant()] = entry.Value;
		}
		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.args = named;
		tween.duration = named.Contains("time") ? Convert.ToSingle(named["time"]) : 1f;
		tween.delay = named.Contains("delay") ? Convert.ToSingle(named["delay"]) : 0f;
		tween.easeType = named.Contains("easetype") ? (EaseType)named["easetype"] : EaseType.easeOutExpo;
		tween.isLocal = named.Contains("islocal") && (bool)named["islocal"];
	}

	void Update()
	{
		if (args == null || stopped)
		{
			if (args == null)
			{
				Destroy(this);
			}
			return;
		}
		if (paused)
		{
			return;
		}
		if (delay > 0f)
		{
			delay -= Time.deltaTime;
			if (delay > 0f)
			{
				return;
			}
		}
		if (!started)
		{
			started = true;
			Begin();
			Callback("onstart", null);
			if (stopped)
			{
				return;
			}
		}
		elapsed += Time.deltaTime;
		float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
		object value = Apply(Ease(easeType, t));
		Callback("onupdate", value);
		if (t >= 1f && !stopped)
		{
			stopped = true;
			Destroy(this);
			Callback("oncomplete", null);
		}
	}

	// Takes the start values when the tween starts (after its delay), the end values from the arguments.
	void Begin()
	{
		Transform t = transform;
		switch (kind)
		{
			case Kind.Move:
				fromVector = isLocal ? t.localPosition : t.position;
				toVector = Axes(fromVector);
				Vector3[] path = args["path"] as Vector3[];
				if (path != null && path.Length > 0)
				{
					bool moveToPath = !args.Contains("movetopath") || (bool)args["movetopath"];
					pathPoints = new Vector3[path.Length + (moveToPath ? 1 : 0)];
					if (moveToPath)
					{
						pathPoints[0] = fromVector;
					}
					path.CopyTo(pathPoints, moveToPath ? 1 : 0);
				}
				break;
			case Kind.Scale:
				fromVector = t.localScale;
				toVector = Axes(fromVector);
				break;
			case Kind.Rotate:
				fromVector = isLocal ? t.localEulerAngles : t.eulerAngles;
				toVector = Axes(fromVector);
				break;
			case Kind.Value:
				object from = args["from"];
				object to = args["to"];
				wholeValue = from is int && to is int;
				fromValue = Convert.ToSingle(from);
				toValue = Convert.ToSingle(to);
				break;
		}
	}

	// The start vector with the axes the arguments give replaced.
	Vector3 Axes(Vector3 v)
	{
		if (args.Contains("x"))
		{
			v.x = Convert.ToSingle(args["x"]);
		}
		if (args.Contains("y"))
		{
			v.y = Convert.ToSingle(args["y"]);
		}
		if (args.Contains("z"))
		{
			v.z = Convert.ToSingle(args["z"]);
		}
		return v;
	}

	// Sets the tweened values at eased progress e; for a value tween, returns the value.
	object Apply(float e)
	{
		Transform t = transform;
		switch (kind)
		{
			case Kind.Move:
				Vector3 position = pathPoints != null ? PathPoint(pathPoints, e) : fromVector + (toVector - fromVector) * e;
				if (isLocal)
				{
					t.localPosition = position;
				}
				else
				{
					t.position = position;
				}
				return null;
			case Kind.Scale:
				t.localScale = fromVector + (toVector - fromVector) * e;
				return null;
			case Kind.Rotate:
				Vector3 angles = fromVector + (toVector - fromVector) * e;
				if (isLocal)
				{
					t.localEulerAngles = angles;
				}
				else
				{
					t.rotation = Quaternion.Euler(angles);
				}
				return null;
			default:
				float value = fromValue + (toValue - fromValue) * e;
				if (wholeValue)
				{
					return (int)Math.Round(value);
				}
				return value;
		}
	}

	// A point of the Catmull-Rom curve through the points, at u from 0 (the first point) to 1 (the last).
	static Vector3 PathPoint(Vector3[] points, float u)
	{
		int last = points.Length - 1;
		if (last == 0)
		{
			return points[0];
		}
		float along = Mathf.Clamp01(u) * last;
		int i = Math.Min((int)along, last - 1);
		float s = along - i;
		Vector3 p0 = points[Math.Max(i - 1, 0)];
		Vector3 p1 = points[i];
		Vector3 p2 = points[i + 1];
		Vector3 p3 = points[Math.Min(i + 2, last)];
		return 0.5f * ((2f * p1) + (p2 - p0) * s + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (s * s) + (3f * p1 - p0 - 3f * p2 + p3) * (s * s * s));
	}

	static float Ease(EaseType type, float t)
	{
		switch (type)
		{
			case EaseType.easeInQuad:
				return t * t;
			case EaseType.easeOutQuad:
				return 1f - (1f - t) * (1f - t);
			case EaseType.easeOutQuart:
				return 1f - (1f - t) * (1f - t) * (1f - t) * (1f - t);
			case EaseType.easeOutExpo:
				return t >= 1f ? 1f : 1f - (float)Math.Pow(2.0, -10.0 * t);
			default:
				return t;
		}
	}

	// Sends the callback named by the argument to its target, with its params (else with the value given).
	void Callback(string name, object value)
	{
		string method = args[name] as string;
		if (string.IsNullOrEmpty(method))
		{
			return;
		}
		// A target that was given but is destroyed gets nothing.
		GameObject target = args.Contains(name + "target") ? args[name + "target"] as GameObject : gameObject;
		object parameter = args.Contains(name + "params") ? args[name + "params"] : value;
		MessageSender.Send(target, method, parameter);
	}
}
