/*
 * Identifies an undirected link between two board cards, so a link and its reverse compare and
 * hash as the same key.
 */
using System;

namespace Sherlock.Shared;

public readonly struct BoardLinkKey : IEquatable<BoardLinkKey>
{
    public string A { get; }
    public string B { get; }

    public BoardLinkKey(string from, string to)
    {
        // The ordinal sort puts the smaller id in A: ("S:b", "S:a") gives A = "S:a".
        var flip = string.CompareOrdinal(from, to) > 0;
        A = flip ? to : from;
        B = flip ? from : to;
    }

    public bool Equals(BoardLinkKey other) => A == other.A && B == other.B;

    public override bool Equals(object? obj) => obj is BoardLinkKey other && Equals(other);

    public override int GetHashCode() => (((A?.GetHashCode() ?? 0) * 397) ^ (B?.GetHashCode() ?? 0));
}
