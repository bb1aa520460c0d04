using UnityEngine;

public class Goal : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Entering this trigger wins only if the collider is tagged "Player".
    /// </summary>
    void OnTriggerEnter( Collider c ) {
        if( c.gameObject.tag == "Player" ) {
            GameManager.Instance.PlayerGoal();
        }
    }
}
