// Stand-in for the Unity engine: Android bridge (AndroidJavaObject/Class) and the on-screen keyboard. No Java side:
// calls are logged and answer empty values (a Java object answers a new empty object), except the push plugin's (AndroidPushPlugin.cs)
// and the Google+ login's (AndroidGooglePlusPlugin.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class AndroidJavaObject : IDisposable
    {
        readonly string className;
        readonly Dictionary<string, object> statics = new Dictionary<string, object>();

        /// <summary>
        /// Only the class name is kept; args are ignored and no Java object is created, unlike
        /// Unity, which constructs the Java object through JNI.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
        }

        internal string ClassName
        {
            get { return className; }
        }

        static T Answer<T>()
        {
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject("java.lang.Object");
            }
            if (typeof(T) == typeof(AndroidJavaClass))
            {
                return (T)(object)new AndroidJavaClass("java.lang.Object");
            }
            return default(T);
        }

        public void Call(string methodName, params object[] args)
        {
            object answer;
            if (className == AndroidGooglePlusPlugin.ClassName && AndroidGooglePlusPlugin.TryCall(methodName, args, out answer))
            {
                Debug.Log("AndroidJavaObject " + className + "." + methodName + " (Google+ plugin stand-in)");
                return;
            }
            // Unity would invoke the Java method and throw if it is missing; here any other call
            // is only logged.
            Debug.Log("AndroidJavaObject " + className + "." + methodName + " (no Java side)");
        }

        public T Call<T>(string methodName, params object[] args)
        {
            object answer;
            if (className == AndroidGooglePlusPlugin.ClassName && AndroidGooglePlusPlugin.TryCall(methodName, args, out answer) && answer is T)
            {
                Debug.Log("AndroidJavaObject " + className + "." + methodName + " (Google+ plugin stand-in): " + answer);
                return (T)answer;
            }
            Debug.Log("AndroidJavaObject " + className + "." + methodName + " (no Java side)");
            return Answer<T>();
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Debug.Log("AndroidJavaClass " + className + "." + methodName + " (no Java side)");
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            object answer;
            if (className == AndroidGooglePlusPlugin.ClassName && methodName == "GetInstance" && typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject(className);
            }
            if (AndroidPushPlugin.TryAnswer(className, methodName, out answer) && answer is T)
            {
                Debug.Log("AndroidJavaClass " + className + "." + methodName + " (push plugin stand-in): " + answer);
                return (T)answer;
            }
            Debug.Log("AndroidJavaClass " + className + "." + methodName + " (no Java side)");
            return Answer<T>();
        }

        public T Get<T>(string fieldName)
        {
            // Instance fields share one per-object dictionary with the static ones here, while
            // Unity reads the Java object's own field.
            return GetStatic<T>(fieldName);
        }

        public void Set<T>(string fieldName, T value)
        {
            SetStatic(fieldName, value);
        }

        public T GetStatic<T>(string fieldName)
        {
            object v;
            if (statics.TryGetValue(fieldName, out v) && v is T)
            {
                return (T)v;
            }
            return Answer<T>();
        }

        public void SetStatic<T>(string fieldName, T value)
        {
            statics[fieldName] = value;
        }

        public IntPtr GetRawObject()
        {
            // Always zero here, where Unity returns the JNI reference of the Java object.
            return IntPtr.Zero;
        }

        public void Dispose()
        {
        }
    }

    public partial class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    public partial class TouchScreenKeyboard
    {
        /// <summary>The keyboards opened and not yet done (the host types into the last one).</summary>
        public static readonly List<TouchScreenKeyboard> Opened = new List<TouchScreenKeyboard>();

        public string text = string.Empty;
        public bool done;
        public bool wasCanceled;
        public bool active = true;
        public TouchScreenKeyboardType type;
        public bool secure;

        public static bool hideInput;

        public static TouchScreenKeyboard Open(string text)
        {
            return Open(text, TouchScreenKeyboardType.Default, true, false, false);
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType)
        {
            return Open(text, keyboardType, true, false, false);
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure)
        {
            return Open(text, keyboardType, autocorrection, multiline, secure, false, string.Empty);
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
        {
            // No system keyboard is shown; autocorrection, multiline, alert and textPlaceholder
            // are ignored.
            TouchScreenKeyboard kb = new TouchScreenKeyboard { text = text ?? string.Empty, type = keyboardType, secure = secure };
            Opened.Add(kb);
            return kb;
        }

        /// <summary>Stand-in: the user enters this text and presses done.</summary>
        public void Enter(string value)
        {
            text = value ?? string.Empty;
            done = true;
            active = false;
            Opened.Remove(this);
        }
    }
}
