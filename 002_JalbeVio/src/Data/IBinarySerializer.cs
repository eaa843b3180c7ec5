/*
 * Writes an object to bytes and reads it back from a buffer, advancing the ref index.
 */
using System.Collections.Generic;

namespace JalbeVio.Data
{
	public interface IBinarySerializer
	{		
		List<byte> SerializeB();
		void UnSerializeB(byte[] buffer, ref int idx);

	}
}
