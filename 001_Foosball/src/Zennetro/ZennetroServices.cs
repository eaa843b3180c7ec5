/*
 * Singleton MonoBehaviour that sends licensing requests (latest version, activate, deactivate,
 * validate activation) to a web API chosen by m_CurrentEnv. Each static entry point builds a
 * RequestInfo with the product id and, where needed, the local token, then starts
 * DoRequestCoroutine on the instance. That coroutine encodes the parameters as a query string or a
 * form, adds credential headers set by SetUser, retries on HTTP errors, decodes the JSON reply
 * into a ResponseInfo and hands it to the callback. Awake must have run before any static call,
 * because each of them reads m_Instance.
 */
using UnityEngine;
using System;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

using JalbeVio.Data;

namespace Zennetro
{
	public class ZennetroServices : MonoBehaviour
	{
		#region Constants
		/// <summary>
		/// At most three attempts per request, with a pause of c_RetryTime seconds in real time
		/// after each failed one.
		/// </summary>
		private const int c_MaxRetry = 3;
		private const float c_RetryTime = 2f;
		#endregion
		#region Constants
		/// <summary>
		/// Error code strings the server may return; DoRequestCoroutine writes
		/// INVALID_USER_OR_PASSWORD and INTERNAL_SERVER_ERROR itself after the last HTTP failure.
		/// </summary>
		public sealed class RequestErrorMsg
		{
			public const string INVALID_USER_OR_PASSWORD = "invalid_user_or_password";
			public const string INTERNAL_SERVER_ERROR = "internal_server_error";
			public const string MUST_SPECIFY_PRODUCT_AND_TOKEN = "must_specify_productid_and_token";
			public const string INVALID_PRODUCT_ID = "invalid_productid";
			public const string PRODUCT_NOT_OWNED_BY_USER = "product_not_owned_by_user";
			public const string MAX_ACTIVATIONS_REACHED = "max_activations_reached";
			public const string INVALID_PRODUCT_ACTIVATION = "invalid_product_activation";
			public const string MISSING_PRODUCT_ID = "missing_productid";
		}

		public enum RequestMethod
		{
			GET = 0,
			POST = 1
		}

		public enum ResponseStatus
		{
			OK = 0,
			ERROR
		}

		public enum Environment
		{
			DEVELOPMENT = 0,
			TESTING,
			PRODUCTION
		}

		/// <summary>
		/// Passed by value into the coroutine. Parameter keys and values are turned into text with
		/// ToString, so a null value throws.
		/// </summary>
		public struct RequestInfo
		{
			public RequestMethod method;
			public Hashtable parameters;
			public RequestCallback callback;
			public string serviceName;
		}
		/// <summary>
		/// status stays ERROR unless the reply JSON has a "body" key. errorCode and errorMsg
		/// default to empty strings.
		/// </summary>
		public struct ResponseInfo
		{
			public ResponseStatus status;
			public string errorCode;
			public string errorMsg;
			public System.Object body;
		}

		public delegate void RequestCallback(ResponseInfo info);
		#endregion

		#region Member Fields
		// Authentication parameters...
		private string m_User = string.Empty;
		private string m_Password = string.Empty;
		/// <summary>
		/// Copied once from ZennetroTools in Start; later changes to the token there do not reach
		/// this field.
		/// </summary>
		private string m_Token;

		// Current environment
		public Environment m_CurrentEnv = Environment.DEVELOPMENT;
	
		// Productid per environment
		public int m_DevProductId = 18;
		public int m_TestProductId = 18;
		public int m_ProdProductId = 18;
	
		// Api url per environment
		public string m_DevAPIUri = "http://dev-server.example:10480/web/app_dev.php/api/";
		public string m_TestAPIUri = "http://beta.game-server.example/app_dev.php/api/";
		public string m_ProdAPIUri = "http://game-server.example/api/";
		#endregion

		/// <summary>
		/// The first instance to wake becomes the singleton; any later instance is kept but never
		/// used by the static methods.
		/// </summary>
		private static ZennetroServices m_Instance
			= null;
	
