// Stand-in for the Unity engine (UnityEngine, .Rendering, .Playables): Camera, Sprite, SpriteRenderer, SortingGroup, ParticleSystem, PlayableDirector. Not the real engine.
namespace UnityEngine
{
    /// <summary>An orthographic camera looking along its +z.</summary>
    public class Camera : Behaviour
    {
        /// <summary>Half the height of the view in world units.</summary>
        public float orthographicSize = 5;

        /// <summary>Screen pixels (origin bottom left; z = distance in front of the camera) to world space.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfHeight = orthographicSize;
            float halfWidth = orthographicSize * Screen.width / Screen.height;
            var local = new Vector3((position.x / Screen.width * 2 - 1) * halfWidth, (position.y / Screen.height * 2 - 1) * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public class Sprite : Object
    {
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
    }

    /// <summary>Plays or stops; main.startColor is the colour new particles get.</summary>
    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public Color startColor
            {
                get { return system.startColorValue; }
                set { system.startColorValue = value; }
            }
        }

        [SerializeField] Color startColorValue = Color.white;
        bool playing;

        public MainModule main => new MainModule(this);

        /// <summary>Starts this system and those below it.</summary>
        public void Play()
        {
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
                system.playing = true;
        }

        /// <summary>Stops this system and those below it.</summary>
        public void Stop()
        {
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
                system.playing = false;
        }
    }
}

namespace UnityEngine.Rendering
{
    public class SortingGroup : Behaviour
    {
        public int sortingOrder;
    }
}

namespace UnityEngine.Playables
{
    public enum DirectorWrapMode
    {
        Loop = 1,
    }

    public abstract class PlayableAsset : ScriptableObject
    {
    }

    /// <summary>Plays a timeline asset; a null asset plays nothing.</summary>
    public class PlayableDirector : Behaviour
    {
        PlayableAsset asset;
        DirectorWrapMode wrapMode;
        bool playing;

        public void Play(PlayableAsset asset, DirectorWrapMode mode)
        {
            this.asset = asset;
            wrapMode = mode;
            playing = asset != null;
        }
    }
}
