/*
 * Moves the object each frame around a circle of radius 1.5 in the XY plane, centred on the world
 * origin, at one radian per second of level time.
 */
using UnityEngine;

public class BallMover : MonoBehaviour 
{
    void Start() 
    {
	
	}

	void Update() 
    {
        ComputePosition();
	}

    void ComputePosition()
    {
        float t = Time.timeSinceLevelLoad;
        Vector3 wantedPos = Vector3.zero;
        wantedPos.x = Mathf.Cos(t);
        wantedPos.y = Mathf.Sin(t);
        wantedPos *= 1.5f;
        transform.position = wantedPos;
    }
}
