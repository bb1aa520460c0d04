using UnityEngine;

public class Pickup : MonoBehaviour {

    public bool hasBeenPickedUp;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Base pickup: plays the attached animation, if any, and marks the object so
    /// processClickTarget skips it later.
    /// </summary>
    public virtual void PickedUp() {
        Debug.Log( "Pickup for real" );
        if( animation ) {
            animation.Play();
        }

        hasBeenPickedUp = true;
    }
}
