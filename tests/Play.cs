using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the example level as the start does: load it and run its first frame.</summary>
public static class Play
{
    public static void Start()
    {
        Level.Load();
        Engine.Frame();
    }

    public static Building Building(string name)
    {
        return GameObject.Find(name).GetComponent<Building>();
    }
}
