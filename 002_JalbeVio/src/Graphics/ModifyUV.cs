/*
 * Remaps a mesh's UVs so that the full 0..1 range lands on one sprite's rectangle inside an atlas
 * texture. The atlas is a type whose public static fields, named after sprites, hold SpriteData.
 * That type is found from the sheet name (an override or the material name), and the field from
 * the sprite name (an override or the object name). Initialize resolves these and the mesh;
 * ModifyUVs then reads the rectangle, applies the optional inset and calls ApplyUVs. ApplyUVs maps
 * the UVs back out of the last rectangle and flips before mapping them into the new one. Two
 * static Hashtables, shared by all instances, cache name-to-type lookups and the last rectangle
 * applied to each mesh.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace JalbeVio.Graphics
{
	[AddComponentMenu("FenmetraTools/Graphics/ModifyUV")]
	public class ModifyUV : IxteFen
	{	
		[SerializeField]
		private string m_OverridenName = "";
		[SerializeField]
		private string m_OverridenSheetName = "";
		[SerializeField]
		private bool m_ReverseX;
		[SerializeField]
		private bool m_ReverseY;
		[SerializeField]
		private bool m_SecondUVsChanel;
		[SerializeField]
		private float m_OverScale;
		
		
		private string m_SpriteName = "";
		private string m_SheetName = "";
		
		/// <summary>
		/// Maps cleaned sheet names, or full type names from PushClassToAtlasTable, to atlas types;
		/// failed lookups are stored as null.
		/// </summary>
		private static Hashtable s_AtlasTable = new Hashtable();
		private struct UVData {
			public UVData(Vector2 pos, Vector2 size)	{
				UVPos = pos;
				UVSize = size;
			}
			
			public Vector2 UVPos;
			public Vector2 UVSize;
		}
		
		/// <summary>
		/// Keyed by Mesh, so components sharing one mesh see each other's last rectangle, and a
		/// repeat of the same rectangle and flips is skipped.
		/// </summary>
		private static Hashtable s_MeshesModified = new Hashtable();
		

		private Type m_AtlasType;
		private bool m_Init;
		/// <summary>
		/// The rectangle the UVs currently sit in, starting as the full 0..1 range; ApplyUVs
		/// divides it back out before applying a new one.
		/// </summary>
		private Vector2 m_UVPos = new Vector2(0,0);
		private Vector2 m_UVSize = new Vector2(1,1);
		
		/// <summary>
		/// Flips already baked into the UVs; they are undone before the flips in m_ReverseX/Y are
		/// applied.
		/// </summary>
		private bool m_ReversedX;
		private bool m_ReversedY;
		
		private Mesh m_Mesh;
		/// <summary>
		/// Set only outside play mode: the shared mesh that a clone replaced, which RevertUVs puts
		/// back.
		/// </summary>
		private Mesh m_OriginalMesh;
		
		
		
		// PUBLIC
		
		protected override void Start()
		{
			base.Start();
			Initialize();
		}
		
		/// <summary>
		/// Disabling returns the UVs to the full 0..1 range with the current flips, and enabling
		/// reapplies the sprite rectangle; neither does anything until Initialize has succeeded.
		/// </summary>
		void OnDisable()
		{
			if(m_Init) {
				ApplyUVs(new Vector2(0,0), new Vector2(1,1), false);
			}
		}
		
		void OnEnable()
		{	
			if(m_Init)
			{
				ModifyUVs();
			}
		}
		
		public string Name
		{
			set
			{
				m_OverridenName = value;
				m_SpriteName = ComputeSpriteName();
				ModifyUVs();
			}
			get { return m_OverridenName; }
		}
		
		public string SheetName
		{
			set
			{
				m_OverridenSheetName = value;
				m_SheetName = ComputeSheetName();
				// An empty sheet name keeps the atlas type resolved earlier.
				if(m_SheetName != "") { m_AtlasType = GetClassFromName(m_SheetName); }
				ModifyUVs();
			}
			get { return m_OverridenSheetName; }
		}
		
		public void SetName(string spriteName, bool reverseX, bool reverseY)
		{
			m_ReverseX = reverseX;
			m_ReverseY = reverseY;
			Name = spriteName;
		}
		
		public void SetName(string sheetName, string spriteName, bool reverseX, bool reverseY)
		{
			// The sheet is updated without reapplying the UVs; the Name setter reached through
			// SetName then reapplies once, with both changes in place.
			m_OverridenSheetName = sheetName;
			m_SheetName = ComputeSheetName();
			if(m_SheetName != "") { m_AtlasType = GetClassFromName(m_SheetName); }
			SetName(spriteName, reverseX, reverseY);
		}
		

		
		/// <summary>
		/// Returns true at once after a success; any failure leaves m_Init false, so a later call
		/// or EnsureUVs can retry.
		/// </summary>
		public bool Initialize()
		{
			if(m_Init) { return true; }
			
			m_SheetName = ComputeSheetName();
			m_SpriteName = ComputeSpriteName();
			
			if(renderer.IsValid("ModifyUV.renderer"))
			{
				m_Mesh = ExtractMeshFromRenderer();
				if(!m_Mesh.IsValid("ModifyUV.Mesh")) { return false; }
				
				// Outside play mode the mesh is cloned and placed on the renderer, so UV edits do
				// not change the shared mesh asset.
				if(!Application.isPlaying)
				{
					m_OriginalMesh = m_Mesh;
					m_Mesh = (Mesh)Instantiate(m_Mesh);
					SetMeshOnRenderer(m_Mesh);
				}
			}
			else
			{
				Logger.LogWithContext("Error", "Initialize: " + name + " - Renderer is null", this);
			}
			
			if(m_SheetName != "")
			{
				m_AtlasType = GetClassFromName(m_SheetName);
			}
			
			// m_AtlasType is null when no sheet name was found or when the name matches no type.
			if(m_AtlasType == null)
			{
				var _ErrorMessage = "Missing script type ('"+m_SheetName+"'), please add it using the PushClassToAtlasTable function";
				Logger.LogWithContext("Error", _ErrorMessage, gameObject);
				return false;
			}
			
			if(!ModifyUVs()) { return false; }
			
			m_Init = true;
			return true;
		}

		public bool ModifyUVs()
		{
			if(m_AtlasType == null) { return false; }
			
			Vector2 _UVPos = Vector2.zero;
			Vector2 _UVSize = new Vector2(1, 1);
			// GetField finds public fields only, and the value is read with a null target, so the
			// sprite field must be static.
			FieldInfo fieldInfo = m_AtlasType.GetField(m_SpriteName);
			if(fieldInfo != null)
			{
				var spriteData = (SpriteData)fieldInfo.GetValue(null);
				if(spriteData != null)
				{
					_UVPos = spriteData.m_UVPos;
					_UVSize = spriteData.m_UVSize;
				}
				else
				{
					Logger.Log("Error", "SpriteData is null on '" + name + "' / '" + m_SpriteName + "' - " + m_AtlasType);
					return false;
				}
			}
			else
			{
				Logger.Log("Error", "FieldInfo is null on '" + name + "' / '" + m_SpriteName + "' - " + m_AtlasType);
				return false;
			}
			
			// The inset shrinks the rectangle equally on every side: pos (0,0), size (0.5,0.5) and
			// OverScale 0.1 give pos (0.05,0.05), size (0.4,0.4). Values above 0.5 are clamped and
			// written back to the field.
			if(m_OverScale > 0)
			{
				m_OverScale = Mathf.Clamp(m_OverScale, 0, .5f);
				_UVPos += _UVSize * m_OverScale;
				_UVSize *= 1.0f - 2.0f * m_OverScale;
			}
			
			return ApplyUVs(_UVPos, _UVSize, false);
		}
		
		public void EnsureUVs()
		{
			// Initializes on demand and disables the component if that fails.
			if(!m_Init && enabled)
			{
				if(!Initialize())
				{
					enabled = false;
				}
			}
		}
		
		public bool RevertUVs()
		{
			if(!m_Init) { return false; }
			
			// fromReverse is true, so the UVs are mapped back to the full range in one pass, with
			// no inner revert.
			var _ModifyOK = ApplyUVs(new Vector2(0,0), new Vector2(1,1), true);
			// Outside play mode the original mesh goes back on the renderer and the clone is no
			// longer referenced here.
			if(!Application.isPlaying)
			{
				m_Mesh = m_OriginalMesh;
				SetMeshOnRenderer(m_Mesh);
				m_OriginalMesh = null;
			}
			return _ModifyOK;
		}
		
		
		public static void PushClassToAtlasTable(Type t)
		{
			if(t == null)
			{
				Logger.Log("Error","Undefined type t");
				return;
			}

			// Keyed by the type's full name, including its namespace; a second push of the same
			// name is logged and ignored.
			string strAtlasName = t.ToString();
			if(s_AtlasTable.Contains(strAtlasName))
			{
				Logger.Log("Error", "AtlasTable already contains '" + strAtlasName +"'");
				return;
			}

			s_AtlasTable.Add(strAtlasName, t);
		}
		
		public bool ContainsTexture(string texName)
		{
			return m_AtlasType != null && m_AtlasType.GetField(texName) != null;
		}
		
		// Name
		public string OverridenName
		{
			get { return m_OverridenName; }
			set { m_OverridenName = value;}
		}
		
		public bool ReverseX
		{
			get { return m_ReverseX; }
			set { m_ReverseX = value;}
		}
		
		public bool ReverseY
		{
			get { return m_ReverseY; }
			set { m_ReverseY = value;}
		}
		
		public bool SecondUVsChanel
		{
			get { return m_SecondUVsChanel; }
			set { m_SecondUVsChanel = value;}
		}
		
		public float OverScale
		{
			get { return m_OverScale; }
			set { m_OverScale = value; }
		}
		
		
		// PRIVATE
		
		private static string CleanName(string str)
		{
			// Each suffix is cut by its length from the end whenever the text contains it, in this
			// order, so "Sheet_iDevice (Instance)" becomes "Sheet_iDevice" and then "Sheet".
			if(str.Contains(" (Instance)"))
			{
				str = str.Remove(str.Length - " (Instance)".Length);
			}
			
			if(str.Contains("(Clone)"))
			{
				str = str.Remove(str.Length - "(Clone)".Length);
			}
			
			if(str.Contains("_iDevice"))
			{
				str = str.Remove(str.Length - "_iDevice".Length);
			}
			
			return str;
		}
		
		private static Type GetClassFromName(string str)
		{
			str = CleanName(str);
			
			// Update the hashtable
			if(!s_AtlasTable.Contains(str))
			{
				var _Type = Misc.GetType(str);
				if(_Type == null)
				{
					Logger.Log("Error", "Unable to transform '" + str + "' to a type");
				}
				
				// A failed lookup is cached as null, so later calls with this name return null
				// without retrying.
				s_AtlasTable.Add(str, _Type);
			}
			
			return (Type)s_AtlasTable[str];
		}
		
		private string ComputeSpriteName() 
		{
			string _SpriteName = name;
			if(m_OverridenName != "")
			{
				_SpriteName = m_OverridenName;
			}
			_SpriteName = CleanName(_SpriteName);
			
			return _SpriteName;
		}
		
		private string ComputeSheetName() 
		{
			string _SheetName = "";
			// The override is used first, then the sharedMaterial name, then the material name;
			// the result is empty when none of these apply.
			if(m_OverridenSheetName != "")
			{
				_SheetName = m_OverridenSheetName;
			}
			else if(renderer != null)
			{
				if(renderer.sharedMaterial != null)
				{
					_SheetName = renderer.sharedMaterial.name;
				}
				else if(renderer.material != null)
				{
					_SheetName = renderer.material.name;
				}
			}
			
			return _SheetName;
		}
		
		private Mesh ExtractMeshFromRenderer()
		{
			Mesh _Mesh = null;
			// The exact type is compared, so a subclass of SkinnedMeshRenderer takes the
			// MeshFilter path.
			if(renderer.GetType() == typeof(SkinnedMeshRenderer))
			{
				_Mesh = (renderer as SkinnedMeshRenderer).sharedMesh;
				if(_Mesh != null)
				{
					return _Mesh;
				}
			}
			else
			{
				MeshFilter _MeshFilter = GetComponent<MeshFilter>();
				if(_MeshFilter != null)
				{
					// Outside play mode the shared asset is read; in play mode MeshFilter.mesh
					// returns a copy owned by this renderer.
					if(!Application.isPlaying)
					{
						_Mesh = _MeshFilter.sharedMesh;
					} else {
						_Mesh =	_MeshFilter.mesh;
					}
					
					if(_Mesh != null)
					{
						return _Mesh;
					}
				}
				else
				{
					Logger.LogWithContext("Error", "ModyfyUV.ExtractMesh - Unhandled renderer type: " + renderer.GetType(), renderer);
				}
			}
			
			return _Mesh;
		}
		
		private void SetMeshOnRenderer(Mesh mesh)
		{
			if(renderer.GetType() == typeof(SkinnedMeshRenderer))
			{
				((SkinnedMeshRenderer)renderer).sharedMesh = mesh;
			}
			else
			{
				MeshFilter _MeshFilter = GetComponent<MeshFilter>();
				if(_MeshFilter != null)
				{
					if(!Application.isPlaying)
					{
						_MeshFilter.sharedMesh = mesh;
					}
					else
					{
						_MeshFilter.mesh = mesh;
					}
				}
				else
				{
					Logger.LogWithContext("Error", "ModyfyUV.ExtractMesh - Unhandled renderer type: " + renderer.GetType(), renderer);
				}
			}
		}
		
		private bool ApplyUVs(Vector2 pos, Vector2 size, bool fromReverse)
		{
			if(m_Mesh == null) { return false; }
			
			// Compute the UV modifications already happenned on this mesh
			var _MeshData = new UVData(pos, size);
			// The first call on a mesh only records the rectangle and then goes straight to the
			// remap below.
			if(!s_MeshesModified.ContainsKey(m_Mesh) )
			{
				s_MeshesModified.Add(m_Mesh, _MeshData);
			}
			else
			{
				var _SavedMeshData = (UVData)s_MeshesModified[m_Mesh];
				// Same region and flips as recorded: UVs are left alone and false is returned.
				if(pos == _SavedMeshData.UVPos
					&& size == _SavedMeshData.UVSize
					&& m_ReverseX == m_ReversedX && m_ReverseY == m_ReversedY) {
					return false;
				}
				
				// fromReverse keeps the inner revert call from recursing endlessly.
				if(!fromReverse)
				{
					// The inner call leaves the UVs on the full range with the current flips and
					// resets m_UVPos/m_UVSize, so the loop below only has to scale into the new
					// rectangle.
					ApplyUVs(new Vector2(0,0), new Vector2(1,1), true);
				}
				
				// Written after the inner call, so the new rectangle, not the full range, is what
				// stays recorded.
				s_MeshesModified[m_Mesh] = _MeshData;
			}
			
			// Modify the UVs
			var _UVs = m_SecondUVsChanel? m_Mesh.uv2 : m_Mesh.uv;
			// Each UV is mapped out of the old rectangle, the old flips are undone, the new flips
			// are applied, and the result is mapped into pos/size. With old pos (0.5,0), size
			// (0.5,0.5) and new pos (0,0.5), size (0.25,0.25), no flips, UV (0.75,0.25) becomes
			// (0.5,0.5) and then (0.125,0.625).
			for (int i = 0; i < _UVs.Length; ++i)
			{
				_UVs[i] -= m_UVPos;
					
				// A zero size component is skipped rather than divided by.
				if(m_UVSize.x > 0) {
					_UVs[i].x /= m_UVSize.x;
				}
				if(m_UVSize.y > 0) {
					_UVs[i].y /= m_UVSize.y;
				}
				
				if(m_ReversedX)
				{
					_UVs[i].x = 1 - _UVs[i].x;
				}

				if(m_ReversedY)
				{
					_UVs[i].y = 1 - _UVs[i].y;
				}
				
				if(m_ReverseX)
				{
					_UVs[i].x = 1 - _UVs[i].x;
				}
				
				if(m_ReverseY)
				{
					_UVs[i].y = 1 - _UVs[i].y;
				}
				
				_UVs[i] = pos + new Vector2(_UVs[i].x * size.x, _UVs[i].y * size.y);
			}
				
			// Remembered so that the next call can undo this mapping.
			m_UVPos = pos;
			m_UVSize = size;
			m_ReversedX = m_ReverseX;
			m_ReversedY = m_ReverseY;
		
			// And set it on the mesh
			if(m_SecondUVsChanel)
			{
				m_Mesh.uv2 = _UVs;
			}
			else
			{
				m_Mesh.uv = _UVs;
			}
			return true;
		}
	}

}
