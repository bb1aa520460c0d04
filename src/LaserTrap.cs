/*
 * Alternates a laser trap between open and closed phases on timers, playing its animation forward
 * or backward at each change. A player hit on any of the four beams comes back here and becomes
 * GameManager.PlayerCaught. Start links the beams and sets the first phase: closed if the trap is
 * active, open if not. An inactive trap never changes phase.
 */
using UnityEngine;

public class LaserTrap : MonoBehaviour {
    public bool isActive;
    bool open;

    public float closedTimer;
    public float openTimer;
    public float offSetTimer;

    float currTimer;

    public LaserBeam laserBeam1;
    public LaserBeam laserBeam2;
    public LaserBeam laserBeam3;
    public LaserBeam laserBeam4;

    // Use this for initialization
    void Start () {
        laserBeam1.setLaserTrap(this);
        laserBeam2.setLaserTrap(this);
        laserBeam3.setLaserTrap(this);
        laserBeam4.setLaserTrap(this);

        currTimer = closedTimer;
        open = true;

        if (isActive)
        {
            open = false;
        }
        else
        {
            open = true;
        }

        SyncOpen();
    }
	
	// Update is called once per frame
	void Update () {
	    if( isActive ) {
            // offSetTimer delays the first cycle; the phase timer counts down only after
            // offSetTimer has fallen below zero.
            if (offSetTimer < 0)
            {
                currTimer -= Time.deltaTime;

                if (currTimer < 0 && !open)
                {
                    open = !open;
                    currTimer = openTimer;
                    SyncOpen();
                }
                else if (currTimer < 0 && open)
                {
                    open = !open;
                    currTimer = closedTimer;
                    SyncOpen();
                }
            }
            else
                offSetTimer -= Time.deltaTime;
        }
	}

    void SyncOpen() {
        // When open, every clip plays forward at double speed; when closed, each clip starts at
        // its end and plays backward at the same speed.
        foreach( AnimationState state in animation ) {
            if( open ) {
                state.speed = 2;
            }
            else {
                state.speed = -2;
                state.time = state.clip.length;
            }
        }
        animation.Play();
    }

    public void CaughtPlayer() {
        GameManager.Instance.PlayerCaught();
    }
}
