using UnityEngine;

public class LaserBeam : MonoBehaviour {

    /// <summary>
    /// Given by the owning LaserTrap in its Start; when it is unset, contact is only logged.
    /// </summary>
    LaserTrap laserTrap;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void setLaserTrap(LaserTrap t)
    {
        laserTrap = t;
    }

    void OnTriggerEnter( Collider c ) {
        if( c.gameObject.tag == "Player" ) {
            Debug.Log( "GOTCHOO SUCKA!" );

            if( laserTrap ) {
                laserTrap.CaughtPlayer();
            }
        }
    }
}
