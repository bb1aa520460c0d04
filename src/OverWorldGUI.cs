/*
 * Rebuilds three on-screen texts every frame from GameManager: the score, the shared typed line,
 * and the names of the held keys, one per line under 'Keys:'.
 */
using UnityEngine;

public class OverWorldGUI : MonoBehaviour 
{
    public GUIText scoreText;
    public GUIText inputText;
    public GUIText keyText;

	// Use this for initialization
	void Start () 
    {
	}
	
	// Update is called once per frame
	void Update () 
    {
        scoreText.text = "Score: " + GameManager.Instance.score;
        inputText.text = GameManager.Instance.GetSharedInputString();
        string keys = "Keys:\n";
        foreach( KeyPickup k in GameManager.Instance.keys ) {
            keys += k.gameObject.name + "\n";
        }
        keyText.text = keys;
	}
}
