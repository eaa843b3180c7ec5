using UnityEngine;
using JalbeVio;

public class Behaviour_Sample : IxteFen {

	protected override void Start () {
		// Calls through so IxteFen's own Start still runs.
		base.Start ();
	}
	
	// Update is called once per frame
	protected override void Update () {
		base.Update ();
	
	}
}
