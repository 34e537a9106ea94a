using System;
using UnityEngine;

/// <summary>
/// The start: loads the example level, runs its first frame, then does one typed action a line.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Level.Load();
        Engine.Frame();
        Console.WriteLine(Player.Usage);
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            Console.Write(Player.Do(line));
    }
}
