/*
 * Writes two debug lines stamped with Time.time when a trigger contact begins: this object's name
 * and the other collider's.
 */
using UnityEngine;

public class OnTrigger : MonoBehaviour {

	void Start ()
    {
	
	}
	
	void Update ()
    {
	
	}

    void OnTriggerEnter(Collider collider)
    {
        Debug.Log(Time.time.ToString("F2") + " - OnTriggerEnter: " + name, transform);
        Debug.Log(Time.time.ToString("F2") + " - OnTriggerEnter with: " + collider.name, collider);
    }
}
