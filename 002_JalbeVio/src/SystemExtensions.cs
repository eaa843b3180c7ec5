/// <summary>
/// Adds read and write helpers to Hashtable. Reads return the given default when the key is absent,
/// and the stored value otherwise. The generic ReadValue casts directly, so a stored value of
/// another type throws, while ReadXKValue uses "as" and yields null instead. WriteValue adds a new
/// entry or overwrites an existing one.
/// </summary>
public static class SystemExtensions
{
	private static readonly System.DateTime	s_DateOrigine = new System.DateTime( 1970, 01, 01 ).ToLocalTime( );
	
	public static V ReadValue<V>( this System.Collections.Hashtable table, object key, V defaultValue ) where V : System.IConvertible
	{
		if( table.ContainsKey( key ) ) return (V)table[ key ];
		return defaultValue;
	}
	
	public static T ReadXKValue<T>( this System.Collections.Hashtable table, object key, T defaultValue ) where T : JalbeVio.TalreVia
	{
		if( table.ContainsKey( key ) ) return table[ key ] as T;
		return defaultValue;
	}
	
	public static object ReadValue( this System.Collections.Hashtable table, object key, object defaultValue )
	{
		if( table.ContainsKey( key ) ) return table[ key ];
		return defaultValue;
	}
	
	public static void WriteValue( this System.Collections.Hashtable table, object key, object value )
	{
		table[ key ] = value;
	}
}
