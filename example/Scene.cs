// Plays Unity's part: builds the scene, calls Start once and Update each frame.
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

public static class Scene
{
    // Ratings per instrument: Kick, Snare, Hat, Open, Hook, Dot.
    // The first sound is rated for Dot alone: Start's Choose can only give it to Dot.
    static readonly (string name, float[] rate, bool pitchBend)[] Sounds =
    {
	("rim", new float[] { 0, 0, 0, 0, 0, 1 }, false),
	("kick", new float[] { 1, 0, 0, 0, 0, 0 }, false),
	("tom", new float[] { 0.5f, 0, 0, 0, 0, 0 }, true),
	("snare", new float[] { 0, 1, 0, 0, 0, 0 }, false),
	("clap", new float[] { 0, 0.5f, 0, 0, 0.5f, 0 }, true),
	("hat", new float[] { 0, 0, 1, 0, 0, 0 }, true),
	("openhat", new float[] { 0, 0, 0, 1, 0, 0 }, true),
	("vox", new float[] { 0, 0, 0, 0, 1, 0.3f }, true),
	("shaker", new float[] { 0, 0, 0.5f, 0, 0, 0.5f }, false),
    };

    public static Manager2 Build()
    {
	var manager = new GameObject("manager").AddComponent<Manager2>();
	manager._samplestotal = manager.gameObject.AddComponent<Sample>();
	manager._source1 = new List<AudioSource>();
	manager._source2 = new List<AudioSource>();

	foreach (var (name, rate, pitchBend) in Sounds)
	{
	    var sound = new GameObject(name);
	    var sample = sound.AddComponent<Sample>();
	    for (int e = 0; e != rate.Length; ++e)
		sample.Set(e, rate[e]);
	    sample._pitchBend = pitchBend;
	    manager._source1.Add(sound.AddComponent<AudioSource>());
	    manager._source2.Add(sound.AddComponent<AudioSource>());
	}
	return manager;
    }

    // Unity reaches Start and Update by name.
    public static void Call(object script, string method)
    {
	script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(script, null);
    }

    public static void Frame(Manager2 manager)
    {
	Time.deltaTime = 1.0f / 60;
	Time.time += Time.deltaTime;
	Call(manager, "Update");
    }

    // Seeded, so that each run plays the same groove.
    static void Main()
    {
	Random.InitState(1);
	var manager = Build();
	Call(manager, "Start");
	for (int frame = 0; frame != 20 * 60; ++frame)
	    Frame(manager);
    }
}
