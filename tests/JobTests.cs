// One class, so that the tests, which share the engine's Random, Time and Console, run one at a time.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class JobTests
{
    /// <summary>
    /// Reads a private or protected instance field by name, so tests can check what Start and
    /// Update leave behind; a public field would not be found by these flags.
    /// </summary>
    static T Field<T>(object script, string name)
    {
	return (T)script.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(script);
    }

    /// <summary>
    /// Random and Time are static and shared by every test, so each test reseeds and rewinds them
    /// before Build and Start to replay the same choices whatever test ran before.
    /// </summary>
    static Manager2 Started(int seed)
    {
	UnityEngine.Random.InitState(seed);
	Time.time = 0;
	var manager = Scene.Build();
	Scene.Call(manager, "Start");
	return manager;
    }

    // The lines that the stand-in's AudioSources print over one frame.
    static string[] Frame(Manager2 manager)
    {
	// Each call installs a fresh writer, so only the lines printed during this one frame come
	// back; the console is left pointing at it afterwards.
	var output = new StringWriter();
	Console.SetOut(output);
	Scene.Frame(manager);
	return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    static int Step()
    {
	// Step index at 0.12 s per step; for example, a time of 0.25 gives 0.25 / 0.12 = 2.08, which
	// floors to step 2.
	return Mathf.FloorToInt(Time.time / 0.12f);
    }

    [Fact]
    public void StartTotalsTheRatingsAndGivesEachInstrumentASampleOfItsOwn()
    {
	var manager = Started(1);
	var src = Field<int[]>(manager, "_src");
	for (int e = 0; e != (int)Event.COUNT; ++e)
	{
	    // For every event, the manager's total must equal the sum of all the instruments' ratings,
	    // and the source chosen for it must be rated above zero.
	    Assert.Equal(manager._source1.Sum(a => a.GetComponent<Sample>().Get(e)), manager._samplestotal.Get(e));
	    Assert.True(manager._source1[src[e]].GetComponent<Sample>().Get(e) > 0);
	}
	// As many distinct sources as events means no two events share a source.
	Assert.Equal((int)Event.COUNT, src.Distinct().Count());
    }

    [Fact]
    public void ChooseTakesNoOtherInstrumentsSampleAndLogsWhenNoneIsRated()
    {
	var manager = Started(2);
	var src = Field<int[]>(manager, "_src");
	var tom = manager._source1.FindIndex(a => a.gameObject.name == "tom");
	var snare = manager._source1[src[(int)Event.Snare]].GetComponent<Sample>();
	// Sets the kick ratings to tom 1 and the snare's own sample 10, with the total kept at their
	// sum of 11; tom must win because the snare's sample already belongs to another event.
	foreach (var a in manager._source1)
	    a.GetComponent<Sample>().Set(Event.Kick, 0);
	manager._source1[tom].GetComponent<Sample>().Set(Event.Kick, 1);
	snare.Set(Event.Kick, 10);
	manager._samplestotal.Set(Event.Kick, 11);
	manager.Choose(Event.Kick);
	Assert.Equal(tom, src[(int)Event.Kick]);

	var error = new StringWriter();
	// Debug.LogError writes to the error stream, so capturing it catches each failed choice.
	Console.SetError(error);
	// Only the snare's own sample is left rated for the kick.
	manager._source1[tom].GetComponent<Sample>().Set(Event.Kick, 0);
	manager._samplestotal.Set(Event.Kick, 10);
	manager.Choose(Event.Kick);
	// With no rated sample free, the earlier choice must stay in place.
	Assert.Equal(tom, src[(int)Event.Kick]);

	snare.Set(Event.Kick, 0);
	manager._samplestotal.Set(Event.Kick, 0);
	manager.Choose(Event.Kick);
	Assert.Equal(new[] { "Didn't Choose!", "Didn't Choose!" }, error.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
    }

    [Fact]
    public void PlaySoundsEvenStepsFromSource1AndOddFromSource2AndBendsOnlyMarkedSamples()
    {
	// The seed gives Dot and Hook the bent "vox" and "clap"; the main bar plays both on every step.
	var manager = Started(13);
	var src = Field<int[]>(manager, "_src");
	// Slot 0 of the bars is the one played; marking every beat for Dot and Hook makes both sound
	// on each step.
	var main = Field<Bar3[]>(manager, "_bar")[0];
	for (int i = 0; i != Bar3.BEATS; ++i)
	    main._play[(int)Event.Dot, i] = main._play[(int)Event.Hook, i] = true;
	int bent = 0;
	for (int frame = 0; frame != 600; ++frame)
	    foreach (var line in Frame(manager))
	    {
		// time, name, "source", which, "pitch", pitch
		var word = line.Split(' ');
		// Even steps must print source 1 and odd steps source 2; IndexOf gives 1 for the first
		// AudioSource added in Build and 2 for the second.
		Assert.Equal(Step() % 2 + 1, int.Parse(word[3]));
		// Each sound keeps 0.1 s behind its step, but for the hook that may sound at once at a pattern's end.
		if (Step() % 32 != 0)
		    Assert.Equal(Step() * 0.12 + 0.1, double.Parse(word[0].TrimEnd('s')), 0.002);
		// Maps the printed name back to its source index, then to the event whose chosen source it
		// is, or -1 if none.
		int i = manager._source1.FindIndex(a => a.gameObject.name == word[1]), e = Array.IndexOf(src, i);
		float pitch = float.Parse(word[5]);
		if (manager._source1[i].GetComponent<Sample>()._pitchBend && e != (int)Event.Dot && e != (int)Event.Hook)
		    Assert.InRange(pitch, 0.98f, 1.02f);
		else
		    Assert.Equal(1.0f, pitch);
		bent += pitch != 1.0f ? 1 : 0;
	    }
	// Proves at least one pitch was really bent, so the range check was not passed by pitches of
	// exactly 1 alone.
	Assert.True(bent > 0);
    }

    [Fact]
    public void EvolveRewritesTheBarsAndPatternWhenThePatternEndsAndPlaysTheHookAfterARoll()
    {
	var manager = Started(7);
	var bars = Field<Bar3[]>(manager, "_bar");
	var roll = manager.GetType().GetField("_roll", BindingFlags.Instance | BindingFlags.NonPublic);
	int rewrites = 0, hooks = 0;
	for (int frame = 0; frame != 3000; ++frame)
	{
	    var main = bars[0];
	    int patternSteps = Field<int>(manager, "_patternSteps"), step = Step();
	    // Forces a roll before every frame so the hook after a roll can be counted.
	    roll.SetValue(manager, true);
	    var lines = Frame(manager);
	    if (Step() == step)
		continue;
	    // The played bar must be replaced by a new object exactly on steps that are a multiple of
	    // the pattern length read before the frame.
	    Assert.Equal(Step() % patternSteps == 0, bars[0] != main);
	    if (bars[0] == main)
		continue;
	    ++rewrites;
	    Assert.True(bars[0]._play[(int)Event.Kick, 0]);
	    Assert.NotSame(bars[0], bars[1]);
	    Assert.NotSame(bars[1], bars[2]);
	    Assert.Contains(Field<int>(manager, "_patternSteps"), new[] { 32, 64 });
	    Assert.Contains(string.Concat(Field<int[]>(manager, "_pattern")), new[] { "00110012", "00020002", "00110011", "00000000" });
	    var hook = manager._source1[Field<int[]>(manager, "_src")[(int)Event.Hook]].gameObject.name;
	    // Counts hook lines played from source 1 on the frames where the bars were rewritten.
	    hooks += lines.Count(line => line.Contains(" " + hook + " source 1 "));
	}
	Assert.True(rewrites > 3 && hooks > 0);
    }

    [Fact]
    public void Bar3WritesNewCopiedChangedAndRolledBars()
    {
	UnityEngine.Random.InitState(5);
	var bar = new Bar3();
	for (int e = 0; e != (int)Event.COUNT; ++e)
	    for (int i = 0; i != Bar3.BEATS; ++i)
		Assert.Equal(e == 0 && i == 0, bar._play[e, i]);

	// The same array is read after each WhatToChange, so the test relies on it being refilled in
	// place.
	var change = Field<bool[]>(bar, "_change");
	for (int n = 0; n != 100; ++n)
	{
	    bar.WhatToChange();
	    Assert.False(change[(int)Event.Kick] && change[(int)Event.Snare]);
	    Assert.False(change[(int)Event.Hat] && change[(int)Event.Open]);
	    Assert.False(change[(int)Event.Dot] && change[(int)Event.Hook]);
	}
	change[(int)Event.Kick] = change[(int)Event.Snare] = true;
	bar._play[(int)Event.Kick, 0] = false;
	bar.ChangeBeats(true);
	Assert.True(bar._play[(int)Event.Kick, 0]);
	Assert.True(bar._play[(int)Event.Snare, 4]);

	var copy = new Bar3(bar);
	Assert.Equal(bar._play, copy._play);
	copy.Roll();
	// A roll must put beats 2, 4 and 6 on either Snare or Dot.
	Assert.Contains(new[] { Event.Snare, Event.Dot }, e => copy._play[(int)e, 2] && copy._play[(int)e, 4] && copy._play[(int)e, 6]);
    }
}
