// Stand-in for Unity's UnityEngine.Assertions: only the members this game calls; a failed assertion throws.
using System;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    public static class Assert
    {
        public static void IsTrue(bool condition) { IsTrue(condition, null); }
        public static void IsTrue(bool condition, string message) { if (!condition) throw new AssertionException("Assertion failed. Value was False", message); }
    }
}
