/*
 * Shows the win or lose overlay objects when GameManager raises OnWin or OnLose: the matching list
 * is enabled, the other list is disabled, and only the first object's movie starts. Start first
 * hides both lists and stops their movies, then subscribes to the two events.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public enum EnemyType {
    Patrol,
    Rotate
}

public class RotateSlow : MonoBehaviour {

	public List<GameObject> winObjs;
	public List<GameObject> loseObjs;

	// Use this for initialization
	void Start () {
		blankMode();
		GameManager.Instance.OnWin += OnWin;
		GameManager.Instance.OnLose += OnLose;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	private void OnLose(object sender, EventArgs args) {
		bool playMovie = true;
		foreach( GameObject g in winObjs ) {
			g.gameObject.SetActive(false);
		}
		
		foreach( GameObject g in loseObjs ) {
			g.gameObject.SetActive(true);
			
			// playMovie is cleared after the first object, so a list of three objects starts only
			// one movie.
			if( playMovie ) {
				( g.guiTexture.texture as MovieTexture ).Play();
			}
			playMovie = false;
		}
	}
	
	private void OnWin(object sender, EventArgs args) {
		bool playMovie = true;
		foreach( GameObject g in winObjs ) {
			g.gameObject.SetActive(true);
			if( playMovie ) {
				( g.guiTexture.texture as MovieTexture ).Play();
			}
			playMovie = false;
		}
		
		foreach( GameObject g in loseObjs ) {
			g.gameObject.SetActive(false);
		}
	}
	
	private void blankMode() {
		foreach( GameObject g in winObjs ) {
			g.gameObject.SetActive(false);
			(g.guiTexture.texture as MovieTexture).Stop();
		}
		
		foreach( GameObject g in loseObjs ) {
			g.gameObject.SetActive(false);
			(g.guiTexture.texture as MovieTexture).Stop();
		}
	}
}
