/*
 * Login screen that drives a three-step flow with IMGUI. OK stores the e-mail and password in
 * ZennetroServices and asks for the latest product version. A successful reply logs the versions
 * and requests activation, which shows a waiting screen, and an activation reply whose status is
 * "ok" shows the ready screen. Failures are only logged, and the state is left where it was.
 */
using UnityEngine;
using System.Collections;

using Zennetro;

public class ZennetroLoginGUI : MonoBehaviour
{
	private enum LoginState
	{
		VersionRetrieval = 0,
		ActivationBegins,
		ActivationEnds
	}

	/// <summary>
	/// Starts as VersionRetrieval (0), the login form.
	/// </summary>
	private LoginState m_CurrentState;

	private string m_UserField = string.Empty;
	private string m_PassField = string.Empty;

	void Start()
	{
	}


	// Update is called once per frame
	void Update ()
	{
	}

	/// <summary>
	/// The state is changed only by the response callbacks, so the screen shown reflects the latest
	/// server reply.
	/// </summary>
	void OnGUI()
	{
		switch(m_CurrentState)
		{
		case LoginState.VersionRetrieval:
			DrawLogin();
			break;
		case LoginState.ActivationBegins:
			DrawActivation();
			break;
		case LoginState.ActivationEnds:
			DrawEndScreen();
			break;
		}
	}

	private void DrawLogin()
	{
		GUILayout.BeginArea(new Rect(Screen.width/3, Screen.height/3, 300f, 300f));
		GUILayout.BeginVertical();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label("E-Mail ");
		m_UserField = GUILayout.TextField(m_UserField, GUILayout.Width(100f));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label("Password ");
		// The password is entered in a plain TextField, so it shows as typed.
		m_PassField = GUILayout.TextField(m_PassField, GUILayout.Width(100f));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if(GUILayout.Button("OK", GUILayout.Width(100f)))
		{
			CheckForUpdates();
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.EndVertical();
		GUILayout.EndArea();
	}

	private void DrawActivation()
	{
		GUILayout.BeginArea(new Rect(Screen.width/3, Screen.height/3, 300f, 300f));
		GUILayout.BeginVertical();
		GUILayout.Label("WAIT A MOMENT, PLEASE...");
		GUILayout.EndVertical();
		GUILayout.EndArea();
	}

	private void DrawEndScreen()
	{
		GUILayout.BeginArea(new Rect(Screen.width/3, Screen.height/3, 300f, 300f));
		GUILayout.BeginVertical();
		GUILayout.Label("READY!");
		GUILayout.EndVertical();
		GUILayout.EndArea();
	}

	void CheckForUpdates()
	{
		ZennetroServices.SetUser(m_UserField, m_PassField);
		ZennetroServices.GetLastVersion(OnUpdateResponse);
	}

	void OnUpdateResponse(ZennetroServices.ResponseInfo info)
	{
		if(info.status == ZennetroServices.ResponseStatus.OK)
		{
			Debug.Log("GET LAST VERSION OK");

			// The reply body is expected to be a JSON array of objects with a "version" key;
			// another shape makes the cast throw.
			ArrayList list = (ArrayList)info.body;
			foreach(Hashtable hash in list)
			{
				Debug.Log("Version: " + hash["version"]);
			}

			ActivateProduct();
		}
		else
		{
			Debug.Log("OOPS... ERROR WITH GET LAST VERSION" + info.errorMsg);
		}
	}

	void ActivateProduct()
	{
		// Its return value is discarded; ZennetroServices sends the token it copied in its own
		// Start, not this result.
		ZennetroTools.GetLocalToken();
		m_CurrentState = LoginState.ActivationBegins;
		ZennetroServices.ActivateProduct(OnActivateResponse);
	}

	/// <summary>
	/// On failure, or when status is not "ok", the state stays ActivationBegins, so the waiting
	/// screen remains. A body that is not an object gives a null resp and the indexer throws.
	/// </summary>
	void OnActivateResponse(ZennetroServices.ResponseInfo info)
	{
		if(info.status == ZennetroServices.ResponseStatus.OK)
		{
			Debug.Log("ACTIVATE PRODUCT OK");

			Hashtable resp = info.body as Hashtable;
			string status = (string)resp["status"];
			if(!string.IsNullOrEmpty(status) && status == "ok")
			{
				Debug.Log("Activation succesful!");
				m_CurrentState = LoginState.ActivationEnds;
			}
		}
		else
		{
			Debug.Log("OOPS... ERROR WITH GET LAST VERSION " + info.errorMsg);
		}
	}
}
