/*
 * Holds two read-only values and compares pairs by value: components match when both are null or
 * Equals agrees, and the hash adds the component hashes.
 */
using UnityEngine;
using System;

public class Pair<X, Y>
{
    private X _x;
    private Y _y;

    public Pair(X first, Y second)
    {
        _x = first;
        _y = second;
    }

    public X first
    {
        get { return _x; }
    }

    public Y second
    {
        get { return _y; }
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
            return false;
        if (object.ReferenceEquals(this, obj))
            return true;

        // A Pair with other type arguments fails this cast, so it is never equal.
        Pair<X, Y> other = obj as Pair<X, Y>;
        if (other == null)
            return false;

        return (this.first == null && other.first == null || this.first != null && this.first.Equals(other.first)) &&
               (this.second == null && other.second == null || this.second != null && this.second.Equals(other.second));
    }

    public override int GetHashCode()
    {
        int x = 0;

        // A null component adds zero, so Pair(null, null) hashes to 0.
        if (first != null)
            x = x + first.GetHashCode();
        if (second != null)
            x = x + second.GetHashCode();

        return x;
    }
} 
