/*
 * A lock that needs its assigned key, its assigned passcode, or both, and unlocks once each
 * assigned requirement is met. Picking it up uses the key only if that key is in GameManager.keys,
 * removing it from the list. Each frame, the shared typed text is searched for the passcode.
 * Unlocking plays the clip and runs the base pickup once.
 */
using UnityEngine;

public class Lock : Pickup {
    public KeyPickup key;
    public DoorPasscode passcode;

    private bool stillRequiresKey;
    private bool stillRequiresPasscode;
    public bool unlocked;

    public AudioClip clip;

    // Use this for initialization
    void Start() {
        if( audio == null ) {
            gameObject.AddComponent<AudioSource>();
        }

        if( key ) {
            stillRequiresKey = true;
        }

        if( passcode ) {
            stillRequiresPasscode = true;
        }
    }

    // Update is called once per frame
    void Update() {
        if( stillRequiresPasscode ) {
            string passWordTarget = GameManager.Instance.GetSharedInputString();
            // This is a substring match: the typed text 'xx1234' satisfies the passcode '1234'.
            if( passWordTarget.Contains( passcode.passcode ) ) {
                stillRequiresPasscode = false;
                RefreshUnlockState();
            }
        }
    }

    override public void PickedUp() {
        if( GameManager.Instance.keys.Contains( key ) ) {
            GameManager.Instance.keys.Remove( key );
            stillRequiresKey = false;

            RefreshUnlockState();
        }
    }

    public void RefreshUnlockState() {
        if( !unlocked ) {
            if( !stillRequiresPasscode && !stillRequiresKey ) {
                unlocked = true;

                audio.PlayOneShot( clip );
                base.PickedUp();
            }
        }
    }
}
