/*
 * Runs one networked round. It waits in the lobby until this peer is a client or server, then
 * switches to playing and decides each frame which of the two players gets control. On clients,
 * typed characters become one shared text line that is broadcast whole by buffered RPC. Lock reads
 * that line for passcodes, and OnGUI wraps it onto the in-world player's text meshes. Only the
 * server decides a catch or a goal: it raises OnLose or OnWin, sets the state and tells the other
 * peers by RPC, and every peer then waits and reloads the scene. Other scripts reach it through
 * Instance, which Awake sets to the latest instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;

public class GameManager : MonoBehaviour {
    public InWorldPlayer inWorldPlayer;
    public OverWorldPlayer overWorldPlayer;
    /// <summary>
    /// True gives control to the in-world player and false to the over-world player; the comma key
    /// flips it, but on clients Update forces it to false every frame.
    /// </summary>
    public bool isInWorldPlayer = true;
    public RotateSlow winLoseCyl;
    public int score;
    public List<KeyPickup> keys = new List<KeyPickup>();
    public AudioClip loseSFX;

    public delegate void LoseState( object sender, EventArgs args );
    public event LoseState OnLose;

    /// <summary>
    /// Raised on the server by PlayerGoal and on other peers by WinRPC, just before the state
    /// becomes kWin; RotateSlow shows its win objects from this event.
    /// </summary>
    public delegate void WinState( object sender, EventArgs args ); 
    public event WinState OnWin;

    public delegate void StateEvent( object sender, EventArgs args );
    /// <summary>
    /// Raised on every assignment to state, even when the value does not change; TitleScreen uses
    /// it to switch cameras.
    /// </summary>
    public event StateEvent OnStateChanged;

    private State _state;

    private string sharedInputStr = string.Empty;

    public static GameManager Instance { get; private set; }

    /// <summary>
    /// Matches one allowed character: a letter, digit, underscore, whitespace, or one of ! - . ' ?
    /// + = and comma; any other typed character leaves the text unchanged.
    /// </summary>
    private Regex rgx = new Regex(@"[A-Za-z0-9_\!\-\.'\?\+=\s,]");

    void Awake() {
        Instance = this;
    }

    public State state {
        get { return _state; }
        set { _state = value;
            if( OnStateChanged != null ) OnStateChanged( this, null );
        }
    }

    public enum State {
        kNetworkLobby,
        kWaiting,
        kPlaying,
        kWin,
        kLose
    }

    void Start() {
        // _state still holds its default, kNetworkLobby, at this point, so both players start
        // inactive.
        UpdateControlledPlayer();

        score = 0;

        state = State.kNetworkLobby;
        // PlayerCaught plays its sound through this component, so one is added when the object has
        // none.
        if( audio == null ) {
            gameObject.AddComponent<AudioSource>();
        }
    }

    public string GetSharedInputString() {
        return sharedInputStr;
    }

    void Update() {
        // This is the only move out of the lobby; it happens on the first frame the peer is
        // connected as client or server.
        if( state == State.kNetworkLobby ) {
            if( Network.isClient || Network.isServer ) {
                state = State.kPlaying;
            }            
        }

        if( Input.GetKeyDown(KeyCode.Comma) ) {
            isInWorldPlayer = !isInWorldPlayer;
            UpdateControlledPlayer();

            Debug.Log( "Comma!" );
        }

        // Clients always control the over-world player, which overrides a comma toggle made
        // earlier in the same frame.
        if( Network.isClient ) {
            isInWorldPlayer = false;
        }

        // Called every frame so the active player follows the state change and the client override
        // above.
        UpdateControlledPlayer();

        if( Network.isClient ) {
            string inputReceived = Input.inputString;
            foreach( char c in inputReceived ) {
                // Each character edits the latest shared string and sends the whole result, so one
                // RPC goes out per typed character. Example: with the shared string 'ab', a
                // backspace sends 'a' and Enter sends an empty string. A character that rgx
                // rejects sends the string unchanged.
                string target = sharedInputStr;
                
                if( c == '\b' ) {
                    if( target.Length != 0 ) {
                        target = target.Substring( 0, target.Length - 1 );
                    }
                }
                else if( (c == '\n') || (c == '\r') ) {
                    target = string.Empty;
                }
                else {
                    Match m = rgx.Match( (string.Empty + c), 0 );
                    if( m.Success ) {
                        target += c;
                    }
                }

                // AllBuffered runs shareInputString on every peer, including this one, and buffers
                // the call so a peer that joins later replays the sent strings.
                networkView.RPC( "shareInputString", RPCMode.AllBuffered,  target );
            }

        }
    }


    [RPC] void shareInputString( string newString ) {
        sharedInputStr = newString;
    }

    void OnGUI() {
        
        string lines = string.Empty;
        // Adds a line break after every 20th character: for a 45-character string, i = 19 and i =
        // 39 add breaks, which gives lines of 20, 20 and 5 characters.
        for( int i = 0; i < sharedInputStr.Length; i++ ) {
            lines	+= sharedInputStr[i];
            
            if( (i%20) == 19 ) {
                lines += '\n';
            }
        }
        
        if( inWorldPlayer && inWorldPlayer.leftText ) {			
            inWorldPlayer.leftText.text = lines;
        }
        if( inWorldPlayer && inWorldPlayer.rightText ) {			
            inWorldPlayer.rightText.text = lines;
        }
    }

    void UpdateControlledPlayer() {
        // In the lobby neither player takes input; after that, exactly one of the two is active,
        // chosen by isInWorldPlayer.
        if( state == State.kNetworkLobby ) {
            inWorldPlayer.SetIsActivePlayer( false );
            overWorldPlayer.SetIsActivePlayer( false );
        }
        else {
            inWorldPlayer.SetIsActivePlayer( isInWorldPlayer );
            overWorldPlayer.SetIsActivePlayer( !isInWorldPlayer );
        }
    }

    public void PlayerCaught() {
        // Sever only
        if( Network.isClient ) return;
        // A round that is won or lost stays so until the reload.
        if( state == State.kWin || state == State.kLose ) return;

        Debug.Log( "Busted!" );
        // Listeners run first. Then the state change raises OnStateChanged, the reset timer
        // starts, the sound plays, and the buffered LoseRPC makes the other peers repeat these
        // steps without the sound.
        if( OnLose != null ) {
            OnLose( this, null );
        }
            
        state = State.kLose;
        StartCoroutine( ResetLevel() );

        audio.PlayOneShot( loseSFX );

        networkView.RPC( "LoseRPC", RPCMode.OthersBuffered );
    }

    public void PlayerGoal() {
        // Sever only
        if( Network.isClient ) return;
        if( state == State.kWin || state == State.kLose ) return;

        Debug.Log( "WINNAR" );
        if( OnWin != null ) {
            OnWin( this, null );
        }

        state = State.kWin;
        StartCoroutine( ResetLevel() );
        // OthersBuffered runs WinRPC on the other peers, including peers that join before
        // ResetLevel removes the buffered calls.
        networkView.RPC( "WinRPC", RPCMode.OthersBuffered );
    }

    /// <summary>
    /// Repeats PlayerGoal's local steps on a peer told by the server: it raises OnWin, sets kWin
    /// and starts the reset timer.
    /// </summary>
    [RPC] public void WinRPC() {
        if( OnWin != null ) {
            OnWin( this, null );
        }
        
        state = State.kWin;
        StartCoroutine( ResetLevel() );
    }

    [RPC] public void LoseRPC() {
        if( OnLose != null ) {
            OnLose( this, null );
        }

        state = State.kLose;
        StartCoroutine( ResetLevel() );
    }

    /// <summary>
    /// Waits 16 seconds after a win or 10 after a loss, then reloads the current scene, which
    /// resets every object in it; the round's buffered RPCs are dropped so a later peer starts fresh.
    /// </summary>
    IEnumerator ResetLevel() {
        yield return new WaitForSeconds( state == State.kWin ? 16 : 10 );
        Network.RemoveRPCsInGroup( 0 );
        Application.LoadLevel( Application.loadedLevel );
    }
}
