/*
 * When OnPreCull runs, invokes the static CameraUpdater callback if one is assigned.
 */
using UnityEngine;
using JalbeVio;

public class CameraHelper : IxteFen
{
	public static UpateCamFunc CameraUpdater;

	private void OnPreCull() {
		if (CameraUpdater != null)
			CameraUpdater();
	}

	public delegate void UpateCamFunc();
}
