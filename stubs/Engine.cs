// Stand-in for the Unity engine's player loop: the host registers a builder for each level, loads one
// and runs frames; scripts get Awake, Start, Update and OnGUI, and coroutines resume in game time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public static class Engine {
        public static readonly List<GameObject> objects = new List<GameObject>();
        public static readonly Dictionary<int, Action> levels = new Dictionary<int, Action>();
        internal static int levelToLoad = -1;

        private class Routine {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float wake;
        }

        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly HashSet<Component> started = new HashSet<Component>();

        // Throws away every object and its coroutines, then builds the level again.
        public static void LoadLevel( int index ) {
            objects.Clear();
            routines.Clear();
            started.Clear();
            NetworkView.Clear();
            levelToLoad = -1;
            Application.loadedLevel = index;
            levels[index]();
        }

        public static void Frame() {
            Network.Dispatch();
            foreach( MonoBehaviour b in Scripts() ) {
                if( started.Add( b ) ) {
                    Send( b, "Start" );
                }
            }
            foreach( MonoBehaviour b in Scripts() ) {
                Send( b, "Update" );
            }
            foreach( Routine r in routines.ToArray() ) {
                // A coroutine ends with its object's deactivation, or when it runs out.
                if( !r.owner.gameObject.activeSelf || (Time.time > r.wake && !Step( r )) ) {
                    routines.Remove( r );
                }
            }
            foreach( MonoBehaviour b in Scripts() ) {
                Send( b, "OnGUI" );
            }
            Time.time += Time.deltaTime;
            Input.keysDown.Clear();
            Input.inputString = string.Empty;
            if( levelToLoad >= 0 ) {
                LoadLevel( levelToLoad );
            }
        }

        private static List<MonoBehaviour> Scripts() =>
            objects.Where( o => o.activeSelf ).SelectMany( o => o.components ).OfType<MonoBehaviour>().Where( b => b.enabled ).ToList();

        public static void StartCoroutine( MonoBehaviour owner, IEnumerator body ) {
            Routine r = new Routine { owner = owner, body = body };
            if( Step( r ) ) {
                routines.Add( r );
            }
        }

        // Runs a coroutine to its next yield; false once it has ended.
        private static bool Step( Routine r ) {
            if( !r.body.MoveNext() ) {
                return false;
            }
            WaitForSeconds wait = r.body.Current as WaitForSeconds;
            r.wake = Time.time + (wait != null ? wait.seconds : 0);
            return true;
        }

        // Calls the named method of a script, private or inherited, as the engine's messages do.
        public static void Send( Component target, string method, params object[] args ) {
            for( Type t = target.GetType(); t != typeof( MonoBehaviour ) && t != null; t = t.BaseType ) {
                MethodInfo m = t.GetMethod( method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly );
                if( m != null ) {
                    m.Invoke( target, BindingFlags.DoNotWrapExceptions, null, args, null );
                    return;
                }
            }
        }
    }
}
