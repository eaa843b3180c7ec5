/*
 * Inspector-driven force test: ticking Fire applies Force with Mode to the rigidbody once on the
 * next frame, then clears the flag.
 */
using UnityEngine;

public class TestSteerScript : MonoBehaviour 
{
    public Vector3 Force;
    public ForceMode Mode;
    public bool Fire;

	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
	{
        if (Fire)
        {
            if (rigidbody != null)
            {
                rigidbody.AddForce(Force, Mode);
            }
            // Cleared even with no rigidbody, so the force never repeats without another tick.
            Fire = false;
        }


	
	}
}
