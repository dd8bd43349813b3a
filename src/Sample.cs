/// <summary>
/// Holds one source's rating per drum Event, which Manager2 uses as weights when it picks the
/// source for each Event, plus a flag that allows slight random pitch. Get and Set map an int or
/// Event to the matching field.
/// </summary>
public class Sample : UnityEngine.MonoBehaviour
{
    public float
	_kick,
	_hat,
	_openHat,
	_snare,
	_hook,
	_dot;

    public bool _pitchBend;

    Sample()
    {
	for (int e = 0; e != (int)Event.COUNT; ++e)
	    this.Set(e, 0);
    }

    public float Get(int i)
    {
	return this.Get((Event)i);
    }

    public void Set(int i, float v)
    {
	this.Set((Event)i, v);
    }

    public float Get(Event e)
    {
	switch (e)
	{
	    case Event.Kick:
		return _kick;
	    case Event.Snare:
		return _snare;
	    case Event.Hat:
		return _hat;
	    case Event.Open:
		return _openHat;
	    case Event.Hook:
		return _hook;
	    case Event.Dot:
		return _dot;
	    default:
		return 0.0f;
	}
    }

    public void Set(Event e, float v)
    {
	switch (e)
	{
	    case Event.Kick:
		_kick = v;
		break;
	    case Event.Snare:
		_snare = v;
		break;
	    case Event.Hat:
		_hat = v;
		break;
	    case Event.Open:
		_openHat = v;
		break;
	    case Event.Hook:
		_hook = v;
		break;
	    case Event.Dot:
		_dot = v;
		break;
	}
    }
}

/// <summary>
/// Order matters: Bar3 clears only the first four rows, and COUNT gives the number of real Events.
/// </summary>
public enum Event
{
    Kick,
    Snare,
    Hat,
    Open,
    Hook,
    Dot,
    COUNT
}
