// Stand-in for Unity's Android Java bridge. Plain: there is no Java VM; the calls the app makes are
// answered as a device would (its activity and content resolver, the device id as android_id, and the
// survey plugin's shouldQuit: true unless its survey is open); anything else answers the type's default.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string className;

        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public ReturnType Call<ReturnType>(string methodName, params object[] args) { return Answer<ReturnType>(methodName, args); }

        public void Call(string methodName, params object[] args) { }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return Answer<ReturnType>(methodName, args); }

        public FieldType GetStatic<FieldType>(string fieldName) { return Answer<FieldType>(fieldName, new object[0]); }

        T Answer<T>(string member, object[] args)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(className + "." + member);
            if (typeof(T) == typeof(string) && member == "getString" && args.Length > 1 && "android_id".Equals(args[1]))
                return (T)(object)SystemInfo.deviceUniqueIdentifier;
            if (typeof(T) == typeof(bool) && member == "shouldQuit") return (T)(object)!Pollfish.HostSurveyOpen;
            return default(T);
        }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
