using UnityEngine;

/// <summary>
/// Config asset loaded once from Resources by the type's name.
/// </summary>
public abstract class SingletonConfigInResource<T> : ScriptableObject where T : SingletonConfigInResource<T>
{
    static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Resources.Load<T>(typeof(T).Name);
            }
            return instance;
        }
    }
}
