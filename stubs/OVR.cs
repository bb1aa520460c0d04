// Stand-in for the Oculus Rift SDK: no headset is attached to this machine.
using UnityEngine;

public static class OVRDevice {
    // Sensors found; a test may set it.
    public static int SensorCount;
}

// The headset's view, switched on and off.
public class OVRCameraController : MonoBehaviour { }
