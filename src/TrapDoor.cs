/*
 * Springs a trap door when TrapTrigger starts SpringTrap as a coroutine. The door and its direct
 * children move to the Default layer. After half a second the door opens at double speed and the
 * shaft is shown, and half a second after that the floor's collider is disabled.
 */
using UnityEngine;
using System.Collections;

public class TrapDoor : MonoBehaviour {

    public GameObject floor;
    public TrapTrigger trigger;
    public GameObject door;
	public GameObject shaft;

    // Use this for initialization
    void Start () {
        // The floor starts solid, and only SpringTrap turns its collider off.
        floor.collider.enabled = true;
    }
	
	// Update is called once per frame
	void Update () {
	}

    public IEnumerator SpringTrap() {
        Debug.Log( "SPRUNG TRAP!!" );
		door.gameObject.layer = LayerMask.NameToLayer( "Default" );
		// Only direct children change layer; deeper descendants keep theirs.
		for( int i = 0; i < door.transform.childCount; ++i ) {
			Transform child = door.transform.GetChild(i);
			child.gameObject.layer = LayerMask.NameToLayer( "Default" );
		}
        yield return new WaitForSeconds(0.5f);
		foreach( AnimationState state in door.animation )
		{
			state.speed = 2.0f;
		}
		door.animation.Play( "trap_open" );
		shaft.gameObject.SetActive( true );

        yield return new WaitForSeconds(0.5f);
        floor.collider.enabled = false;
    }
}
