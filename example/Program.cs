// The host's part of the engine: builds the level from the scripts of src/, loads it, and runs frames
// as commands come in on standard input, one a line, until the input ends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using UnityEngine;

// Build runs each time level 0 is loaded, including reloads that scripts ask for through
// Application.LoadLevel, so it must make the whole level from nothing.
Engine.levels[0] = Level.Build;
Engine.LoadLevel( 0 );
// One frame before any command runs, so every script gets Start and a first Update on the fresh
// level before look or any other command sees it.
Engine.Frame();
string line;
// ReadLine gives null at the end of input, which ends the loop. An empty line is still read as a
// command and gets the usage reply.
while( (line = Console.ReadLine()) != null ) {
    int frames = Level.Command( line );
    for( int i = 0; i < frames; i++ ) {
        Engine.Frame();
        // Only runs of more than one frame, which come from wait, are paced. At 0.02 s each frame
        // sleeps 20 ms, so wait 1 takes about a second of real time.
        if( frames > 1 ) {
            Thread.Sleep( (int)(Time.deltaTime * 1000) );
        }
    }
}
// Closes the listener and every peer stream once the input has ended.
Network.Disconnect();

/// <summary>
/// The one level, placed and joined as a Unity scene would join it, and the commands that play it.
/// </summary>
public static class Level {

    // Takes one command and returns how many frames it runs.
    public static int Command( string line ) {
        // Splits at the first space only, so "type open sesame" gives the command "type" and the
        // argument "open sesame".
        string[] words = line.Split( ' ', 2 );
        // A command with no space, such as look, gets an empty argument.
        string arg = words.Length > 1 ? words[1] : string.Empty;
        switch( words[0] ) {
            case "key":
                // A comma is given as "," but is named Comma in KeyCode. Any other name must match
                // a member exactly, as "E" does, or the command falls to the usage line.
                if( !Enum.TryParse( arg == "," ? "Comma" : arg, out KeyCode key ) ) {
                    break;
                }
                // Frame clears keysDown at its end, so the key is down only for the one frame
                // returned here.
                Input.keysDown.Add( key );
                return 1;
            case "type":
                // Turns the two-character escapes \b and \n into a backspace and a newline, so
                // "type sesame\n" gives sesame followed by a newline. Frame clears this text after
                // one frame.
                Input.inputString = arg.Replace( "\\b", "\b" ).Replace( "\\n", "\n" );
                return 1;
            case "enter":
            case "leave":
                // Fails, and so falls to the usage line, when no active object has that name or
                // the object has no collider.
                if( !Walk( arg, words[0] == "enter" ? "OnTriggerEnter" : "OnTriggerExit" ) ) {
                    break;
                }
                return 1;
            case "wait":
                // Parsed with the invariant culture, so "0.5" means half a second whatever the
                // machine's locale.
                if( !float.TryParse( arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds ) ) {
                    break;
                }
                // Frames to run: wait 1 gives 1 / 0.02 = 50. Wait 0.01 gives 0.5, which Math.Round
                // takes to the even 0, so no frame runs. A negative time gives a negative count,
                // which also runs no frame.
                return (int)Math.Round( seconds / Time.deltaTime );
            case "look":
                // Look only prints, so it runs no frame.
                Look();
                return 0;
        }
        // Unknown commands and failed arguments end here, and returning 0 runs no frame.
        Console.WriteLine( "? " + line + " (commands: key K, type TEXT, enter NAME, leave NAME, wait S, look)" );
        return 0;
    }

    // The in-world player walks into or out of the named object.
    static bool Walk( string name, string message ) {
        // Matches only active objects, by their whole name.
        GameObject target = GameObject.Find( name );
        if( !target || !target.collider ) {
            return false;
        }
        InWorldPlayer player = GameManager.Instance.inWorldPlayer;
        // Both sides get the message, as a trigger contact reaches each collider's object: the
        // target receives the player's collider, then the grabber's object receives the target's.
        // In Build the grabber sits on the player's own object, so the second message reaches
        // every script of the player.
        target.SendMessage( message, player.collider );
        player.grabber.gameObject.SendMessage( message, target.collider );
        return true;
    }

