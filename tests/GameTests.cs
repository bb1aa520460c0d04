/*
 * Drives the game through scripted text commands and checks it with xUnit. Each test starts from a
 * level loaded by the constructor and feeds commands such as key presses, trigger entries, typing
 * and waits through Play, which steps the engine frame by frame. It then inspects scene objects
 * found by name, the GameManager instance and the captured console output. Joining is pointed at a
 * local TcpListener, and Dispose resets the network, the listener and the sensor count before the
 * next test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

// The game keeps static state: one test at a time, each on a freshly loaded level.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

public class GameTests : IDisposable {
    /// <summary>
    /// Port 0 lets the operating system pick a free loopback port; the real port is read back from
    /// LocalEndpoint after Start.
    /// </summary>
    private readonly TcpListener fakeHost = new TcpListener( IPAddress.Loopback, 0 );
    /// <summary>
    /// Collects everything the game writes to the console, so tests can search it for lines such as
    /// "Key1 plays key_chime".
    /// </summary>
    private readonly StringWriter log = new StringWriter();

    /// <summary>
    /// Read on every use, not cached, because a reload can replace the instance, as the win and
    /// lose tests check with Assert.NotSame.
    /// </summary>
    private static GameManager game => GameManager.Instance;

    public GameTests() {
        // Redirected before the first load, so output produced while the level starts is captured
        // too.
        Console.SetOut( log );
        // Registers the level builder as index 0, the index that Reload and
        // LaserTrap_InactiveTrapStaysOpen load.
        Engine.levels[0] = Level.Build;
        Reload();
    }

    public void Dispose() {
        Network.Disconnect();
        fakeHost.Stop();
        // SensorCount is static, so a test that sets it to 1 would otherwise carry the headset
        // setup into the following tests.
        OVRDevice.SensorCount = 0;
    }

    private static void Reload() {
        Engine.LoadLevel( 0 );
        // Tests begin from a level that has already been stepped once;
        // LaserTrap_InactiveTrapStaysOpen calls LoadLevel alone so it can clear isActive before
        // any frame runs.
        Engine.Frame();
    }

    // Runs the example's commands, each with its frames.
    private static void Play( params string[] lines ) {
        foreach( string line in lines ) {
            // A command returning zero or a negative count runs no frame, and the next command
            // follows directly.
            for( int frames = Level.Command( line ); frames > 0; frames-- ) {
                Engine.Frame();
            }
        }
    }

    private static T Find<T>( string name ) where T : Component {
        return GameObject.Find( name ).GetComponent<T>();
    }

    private static bool Playing( string movieObject ) {
        // If the texture is not a MovieTexture, the as cast yields null and reading isPlaying
        // throws.
        return (Find<GUITexture>( movieObject ).texture as MovieTexture).isPlaying;
    }

    private static void Host() {
        // The 0.02 s wait gives the engine frames to move from the lobby into play.
        Play( "key H", "wait 0.02" );
    }

    // A bare listener stands for the hosting copy.
    private void PointTheLobbyAtAFakeHost() {
        fakeHost.Start();
        // The lobby's port is replaced with the listener's, so a join attempt targets this
        // loopback socket.
        Find<NetworkLobby>( "NetworkLobby" ).port = ((IPEndPoint)fakeHost.LocalEndpoint).Port;
    }

    // Joins as the overhead player.
    private void Join() {
        PointTheLobbyAtAFakeHost();
        Play( "key J", "wait 0.02" );
    }

    [Fact]
    public void Lobby_HostingStartsPlayAndTurnsTheTitleScreenOff() {
        Assert.Equal( GameManager.State.kNetworkLobby, game.state );
        Assert.True( Find<Camera>( "TitleCamera" ).enabled );

        Host();

        Assert.Equal( GameManager.State.kPlaying, game.state );
        Assert.False( Find<Camera>( "TitleCamera" ).enabled );
        Assert.False( (Find<MeshRenderer>( "StartSphere1" ).material.mainTexture as MovieTexture).isPlaying );
    }

    [Fact]
    public void Lobby_JoiningWithNoHostStaysInTheLobby() {
        PointTheLobbyAtAFakeHost();
        // Stopping the listener right after taking its port leaves nothing listening there, so the
        // join has no host to reach.
        fakeHost.Stop();

        Play( "key J", "wait 0.1" );

        Assert.Equal( GameManager.State.kNetworkLobby, game.state );
    }

    [Fact]
    public void TitleScreen_IntroSpheresSlideBackInTurn() {
        // Timeline: StartSphere2 is still at z 0 at 2.6 s and at -0.2 by 3.1 s; StartSphere3 is
        // still at 0 at 3.1 s and at -0.2 by 6.5 s.
        Play( "wait 2.6" );
        Assert.Equal( 0f, Find<Transform>( "StartSphere2" ).localPosition.z );

        Play( "wait 0.5" );
        Assert.Equal( -0.2f, Find<Transform>( "StartSphere2" ).localPosition.z );
        Assert.Equal( 0f, Find<Transform>( "StartSphere3" ).localPosition.z );

        Play( "wait 3.4" );
        Assert.Equal( -0.2f, Find<Transform>( "StartSphere3" ).localPosition.z );
    }

    [Fact]
    public void TitleScreen_CreditsFadeInIgnoreCAndHide() {
        MeshRenderer credits = Find<MeshRenderer>( "Credits" );
        MeshRenderer shade = Find<MeshRenderer>( "CreditsShade" );

        Play( "key C", "wait 0.3" );
        Assert.True( (credits.material.mainTexture as MovieTexture).isPlaying );
        // At 0.3 s the movie already plays while the shade is still fully transparent.
        Assert.Equal( 0f, shade.material.color.a );

        Play( "wait 0.5", "key C" );
        // By 0.8 s the shade alpha has reached 0.8, compared to three decimal places.
        Assert.Equal( 0.8f, shade.material.color.a, 3 );
        Assert.True( credits.enabled );

        // The second C did not start the credits again, so they still end 8.66 s after the first.
        Play( "wait 7.9" );
        Assert.False( credits.enabled );
        Assert.False( (credits.material.mainTexture as MovieTexture).isPlaying );

        // At 0.3 + 0.5 + 7.9 = 8.7 s, just past 8.66 s, the credits are hidden; 0.4 s later the
        // shade alpha is back at 0.
        Play( "wait 0.4" );
        Assert.Equal( 0f, shade.material.color.a );
    }

    [Fact]
    public void TitleScreen_HeadsetSensorUsesTheLeftAndRightViews() {
        OVRDevice.SensorCount = 1;
        // The constructor's load ran before SensorCount was set, so the level is loaded again to
        // pick the headset cameras.
        Reload();

        Assert.False( Find<Camera>( "TitleCamera" ).enabled );
        Assert.True( Find<Camera>( "TitleCameraL" ).enabled );
        Assert.True( Find<Camera>( "TitleCameraR" ).enabled );
        Assert.True( Find<OVRCameraController>( "TitleScreen" ).enabled );
    }

    [Fact]
    public void Players_ServerControlsTheInWorldPlayerAndCommaSwitches() {
        OVRCameraController view = Find<OVRCameraController>( "InWorldPlayer" );
        Camera overhead = Find<Camera>( "OverWorldPlayer" );
        Assert.False( view.enabled || overhead.enabled );

        Host();
        Assert.True( view.enabled && !overhead.enabled );

        // The overhead player grabs nothing.
        Play( "key ,", "enter Key1", "key E" );
        Assert.True( !view.enabled && overhead.enabled );
        Assert.Empty( game.keys );

        // A second comma switches back, so on the host the key toggles between the two players.
        Play( "key ," );
        Assert.True( view.enabled && !overhead.enabled );
    }

    [Fact]
    public void Players_ClientAlwaysControlsTheOverheadPlayer() {
        Join();
        // Comma is pressed to show it does not hand the in-world player to a client.
        Play( "key ," );

        Assert.False( Find<OVRCameraController>( "InWorldPlayer" ).enabled );
        Assert.True( Find<Camera>( "OverWorldPlayer" ).enabled );
    }

    [Fact]
    public void Typing_ClientTextShowsInTheGuiAndOnBothInWorldTextsWrappedEvery20() {
        string text = new string( 'a', 45 );
        // 45 characters wrap into lines of 20, 20 and 5, with a newline after each full line and
        // none at the end.
        string wrapped = new string( 'a', 20 ) + "\n" + new string( 'a', 20 ) + "\naaaaa";
        Join();
        Play( "type " + text );

        Assert.Equal( text, Find<GUIText>( "InputText" ).text );
        Assert.Equal( wrapped, game.inWorldPlayer.leftText.text );
        Assert.Equal( wrapped, game.inWorldPlayer.rightText.text );
    }

    [Fact]
    public void Typing_DropsOthersAndEditsWithBackspaceAndReturn() {
        Join();
        // The leading backspace on an empty string removes nothing, and # and @ are dropped,
        // leaving abc.
        Play( "type \\ba#b@c" );
        Assert.Equal( "abc", game.GetSharedInputString() );

        Play( "type \\b" );
        Assert.Equal( "ab", game.GetSharedInputString() );

        // A return clears the shared string rather than adding a newline to it.
        Play( "type \\n" );
        Assert.Equal( string.Empty, game.GetSharedInputString() );
    }

    [Fact]
    public void Keys_GrabbedOnceInOrderWithSoundAndLabelCleared() {
        TextMesh label = Find<TextMesh>( "Key1Label" );
        Assert.Equal( "Key1", label.text );
        Assert.Equal( Find<Transform>( "OverWorldPlayer" ).rotation, label.transform.rotation );

        Host();
        // The second E on Key1 must not add it again, so KeyText lists Key1 then Key2, each line
        // ending in a newline.
        Play( "enter Key1", "key E", "key E", "leave Key1", "enter Key2", "key E" );

        Assert.Equal( "Keys:\nKey1\nKey2\n", Find<GUIText>( "KeyText" ).text );
        Assert.Equal( string.Empty, label.text );
        Assert.Equal( "key_spin", Find<Animation>( "Key1" ).playing.name );
        Assert.Contains( "Key1 plays key_chime", log.ToString() );
    }

    [Fact]
    public void Locks_KeyLockOpensWithItsKeyAndUsesItUp() {
        Host();
        Play( "enter KeyLock", "key E" );
        Assert.False( Find<Lock>( "KeyLock" ).unlocked );

        // Key1 opens KeyLock, and opening it removes the key from game.keys.
        Play( "leave KeyLock", "enter Key1", "key E", "leave Key1", "enter KeyLock", "key E" );

        Assert.True( Find<Lock>( "KeyLock" ).unlocked );
        Assert.Empty( game.keys );
        Assert.Equal( "door_open", Find<Animation>( "KeyLock" ).playing.name );
        Assert.Contains( "KeyLock plays door_unlock", log.ToString() );
    }

    [Fact]
    public void Locks_PasscodeLockOpensWhenTheTextContainsItsPasscode() {
        Join();
        // The passcode only has to appear somewhere inside the typed text.
        Play( "type open sesame now" );

        Assert.True( Find<Lock>( "PasscodeLock" ).unlocked );
        Assert.False( Find<Lock>( "KeyPasscodeLock" ).unlocked );
    }

    [Fact]
    public void Locks_KeyAndPasscodeLockNeedsBothInEitherOrder() {
        Host();
        Play( "enter Key2", "key E", "leave Key2", "enter KeyPasscodeLock", "key E" );
        Assert.False( Find<Lock>( "KeyPasscodeLock" ).unlocked );
        // The text as it arrives from the joining copy.
        game.networkView.RPC( "shareInputString", RPCMode.All, "swordfish" );
        // The wait gives the engine frames to handle the RPC before the lock is checked.
        Play( "wait 0.02" );
        Assert.True( Find<Lock>( "KeyPasscodeLock" ).unlocked );

        // A fresh level clears keys and text, so this half gives the passcode before the key.
        Reload();
        game.networkView.RPC( "shareInputString", RPCMode.All, "swordfish" );
        Play( "wait 0.02" );
        Assert.False( Find<Lock>( "KeyPasscodeLock" ).unlocked );
        Play( "enter Key2", "key E", "leave Key2", "enter KeyPasscodeLock", "key E" );
        Assert.True( Find<Lock>( "KeyPasscodeLock" ).unlocked );
    }

    [Fact]
    public void LaserTrap_WaitsOutItsOffsetThenCycles() {
        AnimationState laser = Find<Animation>( "LaserTrap" ).states[0];
        Assert.Equal( -2f, laser.speed );

        // Offset 1 s, then closed for 2 s.
        Play( "wait 2.9" );
        Assert.Equal( -2f, laser.speed );
        // The speed flips from -2 to 2 between 2.9 s and 3.1 s, matching the 1 s offset plus 2 s
        // closed.
        Play( "wait 0.2" );
        Assert.Equal( 2f, laser.speed );

        // Starting the next phase from time 0 makes the check that time is 1 after 2.1 s exact.
        laser.time = 0;
        Play( "wait 2.1" );
        Assert.Equal( -2f, laser.speed );
        Assert.Equal( 1f, laser.time );
    }

    [Fact]
    public void LaserTrap_InactiveTrapStaysOpen() {
        Engine.LoadLevel( 0 );
        // Cleared before any frame has run, so the trap never starts its cycle.
        Find<LaserTrap>( "LaserTrap" ).isActive = false;
        Play( "wait 3.2" );

        Assert.Equal( 2f, Find<Animation>( "LaserTrap" ).playing.speed );
    }

    [Fact]
    public void Lose_CaughtByABeamShowsTheLoseScreenAndReloadsAfter10s() {
        Host();
        // The state stays kLose after the later goal, and a split count of 2 means the lose sting
        // was logged exactly once.
        Play( "enter LaserBeam3", "enter LaserBeam4", "enter Goal" );

        Assert.Equal( GameManager.State.kLose, game.state );
        Assert.True( Playing( "Lose1" ) );
        Assert.False( Playing( "Lose2" ) );
        Assert.Null( GameObject.Find( "Win1" ) );
        Assert.Equal( 2, log.ToString().Split( "GameManager plays lose_sting" ).Length );

        GameManager before = game;
        // The reload falls between 9.9 s and 10.1 s: the manager is the same object before it and
        // a new one after.
        Play( "wait 9.9" );
        Assert.Same( before, game );
        Play( "wait 0.2" );
        Assert.NotSame( before, game );
    }

    [Fact]
    public void Win_ReachingTheGoalShowsTheWinScreenAndReloadsAfter16s() {
        Host();
        Play( "enter Goal", "enter LaserBeam3" );

        Assert.Equal( GameManager.State.kWin, game.state );
        Assert.True( Playing( "Win1" ) );
        Assert.Null( GameObject.Find( "Lose1" ) );

        GameManager before = game;
        // Same check with a 16 s window: same manager at 15.9 s, a new one at 16.1 s.
        Play( "wait 15.9" );
        Assert.Same( before, game );
        Play( "wait 0.2" );
        Assert.NotSame( before, game );
    }

    [Fact]
    public void WinAndLose_OnAClientCaughtAndGoalDoNothing() {
        Join();
        // Calling the manager directly skips the triggers, so only the manager's own handling
        // decides the state.
        game.PlayerCaught();
        game.PlayerGoal();

        Assert.Equal( GameManager.State.kPlaying, game.state );
    }

    [Fact]
    public void WinAndLose_GoalBeamAndTrapTriggerIgnoreOthersThanPlayer() {
        Host();
        foreach( string name in new[] { "Goal", "LaserBeam1", "TrapTrigger" } ) {
            // Key1's collider is sent as the entering collider, so each trigger sees an object
            // other than the player.
            GameObject.Find( name ).SendMessage( "OnTriggerEnter", Find<Collider>( "Key1" ) );
        }
        // 1.1 s covers the trap door's 0.6 s and 0.5 s steps, so a sprung trap would already show;
        // layer 8 is the lid's unsprung layer.
        Play( "wait 1.1" );

        Assert.Equal( GameManager.State.kPlaying, game.state );
        Assert.True( Find<Collider>( "TrapFloor" ).enabled );
        Assert.Equal( 8, GameObject.Find( "TrapDoorLid" ).layer );
    }

    [Fact]
    public void TrapDoor_SpringsWhenThePlayerStepsOnTheTrigger() {
        Play( "enter TrapTrigger" );
        // Both layers drop from 8 to 0 at once, while the shaft appears only by 0.6 s and the
        // floor collider turns off by 1.1 s.
        Assert.Equal( 0, GameObject.Find( "TrapDoorLid" ).layer );
        Assert.Equal( 0, GameObject.Find( "TrapDoorPanel" ).layer );
        Assert.Null( GameObject.Find( "TrapShaft" ) );

        Play( "wait 0.6" );
        Assert.NotNull( GameObject.Find( "TrapShaft" ) );
        Assert.Equal( "trap_open", Find<Animation>( "TrapDoorLid" ).playing.name );
        Assert.Equal( 2f, Find<Animation>( "TrapDoorLid" ).playing.speed );
        Assert.True( Find<Collider>( "TrapFloor" ).enabled );

        Play( "wait 0.5" );
        Assert.False( Find<Collider>( "TrapFloor" ).enabled );
    }

    [Fact]
    public void TwoCopies_TextKeysAndLossCrossBetweenThem() {
        Host();
        // The win reload at 16 s has already happened, so the other copy joins a fresh level.
        Play( "enter Goal", "wait 16.1" );
        // Starts a second copy of the program whose standard input carries its commands and whose
        // output is read for the checks at the end.
        Process other = Process.Start( new ProcessStartInfo( "dotnet", "Example.dll" ) {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        } );
        // The other copy joins, looks, types the passcode, waits 3 s and looks again, one command
        // per line.
        other.StandardInput.WriteLine( "key J\nwait 0.5\nlook\ntype open sesame\nwait 3\nlook" );
        other.StandardInput.Flush();

        Stopwatch clock = Stopwatch.StartNew();
        // Polls for up to 20 s of real time, stepping the engine and sleeping 20 ms each round,
        // until the client's text arrives.
        while( game.GetSharedInputString() != "open sesame" && clock.Elapsed.TotalSeconds < 20 ) {
            Play( "wait 0.02" );
            System.Threading.Thread.Sleep( 20 );
        }
        Assert.Equal( "open sesame", game.inWorldPlayer.leftText.text );
        Play( "wait 0.02" );
        Assert.True( Find<Lock>( "PasscodeLock" ).unlocked );

        Play( "enter Key1", "key E", "leave Key1", "enter LaserBeam1" );
        // Closing stdin ends the other copy's commands; reading all output before WaitForExit
        // keeps a full output pipe from blocking it.
        other.StandardInput.Close();
        string seen = other.StandardOutput.ReadToEnd();
        other.WaitForExit();

        // The earlier win came before the join, so it must not appear, while the key, the opened
        // lock and the loss all reach the other copy.
        Assert.DoesNotContain( "win1_movie playing", seen );
        Assert.Contains( "KeyText: text \"Keys:\\nKey1\\n\"", seen );
        Assert.Contains( "PasscodeLock: solid, plays door_open", seen );
        Assert.Contains( "Lose1: movie lose1_movie playing", seen );
    }
}
