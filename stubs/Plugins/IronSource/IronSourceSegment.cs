// Stand-in for ironSource's user segment (IronSourceSegment): a plain holder of the values the game sets.
using System.Collections.Generic;

public class IronSourceSegment
{
    public string segmentName;
    public Dictionary<string, string> customs;
}
