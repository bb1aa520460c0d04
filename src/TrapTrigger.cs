using UnityEngine;

public class TrapTrigger : MonoBehaviour {

    public TrapDoor parentTrap;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnTriggerEnter( Collider c ) {
        if( c.gameObject.tag == "Player" ) {
            Debug.Log( "Sprung trap sending message!" );
            // Runs on this trigger, so deactivating this object stops the trap sequence; every
            // entry starts the sequence again.
            StartCoroutine( parentTrap.SpringTrap() );
        }
    }
}