    static void Look() {
        // Objects are listed in creation order, and inactive ones are skipped.
        foreach( GameObject o in Engine.objects ) {
            if( !o.activeSelf ) {
                continue;
            }
            List<string> seen = new List<string>();
            // Each known component adds one entry, in the order the components were added. Scripts
            // and other types add nothing.
            foreach( Component c in o.components ) {
                switch( c ) {
                    case Camera cam:
                        seen.Add( "camera " + (cam.enabled ? "on" : "off") );
                        break;
                    case OVRCameraController view:
                        seen.Add( "view " + (view.enabled ? "on" : "off") );
                        break;
                    case TextMesh text:
                        seen.Add( "text \"" + text.text.Replace( "\n", "\\n" ) + "\"" );
                        break;
                    case GUIText text:
                        seen.Add( "text \"" + text.text.Replace( "\n", "\\n" ) + "\"" );
                        break;
                    case GUITexture texture:
                        Movie( seen, texture.texture );
                        break;
                    case MeshRenderer renderer:
                        // A new material prints as RGBA(1.00, 1.00, 1.00, 1.00).
                        seen.Add( renderer.enabled ? "shown " + renderer.material.color : "hidden" );
                        Movie( seen, renderer.material.mainTexture );
                        break;
                    case Animation animation:
                        // playing stays null until Play is called, so an animation that has not
                        // been played adds nothing.
                        if( animation.playing != null ) {
                            seen.Add( "plays " + animation.playing.name + " at speed " + animation.playing.speed );
                        }
                        break;
                    case Collider collider:
                        seen.Add( collider.enabled ? "solid" : "not solid" );
                        break;
                }
            }
            // Layer and local position are always shown. Rotation is shown only when it is not
            // exactly identity, field by field, so the overhead camera adds turned (0.71, 0.00,
            // 0.00, 0.71).
            seen.Add( "layer " + o.layer );
            seen.Add( "at " + o.transform.localPosition );
            if( !o.transform.rotation.Equals( Quaternion.identity ) ) {
                seen.Add( "turned " + o.transform.rotation );
            }
            // One line per object, for example: Goal: solid, layer 0, at (0.00, 0.00, 0.00).
            Console.WriteLine( o.name + ": " + string.Join( ", ", seen ) );
        }
    }

    static void Movie( List<string> seen, Texture texture ) {
        // A null texture, or a movie that is not playing, adds nothing.
        if( texture is MovieTexture movie && movie.isPlaying ) {
            seen.Add( "movie " + movie.name + " playing" );
        }
    }

    /// <summary>
    /// The new object registers itself with the engine and gets a Transform. T's Awake runs inside
    /// AddComponent, before the caller sets any of its fields. A null parent leaves the object at
    /// the top level.
    /// </summary>
    static T Make<T>( string name, Transform parent = null ) where T : Component, new() {
        GameObject o = new GameObject( name );
        o.transform.parent = parent;
        return o.AddComponent<T>();
    }

    static MovieTexture MovieClip( string name ) {
        return new MovieTexture { name = name };
    }

    static AudioClip Sound( string name ) {
        return new AudioClip { name = name };
    }

    static Animation Animated( GameObject o, string clip ) {
        Animation animation = o.AddComponent<Animation>();
        // The clip is registered under its own name, so Play with that name finds it.
        animation.AddClip( new AnimationClip { name = clip, length = 1 }, clip );
        return animation;
    }

    /// <summary>
    /// The movie may be null, as for CreditsShade, which leaves the material without a texture.
    /// </summary>
    static MeshRenderer Shown( string name, MovieTexture movie, Transform parent ) {
        MeshRenderer renderer = Make<MeshRenderer>( name, parent );
        renderer.material.mainTexture = movie;
        return renderer;
    }

