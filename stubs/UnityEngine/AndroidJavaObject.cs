// Stand-in for UnityEngine.AndroidJavaObject: a named Java object whose calls are only written to the log.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private readonly string javaName;

        internal AndroidJavaObject(string javaName)
        {
            this.javaName = javaName;
        }

        public T GetStatic<T>(string fieldName)
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(javaName + "." + fieldName) : default(T);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Debug.Log("Android: " + methodName);
            return default(T);
        }

        public void Dispose()
        {
        }
    }
}