		#region MonoBehaviour overridables
		void Awake()
		{
			if(!m_Instance)
			{
				m_Instance = this;
			}
		}

		// Use this for initialization
		void Start()
		{
			// Runs after every Awake in the scene, so ZennetroTools has already set up its AES
			// object.
			m_Token = ZennetroTools.GetLocalToken();
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// An unknown environment gives null, which string concatenation treats as empty, so the
		/// request URI becomes only the service name.
		/// </summary>
		private string GetApiURI()
		{
			switch(m_CurrentEnv)
			{
			case Environment.DEVELOPMENT:
				return m_DevAPIUri;
			case Environment.TESTING:
				return m_TestAPIUri;
			case Environment.PRODUCTION:
				return m_ProdAPIUri;
			default:
				return null;
			}
		}
		
		private int GetProductId()
		{
			switch(m_CurrentEnv)
			{
			case Environment.DEVELOPMENT:
				return m_DevProductId;
			case Environment.TESTING:
				return m_TestProductId;
			case Environment.PRODUCTION:
				return m_ProdProductId;
			default:
				return 0;
			}
		}

		/// <summary>
		/// Rebuilt on every attempt, so credentials changed by SetUser take effect on the next
		/// retry.
		/// </summary>
		private Hashtable CreateCustomHeader()
		{
			Hashtable headers = new Hashtable();
			
			headers.Add("Authorization", "Authorization profile=\"UsernameToken\"");
			headers.Add("X-ZennetroAuth", "UsernameToken Username=\"" + m_User + "\", Password=\"" + m_Password + "\"");
			return headers;
		}
		
		/// <summary>
		/// Calls the callback once when it finishes, whether it succeeds or fails, except for an
		/// unsupported method, which logs and ends without calling it.
		/// </summary>
		private IEnumerator DoRequestCoroutine(RequestInfo info)
		{
			WWW request = null;
			WWWForm postParams = null;
			
			string getParams = string.Empty;

			ResponseInfo response = new ResponseInfo();
			response.body = null;
			response.errorCode = string.Empty;
			response.errorMsg = string.Empty;
			// Starts as a failure so that every path except a decoded "body" reports ERROR.
			response.status = ResponseStatus.ERROR;

			switch(info.method)
			{
				case RequestMethod.GET:
				{
					List<string> paramList = new List<string>();
					foreach(DictionaryEntry entry in info.parameters)
					{
						paramList.Add(entry.Key.ToString() + "=" + entry.Value.ToString());
					}
					
					// For example, a productId of 18 gives "?productId=18"; with no parameters
					// this gives only "?".
					getParams = "?" + string.Join("&", paramList.ToArray());
				}
					break;
			
				case RequestMethod.POST:
				{
					postParams = new WWWForm();
					foreach(DictionaryEntry entry in info.parameters)
					{
						postParams.AddField(entry.Key.ToString(), entry.Value.ToString());
					}
				}
					break;
			
				default:
					Debug.LogError("HTTP Method Not Allowed " + info.method);
					yield break;
			}
		
			// For example, DEVELOPMENT with service "getLastProductVersion" gives m_DevAPIUri +
			// "getLastProductVersion?productId=18". POST requests carry no query string.
			string serviceURI = this.GetApiURI() + info.serviceName + (string.IsNullOrEmpty(getParams) ? string.Empty : getParams);

			for(int i=0; i<c_MaxRetry; ++i)
			{
				// When postParams is null, the request is sent without body data, as a GET;
				// otherwise the form bytes make it a POST.
				request = new WWW(serviceURI, postParams == null ? null : postParams.data, CreateCustomHeader());
			
				// Wait until done...
				while(!request.isDone)
				{
					yield return new WaitForSeconds(0.3f);
				}
			
			
				if(string.IsNullOrEmpty(request.error))
				{
					// A reply without error is expected to be a JSON object; a non-object or
					// unparsable body makes the cast or ContainsKey throw and ends the coroutine
					// without a callback.
					Hashtable msg = (Hashtable)MiniJson.JsonDecode(request.text);
					if(msg.ContainsKey("body"))
					{
						response.status = ResponseStatus.OK;
						response.body = msg["body"];
					}
					else
					{
						if(msg.ContainsKey("errorCode"))
						{
							response.errorCode = (string)msg["errorCode"];
						}
						
						if(msg.ContainsKey("errorMessage"))
						{
							response.errorMsg = (string)msg["errorMessage"];
						}
					}
					request.Dispose();
					// A reply that arrived counts as final even when it holds an error code, so
					// server-side errors are not retried.
					break;
				}
				else
				{
					// The wait uses real time, so Time.timeScale does not stretch it.
					float end = Time.realtimeSinceStartup + c_RetryTime;
					while(Time.realtimeSinceStartup < end)
						yield return new WaitForEndOfFrame();
				
					// Only the third failure fills in the error. The HTTP error text is searched
					// for "403" or "500" to choose a code, and anything else becomes "http_error".
					if(i == c_MaxRetry-1)
					{
						if(request.error.IndexOf("403") >= 0)
						{
							response.errorCode = "invalid_user_or_password";
						}
						else if(request.error.IndexOf("500") >= 0)
						{
							response.errorCode = "internal_server_error";
						}
						else
						{
							response.errorCode = "http_error";
						}
						response.errorMsg = request.error;
						
						Debug.Log("ERROR CODE: " + response.errorCode + ", MSG: " + response.errorMsg);
					}
					request.Dispose();
				}
			}
		
			if(info.callback != null)
			{
				info.callback(response);
			}
		}
		#endregion
		#region Static methods
		/// <summary>
		/// Must be called before the request methods so that CreateCustomHeader sends these
		/// credentials; both start out as empty strings.
		/// </summary>
		public static void SetUser(string user, string password)
		{
			m_Instance.m_User = user;
			m_Instance.m_Password = password;
		}

		public static void GetLastVersion(RequestCallback callback)
		{
			RequestInfo info = new RequestInfo();
			info.method = RequestMethod.GET;
			info.parameters = new Hashtable();
			info.parameters.Add("productId", m_Instance.GetProductId());
			info.serviceName = "getLastProductVersion";
			info.callback = callback;
		
			m_Instance.StartCoroutine(m_Instance.DoRequestCoroutine(info));
		}
	
		public static void ActivateProduct(RequestCallback callback)
		{
			RequestInfo info = new RequestInfo();
			info.method = RequestMethod.POST;
			info.parameters = new Hashtable();
			info.parameters.Add("productId", m_Instance.GetProductId());
			// Sends the token read at Start, which is null when ZennetroTools judged the stored
			// one invalid; ToString on that null then throws inside the coroutine.
			info.parameters.Add("token", m_Instance.m_Token);
			info.serviceName = "createProductActivation";
			info.callback = callback;
		
			m_Instance.StartCoroutine(m_Instance.DoRequestCoroutine(info));
		}
	
		public static void DeactivateProduct(RequestCallback callback)
		{
			RequestInfo info = new RequestInfo();
			info.method = RequestMethod.POST;
			info.parameters = new Hashtable();
			info.parameters.Add("productId", m_Instance.GetProductId());
			info.parameters.Add("token", m_Instance.m_Token);
			info.serviceName = "destroyProductActivation";
			info.callback = callback;
		
			m_Instance.StartCoroutine(m_Instance.DoRequestCoroutine(info));
		}
	
		public static void ValidateActivation(RequestCallback callback)
		{
			RequestInfo info = new RequestInfo();
			info.method = RequestMethod.POST;
			info.parameters = new Hashtable();
			info.parameters.Add("productId", m_Instance.GetProductId());
			info.parameters.Add("token", m_Instance.m_Token);
			info.serviceName = "validateProductActivation";
			info.callback = callback;
		
			m_Instance.StartCoroutine(m_Instance.DoRequestCoroutine(info));
		}
		#endregion
	}
}
