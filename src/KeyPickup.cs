/*
 * A key that, when picked up, adds itself to GameManager.keys, plays its clip and runs the base
 * pickup; a Lock that needs it can then consume it. Its label shows the object's name, turned to
 * match the over-world camera, and is cleared once the key is taken.
 */
using UnityEngine;

public class KeyPickup : Pickup
{

    public AudioClip clip;
    public TextMesh keyName;

	// Use this for initialization
	void Start ()
    {
        if( keyName ) {
            keyName.text = gameObject.name;
            keyName.transform.rotation = GameManager.Instance.overWorldPlayer.camera.transform.rotation;
        }
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

    override public void PickedUp() {
        Debug.Log( "Key pickup" );
        GameManager.Instance.keys.Add( this );

        audio.PlayOneShot( clip );
        base.PickedUp();

        if( keyName ) {
            keyName.text = string.Empty;
        }
    }
}
