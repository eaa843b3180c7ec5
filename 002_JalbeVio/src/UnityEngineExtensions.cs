using UnityEngine;

using JalbeVio;

/// <summary>
/// Checks and helpers on Unity's and the project's own objects, reachable everywhere as extensions.
/// </summary>
public static class UnityEngineExtensions
{
	/// <summary>
	/// Below this length a vector has no direction.
	/// </summary>
	private const float c_Epsilon = 1e-5f;

	/// <summary>
	/// False for null and for a destroyed Unity object; with a reference, an invalid object is logged
	/// under that name.
	/// </summary>
	public static bool IsValid( this object obj, string reference = null )
	{
		bool valid = ( obj is Object ) ? (Object)obj != null : obj != null;
		if( !valid && reference != null )
		{
			Debug.LogWarning( reference + " is not valid" );
		}
		return valid;
	}

	/// <summary>
	/// IsValid that logs an invalid object only when log is true.
	/// </summary>
	public static bool IsValid( this object obj, string reference, bool log )
	{
		return IsValid( obj, log ? reference : null );
	}

	/// <summary>
	/// IsValid for a check made by the owner type: an invalid object is logged under the owner's
	/// name and the reference.
	/// </summary>
	public static bool IsValid( this object obj, System.Type owner, string reference )
	{
		return IsValid( obj, owner.Name + "." + reference );
	}

	/// <summary>
	/// IsValid made by an owner on one of its objects: an invalid obj is logged under the owner's
	/// class name and the reference.
	/// </summary>
	public static bool IsValid( this object owner, object obj, string reference )
	{
		return IsValid( obj, owner.GetType().Name + "." + reference );
	}

	/// <summary>
	/// Keeps only the last dotted segment of a type name, so "JalbeVio.WindManager" becomes "WindManager".
	/// </summary>
	public static string ClassNameClean( this string typeName )
	{
		string[] names = typeName.Split( '.' );
		return names[ names.Length - 1 ];
	}

	/// <summary>
	/// Logs the message under the "Debug" type, preceded by the name of the caller's class.
	/// </summary>
	public static void LogDebug( this object obj, string message )
	{
		JalbeVio.Logger.Log( "Debug", obj.GetType().Name + ": " + message );
	}

	/// <summary>
	/// Logs the message as a warning, preceded by the name of the caller's class.
	/// </summary>
	public static void LogWarning( this object obj, string message )
	{
		JalbeVio.Logger.Log( "Warning", obj.GetType().Name + ": " + message );
	}

	#region Numbers
	/// <summary>
	/// Matht.MoreOrLessEquals: equal within 0.001, or within delta.
	/// </summary>
	public static bool MoreOrLessEquals( this float a, float b )
	{
		return Matht.MoreOrLessEquals( a, b );
	}

	public static bool MoreOrLessEquals( this float a, float b, float delta )
	{
		return Matht.MoreOrLessEquals( a, b, delta );
	}

	/// <summary>
	/// True when value lies between min and max, both included.
	/// </summary>
	public static bool IsBetween( this float value, float min, float max )
	{
		return value >= min && value <= max;
	}
	#endregion

	#region Vectors
	/// <summary>
	/// The unit vector of v, or the zero vector when v is too short to have a direction, so that
	/// no NaN comes out of a zero length.
	/// </summary>
	public static Vector3 NormalizedSafe( this Vector3 v )
	{
		float magnitude = v.magnitude;
		return ( magnitude > c_Epsilon ) ? v / magnitude : Vector3.zero;
	}

	public static Vector2 NormalizedSafe( this Vector2 v )
	{
		float magnitude = v.magnitude;
		return ( magnitude > c_Epsilon ) ? v * ( 1f / magnitude ) : Vector2.zero;
	}

	/// <summary>
	/// v on the ground: its y set to 0.
	/// </summary>
	public static Vector3 NoY( this Vector3 v )
	{
		return new Vector3( v.x, 0f, v.z );
	}

	/// <summary>
	/// v with its z set to 0.
	/// </summary>
	public static Vector3 NoZ( this Vector3 v )
	{
		return new Vector3( v.x, v.y, 0f );
	}

