/*
 * Spins the transform each frame by SpeedX, SpeedY and SpeedZ degrees per second about its local
 * axes. It uses unscaled time, so the rotation keeps going while Time.timeScale is zero.
 */
using UnityEngine;

public class EffectRotate : FXBehaviour
{
    public float SpeedX;
    public float SpeedY;
    public float SpeedZ;

    private Transform mTransform;
    // Use this for initialization

    private void Awake()
    {
        mTransform = this.transform;
    }
	
    // Update is called once per frame
    private void Update () 
    {
        // Unscaled delta keeps the rotation running when the game is paused through timeScale.
        float delta = Time.unscaledDeltaTime;
        float realSpeedX = SpeedX * delta;
        float realSpeedY = SpeedY * delta;
        float realSpeedZ = SpeedZ * delta;

        if (mTransform != null)
        {
            mTransform.Rotate(realSpeedX, realSpeedY, realSpeedZ);
        }
	}
}
