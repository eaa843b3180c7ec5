// Stand-in for 2D Toolkit's sprites: hold their color, scale and sprite id, and look sprite names up in
// the collection they are given; no mesh is built.
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
	Color m_Color = Color.white;
	Vector3 m_Scale = Vector3.one;
	int m_SpriteId = 0;

	public tk2dSpriteCollectionData Collection { get; set; }

	public Color color { get { return m_Color; } set { m_Color = value; } }

	public Vector3 scale { get { return m_Scale; } set { m_Scale = value; } }

	public int spriteId { get { return m_SpriteId; } set { m_SpriteId = value; } }

	// An unknown name gives sprite 0, as in 2D Toolkit.
	public int GetSpriteIdByName(string name)
	{
		return (Collection == null) ? 0 : Collection.GetSpriteIdByName(name, 0);
	}

	public bool ExistInCollection(string name)
	{
		return Collection != null && Collection.GetSpriteIdByName(name, -1) != -1;
	}

	public void SetSprite(int newSpriteId)
	{
		spriteId = newSpriteId;
	}

	public bool SetSprite(string spriteName)
	{
		int id = (Collection == null) ? -1 : Collection.GetSpriteIdByName(spriteName, -1);
		if (id != -1)
			SetSprite(id);
		else
			Debug.LogError("SetSprite - Sprite not found in collection: " + spriteName);
		return id != -1;
	}

	public tk2dSpriteDefinition GetCurrentSpriteDef()
	{
		if (Collection == null || m_SpriteId < 0 || m_SpriteId >= Collection.spriteDefinitions.Length)
			return null;
		return Collection.spriteDefinitions[m_SpriteId];
	}
}