	/// <summary>
	/// The heading of v on the ground, in degrees: the angle about Y that turns Vector3.forward
	/// toward v, as Quaternion.Euler(0, angle, 0) takes it.
	/// </summary>
	public static float ToDegXZ( this Vector3 v )
	{
		return (float)System.Math.Atan2( v.x, v.z ) * Mathf.Rad2Deg;
	}

	/// <summary>
	/// The x coordinate of v.
	/// </summary>
	public static float X( this Vector3 v )
	{
		return v.x;
	}

	/// <summary>
	/// The vertical part of v: (0, v.y, 0).
	/// </summary>
	public static Vector3 Y( this Vector3 v )
	{
		return new Vector3( 0f, v.y, 0f );
	}

	/// <summary>
	/// The z coordinate of v.
	/// </summary>
	public static float Z( this Vector3 v )
	{
		return v.z;
	}
	#endregion

	#region Transform
	/// <summary>
	/// Moves the transform in a straight line toward target by at most maxDistanceDelta, without
	/// overshooting it.
	/// </summary>
	public static void MoveTowards( this Transform transform, Vector3 target, float maxDistanceDelta )
	{
		Vector3 position = transform.position;
		Vector3 toTarget = target - position;
		float distance = toTarget.magnitude;
		transform.position = ( distance <= maxDistanceDelta || distance == 0f ) ? target : position + toTarget / distance * maxDistanceDelta;
	}

	/// <summary>
	/// Turns the transform toward target by at most maxRadiansDelta, keeping Vector3.up as its up.
	/// </summary>
	public static void SmoothLookAt( this Transform transform, Vector3 target, float maxRadiansDelta )
	{
		SmoothLookAt( transform, target, Vector3.up, maxRadiansDelta );
	}

	/// <summary>
	/// Turns the transform toward target by at most maxRadiansDelta. A target on the transform
	/// itself leaves it as it is.
	/// </summary>
	public static void SmoothLookAt( this Transform transform, Vector3 target, Vector3 up, float maxRadiansDelta )
	{
		Vector3 direction = target - transform.position;
		if( direction.sqrMagnitude > c_Epsilon * c_Epsilon )
		{
			Vector3 forward = Vector3.RotateTowards( transform.forward, direction, maxRadiansDelta, 0f );
			transform.rotation = Quaternion.LookRotation( forward, up );
		}
	}
	#endregion

	#region GameObject
	/// <summary>
	/// The component T of the object, added first when the object has none.
	/// </summary>
	public static T GetOrAddComponent<T>( this GameObject gameObject ) where T : Component
	{
		T component = gameObject.GetComponent<T>();
		if( component == null )
		{
			component = gameObject.AddComponent<T>();
		}
		return component;
	}

	/// <summary>
	/// Finder.FindGameObject below the object.
	/// </summary>
	public static GameObject FindGameObject( this GameObject rootParent, string objName, bool considerRoot = false )
	{
		return Finder.FindGameObject( rootParent, objName, considerRoot );
	}

	public static GameObject FindGameObject( this Transform rootParent, string objName, bool considerRoot = false )
	{
		return Finder.FindGameObject( rootParent, objName, considerRoot );
	}

	/// <summary>
	/// Finder.FindGameObjectsC below the object: every object whose name contains objName.
	/// </summary>
	public static GameObject[] FindGameObjectsC( this GameObject rootParent, string objName, bool considerRoot = false )
	{
		return Finder.FindGameObjectsC( rootParent, objName, considerRoot );
	}

	public static GameObject[] FindGameObjectsC( this Transform rootParent, string objName, bool considerRoot = false )
	{
		return Finder.FindGameObjectsC( rootParent, objName, considerRoot );
	}

	/// <summary>
	/// Finder.FindGameObjectUpwardStraightC above the object: the nearest parent whose name contains
	/// objName.
	/// </summary>
	public static GameObject FindGameObjectUpwardStraightC( this GameObject rootParent, string objName, bool considerRoot = false )
	{
		return Finder.FindGameObjectUpwardStraightC( rootParent, objName, considerRoot );
	}
	#endregion

	#region Camera
	/// <summary>
	/// True when the point is in front of the camera and inside its view.
	/// </summary>
	public static bool CanView( this Camera camera, Vector3 point )
	{
		Vector3 viewport = camera.WorldToViewportPoint( point );
		return viewport.z > 0f && viewport.x >= 0f && viewport.x <= 1f && viewport.y >= 0f && viewport.y <= 1f;
	}
	#endregion
}