    static GUITexture Screen( string name ) {
        GUITexture screen = Make<GUITexture>( name );
        // The movie is named from the object, so Win1 gets win1_movie.
        screen.texture = MovieClip( name.ToLower() + "_movie" );
        return screen;
    }

    static KeyPickup Key( string name ) {
        // The collider's object also carries the pickup, a speaker, a network view and a spinning
        // animation. Its label is a child named after the key, such as Key1Label.
        KeyPickup key = Make<Collider>( name ).gameObject.AddComponent<KeyPickup>();
        key.gameObject.AddComponent<AudioSource>();
        key.gameObject.AddComponent<NetworkView>();
        Animated( key.gameObject, "key_spin" );
        key.clip = Sound( "key_chime" );
        key.keyName = Make<TextMesh>( name + "Label", key.transform );
        return key;
    }

    static Lock Door( string name, KeyPickup key, string passcode ) {
        Lock door = Make<Collider>( name ).gameObject.AddComponent<Lock>();
        door.gameObject.AddComponent<NetworkView>();
        Animated( door.gameObject, "door_open" );
        door.clip = Sound( "door_unlock" );
        door.key = key;
        // The key may be null for a door opened by passcode only. A null passcode adds no
        // DoorPasscode, so door.passcode stays unset.
        if( passcode != null ) {
            door.passcode = door.gameObject.AddComponent<DoorPasscode>();
            door.passcode.passcode = passcode;
        }
        return door;
    }

