using UnityEngine;

public enum SingleMode
{
    /// <summary>
    /// A second instance is destroyed and the first one stays.
    /// </summary>
    Delete_New,
    /// <summary>
    /// A second instance replaces the first one, which is destroyed.
    /// </summary>
    Replace_Old2New,
}

/// <summary>
/// One instance per type, registered in Awake.
/// </summary>
public abstract class SingleMono<T> : MonoBehaviour where T : SingleMono<T>
{
    public static T Instance { get; private set; }

    public virtual SingleMode singleMode { get => SingleMode.Delete_New; }

    /// <summary>
    /// False when this instance is the one removed.
    /// </summary>
    protected virtual bool Awake()
    {
        if (Instance != null && Instance != this)
        {
            if (singleMode == SingleMode.Delete_New)
            {
                Destroy(gameObject);
                return false;
            }
            Destroy(Instance.gameObject);
        }
        Instance = (T)this;
        return true;
    }
}
