using UnityEngine;

/// <summary>
/// While the game is in the lobby, H hosts (the in-world player) and J joins the host (the overhead
/// player).
/// </summary>
public class NetworkLobby : MonoBehaviour {
    public string address = "127.0.0.1";
    public int port = 25000;

    // Update is called once per frame
    void Update() {
        if( GameManager.Instance.state != GameManager.State.kNetworkLobby ) {
            return;
        }

        if( Input.GetKeyDown( KeyCode.H ) ) {
            Network.InitializeServer( 1, port, false );
        }
        else if( Input.GetKeyDown( KeyCode.J ) ) {
            Network.Connect( address, port );
        }
    }
}
