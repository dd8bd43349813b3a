// A stand-in for the Unity engine: only the UnityEngine members that the scripts and the example call.
// Its AudioSource plays no sound: it prints a line for each one, with the game time, the GameObject's name,
// which of the GameObject's AudioSources plays it and the pitch.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GameObject
    {
	public string name;
	List<Component> _components = new List<Component>();

	public GameObject(string name)
	{
	    this.name = name;
	}

	// Components are created as Unity creates them, private constructors included.
	public T AddComponent<T>() where T : Component
	{
	    var c = (T)Activator.CreateInstance(typeof(T), true);
	    c.gameObject = this;
	    _components.Add(c);
	    return c;
	}

	public T GetComponent<T>() where T : Component
	{
	    return (T)_components.Find(c => c is T);
	}

	public int IndexOf<T>(T component) where T : Component
	{
	    return _components.FindAll(c => c is T).IndexOf(component);
	}
    }

    public class Component
    {
	public GameObject gameObject;

	public T GetComponent<T>() where T : Component
	{
	    return gameObject.GetComponent<T>();
	}
    }

    public class MonoBehaviour : Component
    {
    }

    public class AudioSource : Component
    {
	public float pitch = 1.0f;

	public void Play()
	{
	    PlayDelayed(0.0f);
	}

	// A delay below zero plays at once.
	public void PlayDelayed(float delay)
	{
	    Console.WriteLine("{0:F3}s {1} source {2} pitch {3:F3}",
		Time.time + Math.Max(delay, 0.0f), gameObject.name, gameObject.IndexOf(this) + 1, pitch);
	}
    }

    public static class Time
    {
	public static float deltaTime, time;
    }

    public static class Random
    {
	static System.Random _random = new System.Random();

	public static void InitState(int seed)
	{
	    _random = new System.Random(seed);
	}

	public static float Range(float min, float max)
	{
	    return min + (float)_random.NextDouble() * (max - min);
	}
    }

    public static class Mathf
    {
	public static float Floor(float f)
	{
	    return (float)Math.Floor(f);
	}

	public static int FloorToInt(float f)
	{
	    return (int)Math.Floor(f);
	}
    }

    public static class Debug
    {
	public static void LogError(object message)
	{
	    Console.Error.WriteLine(message);
	}
    }
}
