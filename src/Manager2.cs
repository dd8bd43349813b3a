/*
 * Plays a generated drum loop timed by frame time: on each 0.12 s step it triggers the hits the
 * current bar has on that step, through the AudioSource chosen for each Event. Start totals the
 * Sample ratings, picks a source per Event and builds the first bar. Every _patternSteps steps
 * Update regenerates three Bar3 variants and an eight-entry _pattern that chooses which variant
 * each bar plays.
 */
using UnityEngine;
using System.Collections.Generic;

public class Manager2 : MonoBehaviour
{
    // Source files. Have two lists 
    // so we can have sets of overlapping sounds.
    public List<AudioSource> _source1;
    public List<AudioSource> _source2;

    // Must be one AudioSource for each Event.
    // Each AudioSource must have a Sample script.
    // In turn, Sample has 6 float values, rating
    // probability of that item being regenerated.

    public Sample _samplestotal;
    float _rand;
    const int Event_COUNT = (int)Event.COUNT;
    const float BEATRATE = 0.12f;
    bool _roll;

    /// <summary>
    /// Index 0 is the base bar, 1 a variant of it and 2 that variant with a roll; _pattern values
    /// index this array.
    /// </summary>
    Bar3[] _bar = new Bar3[3];

    private float
        _tWas = -1.0f,
        _tNow = -1.0f;

    /// <summary>
    /// Per Event, the index into _source1 and _source2 of the source that plays it.
    /// </summary>
    int[] _src = new int[Event_COUNT];
    int[] _pattern = new int[8];

    int _patternSteps = 32;

    bool rNew(float limit)
    {
	_rand = UnityEngine.Random.Range(0.0f, 1.0f);
	return rSame(limit);
    }

    bool rSame(float limit)
    {
	bool s = _rand < limit;
	_rand -= limit;
	return s;
    }
	

	void Start () 
	{
	// The empty bar
	_bar[0] = new Bar3();

	// the copies
	_bar[1] = new Bar3(_bar[0]);
	_bar[2] = new Bar3(_bar[0]);

	//_samplestotal get categories totals
	foreach (var s in _source1)
	    {
		var a = s.GetComponent<Sample>();

		for (int i = 0; i != Event_COUNT; ++i)
		    _samplestotal.Set(i, _samplestotal.Get(i) + a.Get(i));
	    }

    // Initialize to random
    for (int e = 0; e != Event_COUNT; ++e)
		Choose((Event)e);

	ChangePattern();
	_bar[0].WhatToChange();
	_bar[0].ChangeBeats(true);
	_bar[0].ChangeBeats(true);
	}
	
	public void Choose(Event e)
	{
	    // Find our RNG number for 
	    // the correct type

	    int i = 0;
	    // Weighted pick: walk the sources, subtracting each rating until rand falls inside one.
	    // With ratings 1 and 3, rand 2.5 passes the first with 1.5 left and lands on the second.
	    float rand = Random.Range(0.0f, _samplestotal.Get(e));

	    foreach (var s in _source1)
	    {
		var a = s.GetComponent<Sample>();

		float rate = a.Get(e);
		if (rand < rate)
		{
		    // winning sample

		    for (int e2 = 0; e2 != Event_COUNT; ++e2)
		    {
			if (
			    (int)e != e2
			    && _src[e2] == i
			    )
			{
			    // A source already used by another Event is redrawn, but only while Free finds an
			    // unheld, rated source.
			    if (Free(e))
				Choose(e);
			    else
				Debug.LogError("Didn't Choose!");
			    return;
			}
		    }
		    _src[(int)e] = i;

		    return;
		}
		rand -= rate;
		i++;
	    }

	    Debug.LogError("Didn't Choose!");
	}

	// Is a sample rated for e held by no other Event?
	bool Free(Event e)
	{
	    for (int i = 0; i != _source1.Count; ++i)
	    {
		bool held = false;
		for (int e2 = 0; e2 != Event_COUNT; ++e2)
		    held |= (int)e != e2 && _src[e2] == i;
		if (!held && _source1[i].GetComponent<Sample>().Get(e) > 0.0f)
		    return true;
	    }
	    return false;
	}

    void ChangePattern()
    {
	bool longmeasure = rNew(0.45f);
	// 45% of patterns regenerate every 32 steps (four bars) and the rest every 64; the 32-step
	// case gives the variant pattern a 25% chance, the 64-step case 80%.
	_patternSteps = longmeasure ? 32 : 64;

	_roll = rNew(0.45f);
	float rate = longmeasure ? 0.25f : 0.8f;
	if (_roll)
	{
	    if (rNew(rate))
		_pattern = new int[] { 0, 0, 1, 1, 0, 0, 1, 2 };
	    else
		_pattern = new int[] { 0, 0, 0, 2, 0, 0, 0, 2 };
	}
	else
	{
	    if (rNew(rate))
		_pattern = new int[] { 0, 0, 1, 1, 0, 0, 1, 1 };
	    else
		_pattern = new int[] { 0, 0, 0, 0, 0, 0, 0, 0 };
	}
    }

	// Update is called once per frame
	void Update ()
	{
        _tWas = _tNow;
        // On the first frame _tWas is -1, which floors below zero, so step 0 fires and builds the
        // first bars while the hook is skipped.
        if (_tWas < 0.0f)
            _tNow = Time.deltaTime;
        else
            _tNow += Time.deltaTime;

        float beats = Mathf.Floor(_tNow / BEATRATE);
        if (Mathf.Floor(_tNow / BEATRATE) > Mathf.Floor(_tWas / BEATRATE))
        {
	    if ((int)beats % _patternSteps == 0)
	    {
		_bar[0] = new Bar3(_bar[0]);
		_bar[0].WhatToChange();
		_bar[0].ChangeBeats(true);
		_bar[0].ChangeSamples(this);

		_bar[1] = new Bar3(_bar[0]);
		_bar[1].WhatToChange();
		_bar[1].ChangeBeats(false);

		_bar[2] = new Bar3(_bar[1]);
		_bar[2].Roll();

		if (_tWas > 0.0f)
		{
		    if ((_roll && rNew(0.4f))
			||
			(!_roll && rNew(0.6f))
			)
			_source1[_src[(int)Event.Hook]].Play();
		}

		ChangePattern();
	    }

	    int beat = (Mathf.FloorToInt(_tNow / BEATRATE) % Bar3.BEATS);
	    int bar = (Mathf.FloorToInt(_tNow / BEATRATE) / Bar3.BEATS) % 8;
	    // Odd steps play through the second list so a hit does not restart a source still sounding
	    // from the step before.
	    bool side = (beat % 2) == 1;
	    // Schedules each hit 0.1 s after its step boundary however late the frame is: at _tNow
	    // 0.50 the step began at 0.48, so latency is 0.08.
	    float latency = 0.1f - (_tNow - beats * BEATRATE);

	    for (var e = 0; e != Event_COUNT; ++e)
		if (_bar[_pattern[bar]]._play[e, beat])
		{
		    AudioSource a;
		    if (side)
			a = _source2[_src[e]];
		    else
			a = _source1[_src[e]];

		    var s = a.GetComponent<Sample>();

		    if ((s._pitchBend) && e != (int)Event.Dot && e != (int)Event.Hook)
			a.pitch = UnityEngine.Random.Range(0.98f, 1.02f);
		    else
			a.pitch = 1.0f;

		    a.PlayDelayed(latency);
		}
	}
	}
}
