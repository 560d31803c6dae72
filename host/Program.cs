// The start: does what the Unity engine would for this game (see README "The start").
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        Console.WriteLine("host: the engine stand-in is not in the build yet");
        return 1;
    }
}
