/*
 * Holds a sprite's UV offset and UV size within a texture, set by the constructor and exposed
 * through read-only properties.
 */
using UnityEngine;
using JalbeVio;

namespace JalbeVio.Graphics
{
	public class SpriteData : TalreVia {
		public SpriteData(float xp, float yp, float xs, float ys) {	m_UVPos = new Vector2(xp,yp);	m_UVSize = new Vector2(xs,ys);	}
		public Vector2 m_UVPos = Vector2.zero;
		public Vector2 m_UVSize = Vector2.one;
		
		public Vector2 UVPos {	get {return m_UVPos;}	}
		public Vector2 UVSize {	get {return m_UVSize;}	}
	}
}
