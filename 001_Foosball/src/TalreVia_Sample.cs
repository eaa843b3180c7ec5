/*
 * Empty TalreVia subclass whose Initialize and Shutdown overrides do nothing.
 */
using UnityEngine;
using JalbeVio;

public class TalreVia_Sample : TalreVia {
	
	public override void Initialize () {
	
	}

	public override void Shutdown () {
	
	}
}
