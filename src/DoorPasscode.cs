using UnityEngine;

/// <summary>
/// The passcode that a Lock looks for in the shared typed text.
/// </summary>
public class DoorPasscode : MonoBehaviour {
    public string passcode;
}
