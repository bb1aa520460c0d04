/*
 * Tracks the pickups whose colliders are inside this trigger. On interaction it asks every peer to
 * pick up each one by its network view ID. Each peer resolves the ID locally and calls PickedUp
 * only on pickups not yet marked as picked up, so all peers apply the same change.
 */
using UnityEngine;
using System.Collections.Generic;

public class PickupGrabber : MonoBehaviour {

	public List<Pickup> pickupsInside = new List<Pickup>();

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnTriggerEnter( Collider c ) {
        Debug.Log( c.gameObject );
        Pickup p = c.gameObject.GetComponent<Pickup>();

        if( p ) {
            pickupsInside.Add( p );
        }
    }

    void OnTriggerExit( Collider c ) {
        Pickup p = c.gameObject.GetComponent<Pickup>();

        if( p ) {
            pickupsInside.Remove( p );
        }
    }

	// Interaction Functions
	public void InteractWithPickups() {
        Debug.Log( "Interact!" );
        foreach( Pickup p in pickupsInside ) {
			// AllBuffered runs processClickTarget locally too and replays it for peers that join
			// later.
			networkView.RPC("processClickTarget", RPCMode.AllBuffered, p.networkView.viewID);
        }
	}
	
	[RPC] private void processClickTarget(NetworkViewID hitViewID) {
        NetworkView targetView = NetworkView.Find( hitViewID );
		if( targetView != null ) {
			GameObject target = targetView.gameObject;
            Debug.Log( target.name );

            Pickup p = target.GetComponent<Pickup>();
            Debug.Log( p );
            Debug.Log( p != null );

            if( p != null ) {
                Debug.Log( "is a pickup" );
                Debug.Log( p.hasBeenPickedUp );

                // This check makes a repeated or replayed call do nothing once the pickup has been
                // marked as picked up.
                if( !p.hasBeenPickedUp ) {
                    Debug.Log( "picking up!" );
                    p.PickedUp();
                }
            }
		}
	}
}
