/*
 * Runs the title screen: three movie spheres, a credits panel toggled with the C key, and the
 * camera setup. While the state is the lobby, it enables the left and right cameras and their
 * controller when OVRDevice reports a sensor, or the single camera otherwise. In any other state
 * it turns all of them off and stops the movies. Update moves two spheres toward negative z on a
 * fixed timeline and fades the credits in and out.
 */
using UnityEngine;
using System;

public class TitleScreen : MonoBehaviour {

    public Camera myCamera;
	public Camera myCameraL;
	public Camera myCameraR;
	public OVRCameraController myCamCont;
	
	public MeshRenderer startSphere1;
	public MeshRenderer startSphere2;
	public MeshRenderer startSphere3;

    public MeshRenderer credits;
    public MeshRenderer creditsAlpha;

	private float elapsedTime;
	/// <summary>
	/// Starts large so that the not-showing branch begins fully faded out: 1 - min(1, 99.9 / 0.3) =
	/// 0.
	/// </summary>
	private float creditsElapsedTime = 99.9f;

    private bool showingCredits = false;

    // Use this for initialization
    void Start () {
		GameManager.Instance.OnStateChanged += OnGameStateChanged;

        // Called once directly so the cameras match the state at start, not only after the next
        // change.
        OnGameStateChanged(null, null);

		(startSphere1.material.mainTexture as MovieTexture).Play();
		(startSphere2.material.mainTexture as MovieTexture).Play();
		(startSphere3.material.mainTexture as MovieTexture).Play();

        credits.enabled = false;

        elapsedTime = 0.0f;

        creditsAlpha.material.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
    }
	
	// Update is called once per frame
	void Update () {
        elapsedTime += Time.deltaTime;

        float catchZOff = 0.2f;
        Vector3 catchUpOff = new Vector3(0.0f, 0.0f, -catchZOff);
        Vector3 catchUpOff2 = new Vector3(0.0f, 0.0f, -catchZOff);
        Vector3 catchUpToOff = new Vector3(0.0f, 0.0f, -catchZOff);

        float catchUpDur = 0.3f;

        // Sphere 2 moves from z = 0 to z = -0.2 during 2.66–2.96 s and sphere 3 during 6.0–6.3 s,
        // then both hold. Example: at 2.81 s progress is 0.5, so sphere 2 sits at z = -0.1.
        if (elapsedTime < 2.66f)
        {
            startSphere2.transform.localPosition = Vector3.zero;
            startSphere3.transform.localPosition = Vector3.zero;
        }
        else if (elapsedTime < 2.66f + catchUpDur)
        {
            float progress = (elapsedTime - 2.66f) / (catchUpDur);
            startSphere2.transform.localPosition = progress * catchUpOff;
            startSphere3.transform.localPosition = Vector3.zero;
        }
        else if (elapsedTime < 6.0f)
        {
            startSphere2.transform.localPosition = catchUpOff;
            startSphere3.transform.localPosition = Vector3.zero;
        }
        else if (elapsedTime < 6.0f + catchUpDur)
        {
            startSphere2.transform.localPosition = catchUpOff;
            float progress = (elapsedTime - 6.0f) / (catchUpDur);
            startSphere3.transform.localPosition = progress * catchUpOff2;
        }
        else
        {
            startSphere2.transform.localPosition = catchUpOff;
            startSphere3.transform.localPosition = catchUpOff2;
        }


		// Credit hackery
        #region CREDITS
        if( !showingCredits && Input.GetKeyDown(KeyCode.C) )
        {
            showingCredits = true;
            creditsElapsedTime = 0.0f;
            (credits.material.mainTexture as MovieTexture).Play();
        }

        float creditsShowAlpha = 0.8f;

        creditsElapsedTime += Time.deltaTime;
        if( showingCredits )
        {
            // The fade starts 0.4 s after C is pressed and reaches full over 0.3 s; at 0.55 s the
            // fade is 0.5, which gives alpha 0.4 and a z offset of -0.1.
            float creditsFade = Mathf.Clamp((creditsElapsedTime - 0.4f) / catchUpDur, 0.0f, 1.0f);
            creditsAlpha.material.color = new Color(0.0f, 0.0f, 0.0f, creditsFade * creditsShowAlpha);
            credits.transform.localPosition = (creditsFade) * catchUpToOff;

            if( creditsElapsedTime > 0.2f )
            {
                credits.enabled = true;
            }

            // After 8.66 s the credits hide and the timer restarts from zero, which drives the
            // fade-out in the branch below.
            if (creditsElapsedTime > 8.66f)
            {
                creditsElapsedTime = 0.0f;
                (credits.material.mainTexture as MovieTexture).Stop();
                credits.enabled = false;

                showingCredits = false;
            }
        }
        else
        {
            // Fades out over 0.3 s: at 0.15 s creditsFade is 0.5, and from 0.3 s on it stays at 0.
            float creditsFade = 1.0f - Mathf.Min(1.0f, (creditsElapsedTime / catchUpDur));
            creditsAlpha.material.color = new Color(0.0f, 0.0f, 0.0f, creditsFade * creditsShowAlpha);
            credits.transform.localPosition = (creditsFade) * catchUpToOff;
        }
        #endregion
	}

	void OnGameStateChanged( object sender, EventArgs args ) {
        if( GameManager.Instance.state == GameManager.State.kNetworkLobby ) {
            // A sensor count above zero selects the left and right cameras and their controller.
            if( OVRDevice.SensorCount > 0 ) {
                myCamera.enabled = false;
                myCameraL.enabled = true;
                myCameraR.enabled = true;
                myCamCont.enabled = true;
            }
            else {
                myCamera.enabled = true;
                myCameraL.enabled = false;
                myCameraR.enabled = false;
                myCamCont.enabled = false;
            }
        }
        else {
            myCamera.enabled = false;
            myCameraL.enabled = false;
            myCameraR.enabled = false;
            myCamCont.enabled = false;

            (startSphere1.material.mainTexture as MovieTexture).Stop();
            (startSphere2.material.mainTexture as MovieTexture).Stop();
            (startSphere3.material.mainTexture as MovieTexture).Stop();

            (credits.material.mainTexture as MovieTexture).Stop();
        }
    }
}
