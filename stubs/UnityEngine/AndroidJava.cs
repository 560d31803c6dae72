// Stand-in for the Unity engine (AndroidJavaClass, AndroidJavaObject): there is no Android here; calls are recorded and reach nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public readonly string className;
        public readonly List<string> calls = new List<string>();
        public AndroidJavaObject(string className) { this.className = className; }

        public T GetStatic<T>(string fieldName)
        {
            calls.Add("get " + fieldName);
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(className + "." + fieldName) : default(T);
        }
        public T Call<T>(string methodName, params object[] args)
        {
            calls.Add(methodName);
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
