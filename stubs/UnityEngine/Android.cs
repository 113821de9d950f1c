// Part of the stand-in for the Unity engine: the Android Java bridge. Off an Android device there
// is no Java VM, so creating a Java object or looking up a class throws, as Unity does.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            throw NotOnAndroid(className);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            throw NotOnAndroid(methodName);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            throw NotOnAndroid(methodName);
        }

        /// <summary>
        /// Releases nothing, since construction here always throws; Unity's Dispose frees the Java
        /// reference its object holds.
        /// </summary>
        public void Dispose()
        {
        }

        internal static Exception NotOnAndroid(string what)
        {
            return new Exception("Java is only reachable on an Android device (" + what + ").");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    public static class AndroidJNI
    {
        public static IntPtr FindClass(string name)
        {
            throw AndroidJavaObject.NotOnAndroid(name);
        }
    }
}
