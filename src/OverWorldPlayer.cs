using UnityEngine;

/// <summary>
/// The player looking down on the level through this object's camera.
/// </summary>
public class OverWorldPlayer : MonoBehaviour {

    public void SetIsActivePlayer( bool isActive ) {
        camera.enabled = isActive;
    }
}
