using UnityEngine;

/// <summary>
/// Random ints of [min, max): every value of the range comes once, in random order, before any repeats.
/// </summary>
public class UniqueRandom
{
    private readonly int[] _values;
    private int _nextIndex;

    public UniqueRandom(int min, int max)
    {
        Range = new Range<int>(min, max);
        _values = new int[Mathf.Max(max - min, 0)];
        for (var i = 0; i < _values.Length; i++)
        {
            _values[i] = min + i;
        }
        _nextIndex = -1;
    }

    public Range<int> Range { get; private set; }

    public int GetNext()
    {
        if (_nextIndex < 0 || _nextIndex >= _values.Length)
        {
            Shuffle(_nextIndex > 0);
        }
        return _values[_nextIndex++];
    }

    private void Shuffle(bool isNextRound)
    {
        var last = _values[_values.Length - 1];
        for (var i = _values.Length - 1; i > 0; i--)
        {
            var j = Random.Range(0, i + 1);
            var tmp = _values[i];
            _values[i] = _values[j];
            _values[j] = tmp;
        }

        // no repeat across the boundary of two rounds
        if (isNextRound && _values.Length > 1 && _values[0] == last)
        {
            _values[0] = _values[1];
            _values[1] = last;
        }
        _nextIndex = 0;
    }
}
