/// <summary>
/// Holds one eight-step bar as on/off hits per Event row and rewrites rows with weighted random
/// rules. WhatToChange marks rows and must run first, since ChangeBeats and ChangeSamples only
/// touch marked rows. Roll writes a snare or dot run on its own. Each rNew draws a fresh number
/// into _rand, and the rSame calls that follow test what is left of it.
/// </summary>
public class Bar3
{

    const int Event_COUNT = (int)Event.COUNT;

    public const int BEATS = 8;
    float _rand;

    public bool[,] _play = new bool[Event_COUNT, BEATS];
    private bool[] _change = new bool[Event_COUNT];

    public Bar3()
    {
	for (int e = 0; e != Event_COUNT; ++e)
	{
	    for (int i = 0; i != BEATS; ++i)
		_play[e, i] = false;
	    _play[(int)Event.Kick, 0] = true;
	    _change[e] = false;
	}
    }

    public Bar3(Bar3 from)
    {
	for (int e = 0; e != Event_COUNT; ++e)
	{
	    for (int i = 0; i != BEATS; ++i)
		_play[e, i] = from._play[e, i];
	}
    }

    bool rNew(float limit)
    {
	_rand = UnityEngine.Random.Range(0.0f, 1.0f);

	return rSame(limit);
    }

    /// <summary>
    /// Tests the remainder of the last draw, then subtracts the limit. If rNew(0.4) fails on 0.55,
    /// _rand becomes 0.15 and rSame(0.4) succeeds, so the pair splits one draw into [0,0.4) and
    /// [0.4,0.8).
    /// </summary>
    bool rSame(float limit)
    {
	bool s = _rand < limit;
	_rand -= limit;
	return s;
    }

    public void WhatToChange()
    {
	for (int e = 0; e != Event_COUNT; ++e)
	    _change[e] = false;

	float changeK = 0.4f;
	// Each pair picks at most one of its two rows: 40% the first, 40% the second and 20% neither.
	if (rNew(changeK))
	    _change[(int)Event.Kick] = true;
	else if (rSame(changeK))
	    _change[(int)Event.Snare] = true;

	if (rNew(changeK))
	    _change[(int)Event.Hat] = true;
	else if (rSame(changeK))
	    _change[(int)Event.Open] = true;

	if (rNew(changeK))
	    _change[(int)Event.Dot] = true;
	else if (rSame(changeK))
	    _change[(int)Event.Hook] = true;
    }

    public void ChangeSamples(Manager2 mgr)
    {
	for (int e = 0; e != Event_COUNT; ++e)
	{
	    if (_change[e])
	    {
		// Kick gets a fresh draw and passes below 0.24, while other rows test what is left of the
		// most recent draw. The break allows at most one sample swap per call.
		if ((e == (int)Event.Kick && rNew(0.12f)) || rSame(0.12f))
		{
		    mgr.Choose((Event)e);
		    break;
		}
	    }
	}
    }

    public void Roll()
    {
	int row = rNew(0.5f) ? (int)Event.Snare : (int)Event.Dot;
	int offset = rNew(0.5f) ? 0 : 1;

	for (int i = offset; i != BEATS; ++i)
	{
	    if (i % 2 == 0)
		_play[row, i] = true;
	    else
		_play[row, i] = rNew(0.5f);
	}
    }

    public void ChangeBeats(bool mustkick)
    {
	if (_change[(int)Event.Kick])
	{
	    if (mustkick)
		_play[(int)Event.Kick, 0] = true;
	    else
		_play[(int)Event.Kick, 0] = rNew(0.5f);

	    _play[(int)Event.Kick, 1] = rNew(0.25f);		    // and
	    _play[(int)Event.Kick, 2] = rNew(0.5f);		    // 2
	    if (!(_play[(int)Event.Kick, 1] && _play[(int)Event.Kick, 2]))
		_play[(int)Event.Kick, 3] = rNew(0.25f);		// 2 and
	    else
		_play[(int)Event.Kick, 3] = false;

	    // Late kicks on steps 6 or 7 only follow an empty middle, and each avoids a snare already
	    // on that step.
	    if (!_play[(int)Event.Kick, 2] && !_play[(int)Event.Kick, 3])
	    {
		if (rNew(0.6f))
		{
		    if (!_play[(int)Event.Snare, 6])
			_play[(int)Event.Kick, 6] = rNew(0.25f);  // 4
		}
		else
		{
		    if (!_play[(int)Event.Snare, 7] && !_play[(int)Event.Kick, 1])
			_play[(int)Event.Kick, 7] = rNew(0.25f); // 4 and
		}
	    }
	    else
	    {
		_play[(int)Event.Kick, 6] = false;
		_play[(int)Event.Kick, 7] = false;
	    }

	    if (!_play[(int)Event.Kick, 1] && !_play[(int)Event.Kick, 3] && !_play[(int)Event.Kick, 6] && !_play[(int)Event.Kick, 7])
		_play[(int)Event.Kick, 4] = rNew(0.25f); //and 2
	    else
		_play[(int)Event.Kick, 4] = false;
	}

	// Snare rules read the kick row just written; with a kick on step 6, snare steps 5 to 7 keep
	// their old values.
	if (_change[(int)Event.Snare])
	{
	    _play[(int)Event.Snare, 4] = true;

	    if (!_play[(int)Event.Kick, 6])
	    {
		_play[(int)Event.Snare, 6] = rNew(0.25f); //4
		if (!_play[(int)Event.Snare, 6])
		{
		    _play[(int)Event.Snare, 5] = rNew(0.15f); //and 4
		    if (!_play[(int)Event.Kick, 7])
			_play[(int)Event.Snare, 7] = rNew(0.15f); // 4 and
		    else
			_play[(int)Event.Snare, 7] = false;
		}
	    }
	}

	if (_change[(int)Event.Open])
	{
	    if (_play[(int)Event.Kick, 6] || _play[(int)Event.Snare, 6])
		_play[(int)Event.Open, 6] = rNew(0.1f);
	    else
		_play[(int)Event.Open, 6] = rNew(0.5f);

	    if (_play[(int)Event.Open, 6])
	    {
		if (_play[(int)Event.Kick, 2])
		    _play[(int)Event.Open, 2] = rNew(0.3f);
		else
		    _play[(int)Event.Open, 2] = rNew(0.7f);
	    }
	    else
		_play[(int)Event.Open, 0] = rNew(0.1f);
	}

	if (_change[(int)Event.Hat])
	{
	    // One draw sets hat spacing: every 4th step, every 2nd or every step, 30% each; in the
	    // other 10% the hat row is untouched. Steps with an open hat keep their old hat value.
	    int hRatio = 0;
	    if (rNew(0.3f))
		hRatio = 4;
	    else if (rSame(0.3f))
		hRatio = 2;
	    else if (rSame(0.3f))
		hRatio = 1;

	    if (hRatio > 0)
	    {
		for (int i = 0; i < BEATS; ++i)
		{
		    if (!_play[(int)Event.Open, i])
		    {
			if (i % hRatio == 0)
			    _play[(int)Event.Hat, i] = rNew(0.8f);
			else
			    _play[(int)Event.Hat, i] = rNew(0.2f);
		    }
		}
	    }
	}
	// Covers Kick, Snare, Hat and Open but not Hook or Dot; a marked row is wiped with 2% chance,
	// at most one row per call.
	for (int e = 0; e != Event_COUNT - 2; ++e)
	{
	    if (_change[e] && rNew(0.02f))
	    {
		for (int i = 0; i != BEATS; ++i)
		    _play[e, i] = false;
		break;
	    }
	}
    }
}