    public static void Build() {
        // Network view ids follow creation order from 1: this view gets 1, the in-world player's
        // 2, Key1 and Key2 get 3 and 4, and the three doors 5 to 7. Both copies run this same
        // Build, so an RPC finds the same object on each. Adding or moving a NetworkView shifts
        // every later id.
        GameManager gameManager = Make<NetworkView>( "GameManager" ).gameObject.AddComponent<GameManager>();
        gameManager.loseSFX = Sound( "lose_sting" );

        GameObject inWorld = Make<Collider>( "InWorldPlayer" ).gameObject;
        inWorld.tag = "Player";
        // Goes on the player's own object, where InWorldPlayer.SetIsActivePlayer looks it up.
        inWorld.AddComponent<OVRCameraController>();
        inWorld.AddComponent<NetworkView>();
        gameManager.inWorldPlayer = inWorld.AddComponent<InWorldPlayer>();
        gameManager.inWorldPlayer.grabber = inWorld.AddComponent<PickupGrabber>();
        gameManager.inWorldPlayer.leftText = Make<TextMesh>( "LeftText", inWorld.transform );
        gameManager.inWorldPlayer.rightText = Make<TextMesh>( "RightText", inWorld.transform );

        // The overhead camera looks straight down.
        Camera overhead = Make<Camera>( "OverWorldPlayer" );
        // The four values are (sin 45°, 0, 0, cos 45°), a quarter turn about x.
        overhead.transform.rotation = new Quaternion( 0.7071f, 0, 0, 0.7071f );
        gameManager.overWorldPlayer = overhead.gameObject.AddComponent<OverWorldPlayer>();

        OverWorldGUI gui = Make<OverWorldGUI>( "OverWorldGUI" );
        gui.scoreText = Make<GUIText>( "ScoreText", gui.transform );
        gui.inputText = Make<GUIText>( "InputText", gui.transform );
        gui.keyText = Make<GUIText>( "KeyText", gui.transform );

        gameManager.winLoseCyl = Make<RotateSlow>( "WinLoseCyl" );
        // The screens are top-level objects, not children of the cylinder, and each gets its own
        // movie.
        gameManager.winLoseCyl.winObjs = new List<GameObject> { Screen( "Win1" ).gameObject, Screen( "Win2" ).gameObject };
        gameManager.winLoseCyl.loseObjs = new List<GameObject> { Screen( "Lose1" ).gameObject, Screen( "Lose2" ).gameObject };

        // myCamCont is the controller on the title object itself. The cameras and shown spheres
        // below are its children.
        TitleScreen title = Make<OVRCameraController>( "TitleScreen" ).gameObject.AddComponent<TitleScreen>();
        title.myCamCont = title.GetComponent<OVRCameraController>();
        title.myCamera = Make<Camera>( "TitleCamera", title.transform );
        title.myCameraL = Make<Camera>( "TitleCameraL", title.transform );
        title.myCameraR = Make<Camera>( "TitleCameraR", title.transform );
        title.startSphere1 = Shown( "StartSphere1", MovieClip( "intro1" ), title.transform );
        title.startSphere2 = Shown( "StartSphere2", MovieClip( "intro2" ), title.transform );
        title.startSphere3 = Shown( "StartSphere3", MovieClip( "intro3" ), title.transform );
        title.credits = Shown( "Credits", MovieClip( "credits" ), title.transform );
        title.creditsAlpha = Shown( "CreditsShade", null, title.transform );

        // Needs no setup, so its default address and port are used.
        Make<NetworkLobby>( "NetworkLobby" );

        KeyPickup key1 = Key( "Key1" );
        KeyPickup key2 = Key( "Key2" );
        // Three doors: one opens with a key only, one with a passcode only, and one needs both
        // Key2 and a passcode.
        Door( "KeyLock", key1, null );
        Door( "PasscodeLock", null, "sesame" );
        Door( "KeyPasscodeLock", key2, "swordfish" );

        LaserTrap laserTrap = Make<LaserTrap>( "LaserTrap" );
        Animated( laserTrap.gameObject, "laser_open" );
        laserTrap.isActive = true;
        laserTrap.offSetTimer = 1;
        laserTrap.closedTimer = 2;
        laserTrap.openTimer = 2;
        laserTrap.laserBeam1 = Make<Collider>( "LaserBeam1", laserTrap.transform ).gameObject.AddComponent<LaserBeam>();
        laserTrap.laserBeam2 = Make<Collider>( "LaserBeam2", laserTrap.transform ).gameObject.AddComponent<LaserBeam>();
        laserTrap.laserBeam3 = Make<Collider>( "LaserBeam3", laserTrap.transform ).gameObject.AddComponent<LaserBeam>();
        laserTrap.laserBeam4 = Make<Collider>( "LaserBeam4", laserTrap.transform ).gameObject.AddComponent<LaserBeam>();

        TrapDoor trapDoor = Make<TrapDoor>( "TrapDoor" );
        trapDoor.floor = Make<Collider>( "TrapFloor", trapDoor.transform ).gameObject;
        // The lid is made bare and then parented. It and its two parts each get layer 8
        // separately, because setting a layer here changes no child.
        trapDoor.door = Animated( new GameObject( "TrapDoorLid" ), "trap_open" ).gameObject;
        trapDoor.door.transform.parent = trapDoor.transform;
        trapDoor.door.layer = 8;
        Make<MeshRenderer>( "TrapDoorHinge", trapDoor.door.transform ).gameObject.layer = 8;
        Make<MeshRenderer>( "TrapDoorPanel", trapDoor.door.transform ).gameObject.layer = 8;
        trapDoor.shaft = Make<MeshRenderer>( "TrapShaft", trapDoor.transform ).gameObject;
        // Inactive from the start, so Find, Look and the frame loop skip it until something
        // activates it.
        trapDoor.shaft.SetActive( false );
        trapDoor.trigger = Make<Collider>( "TrapTrigger", trapDoor.transform ).gameObject.AddComponent<TrapTrigger>();
        trapDoor.trigger.parentTrap = trapDoor;

        // Has a collider, so enter Goal and leave Goal can reach it.
        Make<Collider>( "Goal" ).gameObject.AddComponent<Goal>();
    }
}
