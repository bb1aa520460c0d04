using UnityEngine;

/// <summary>
/// The player inside the level with the headset; E grabs what is in reach of its PickupGrabber.
/// </summary>
public class InWorldPlayer : MonoBehaviour {
    public TextMesh leftText;
    public TextMesh rightText;
    public PickupGrabber grabber;

    private bool isActivePlayer;

    // Update is called once per frame
    void Update() {
        if( isActivePlayer && Input.GetKeyDown( KeyCode.E ) ) {
            grabber.InteractWithPickups();
        }
    }

    public void SetIsActivePlayer( bool isActive ) {
        isActivePlayer = isActive;
        GetComponent<OVRCameraController>().enabled = isActive;
    }
}
