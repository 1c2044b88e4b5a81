using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// A settings asset with one instance, loaded once from Resources under the name of its class
    /// (ProjectSettings from "ProjectSettings"). Without an asset the settings hold their defaults.
    /// </summary>
    public abstract class BaseSettings<T> : ScriptableObject where T : BaseSettings<T>
    {
        private static T instance;

        public static T GetInstance()
        {
            if (instance == null)
            {
                instance = Resources.Load<T>(typeof(T).Name);
                if (instance == null)
                {
                    Debug.LogWarning("No " + typeof(T).Name + " asset in Resources; the defaults are used");
                    instance = ScriptableObject.CreateInstance<T>();
                }
            }
            return instance;
        }
    }
}
