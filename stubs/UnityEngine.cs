// Stand-in for the Unity engine (UnityEngine.dll, the old API): only the types and members that src/
// and the example use. The player loop is in Engine.cs, the network in Network.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Object {
        public virtual string name { get; set; }

        // As in Unity, a missing object tests false in `if( x )`.
        public static implicit operator bool( Object o ) => o != null;

        public override string ToString() => name + " (" + GetType().Name + ")";
    }

    public class GameObject : Object {
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf = true;
        public readonly List<Component> components = new List<Component>();

        public GameObject( string name ) {
            this.name = name;
            Engine.objects.Add( this );
            AddComponent<Transform>();
        }

        public GameObject gameObject => this;
        public Transform transform => GetComponent<Transform>();
        public AudioSource audio => GetComponent<AudioSource>();
        public Animation animation => GetComponent<Animation>();
        public Collider collider => GetComponent<Collider>();
        public Camera camera => GetComponent<Camera>();
        public GUITexture guiTexture => GetComponent<GUITexture>();
        public NetworkView networkView => GetComponent<NetworkView>();

        /// <summary>
        /// Only sets the flag, sending no OnEnable, OnDisable or Awake. Child objects keep running,
        /// unlike Unity, where deactivating a parent stops its children.
        /// </summary>
        public void SetActive( bool value ) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new() {
            T c = new T();
            c.gameObject = this;
            components.Add( c );
            if( activeSelf ) {
                Engine.Send( c, "Awake" );
            }
            return c;
        }

        public T GetComponent<T>() where T : Component {
            foreach( Component c in components ) {
                if( c is T ) {
                    return (T)c;
                }
            }
            return null;
        }

        // Delivers an engine message, such as OnTriggerEnter, to every script of this object.
        public void SendMessage( string methodName, object value ) => Broadcast( methodName, value );

        internal void Broadcast( string methodName, params object[] args ) {
            foreach( Component c in components.ToArray() ) {
                Engine.Send( c, methodName, args );
            }
        }

        /// <summary>
        /// A name containing a slash is matched as a plain name, unlike Unity, which reads it as a
        /// path.
        /// </summary>
        public static GameObject Find( string name ) => Engine.objects.Find( o => o.activeSelf && o.name == name );
    }

    public class Component : Object {
        public GameObject gameObject;

        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;
        public AudioSource audio => gameObject.audio;
        public Animation animation => gameObject.animation;
        public Collider collider => gameObject.collider;
        public Camera camera => gameObject.camera;
        public NetworkView networkView => gameObject.networkView;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Transform : Component {
        public Vector3 localPosition;
        /// <summary>
        /// Stored as set and not combined with the parent's rotation, unlike Unity, where rotation
        /// is the world rotation.
        /// </summary>
        public Quaternion rotation = Quaternion.identity;
        private Transform _parent;
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent {
            get => _parent;
            set {
                if( _parent ) {
                    _parent.children.Remove( this );
                }
                _parent = value;
                if( value ) {
                    value.children.Add( this );
                }
            }
        }

        public int childCount => children.Count;

        public Transform GetChild( int index ) => children[index];
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {
        public void StartCoroutine( IEnumerator routine ) => Engine.StartCoroutine( this, routine );
    }

    public class Camera : Behaviour { }

    public class AudioClip : Object { }

    // The game's speaker: each sound is a line on the console.
    public class AudioSource : Behaviour {
        public void PlayOneShot( AudioClip clip ) => Console.WriteLine( "[sound] " + name + " plays " + clip.name );
    }

    public class TextMesh : Component {
        public string text = string.Empty;
    }

    public class GUIText : Behaviour {
        public string text = string.Empty;
    }

    public class GUITexture : Behaviour {
        public Texture texture;
    }

    public class Texture : Object { }

    public class MovieTexture : Texture {
        public bool isPlaying;

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;
    }

    public class Material : Object {
        public Texture mainTexture;
        public Color color = new Color( 1, 1, 1, 1 );
    }

    public class MeshRenderer : Component {
        public Material material = new Material();
        public bool enabled = true;
    }

    public class Collider : Component {
        public bool enabled = true;
    }

    public class AnimationClip : Object {
        public float length;
    }

    public class AnimationState {
        public string name;
        public AnimationClip clip;
        public float speed = 1;
        public float time;
    }

    public class Animation : Behaviour, IEnumerable {
        public readonly List<AnimationState> states = new List<AnimationState>();
        public AnimationState playing;

        public void AddClip( AnimationClip clip, string newName ) => states.Add( new AnimationState { name = newName, clip = clip } );

        public IEnumerator GetEnumerator() => states.GetEnumerator();

        // Plays the first clip.
        public void Play() => playing = states[0];

        public void Play( string animation ) => playing = states.Find( s => s.name == animation );
    }

    public enum KeyCode { C, E, H, J, Comma }

    // Filled by the host for one frame.
    public static class Input {
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static string inputString = string.Empty;

        public static bool GetKeyDown( KeyCode key ) => keysDown.Contains( key );
    }

    // The game's log.
    public static class Debug {
        public static void Log( object message ) => Console.WriteLine( message );
    }

    public static class Time {
        /// <summary>
        /// Fixed at 0.02 here. In Unity it is the measured length of the last frame.
        /// </summary>
        public static float deltaTime = 0.02f;
        public static float time;
    }

    public class WaitForSeconds {
        public readonly float seconds;

        public WaitForSeconds( float seconds ) => this.seconds = seconds;
    }

    public static class Application {
        public static int loadedLevel;

        // Carried out at the end of the frame.
        public static void LoadLevel( int index ) => Engine.levelToLoad = index;
    }

    public static class LayerMask {
        private static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>
        /// Only built-in layer names are found, and any other name gives -1. Unity also finds
        /// layers defined in the project.
        /// </summary>
        public static int NameToLayer( string layerName ) => Array.IndexOf( builtIn, layerName );
    }

    public class RPCAttribute : Attribute { }

    public struct Vector3 {
        public float x, y, z;

        public Vector3( float x, float y, float z ) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3();

        public static Vector3 operator *( float d, Vector3 a ) => new Vector3( d * a.x, d * a.y, d * a.z );

        public override string ToString() => string.Format( "({0:F2}, {1:F2}, {2:F2})", x, y, z );
    }

    public struct Quaternion {
        public float x, y, z, w;

        public Quaternion( float x, float y, float z, float w ) {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion( 0, 0, 0, 1 );

        public override string ToString() => string.Format( "({0:F2}, {1:F2}, {2:F2}, {3:F2})", x, y, z, w );
    }

    public struct Color {
        public float r, g, b, a;

        public Color( float r, float g, float b, float a ) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString() => string.Format( "RGBA({0:F2}, {1:F2}, {2:F2}, {3:F2})", r, g, b, a );
    }

    public static class Mathf {
        public static float Clamp( float value, float min, float max ) => Math.Clamp( value, min, max );

        public static float Min( float a, float b ) => Math.Min( a, b );
    }
}
