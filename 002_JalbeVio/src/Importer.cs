/*
 * Turns a scene hierarchy exported from a 3D tool into configured Unity objects by reading tags
 * written into node names. Import walks the tree from this component's transform. For each node,
 * ImportNode splits the name at "__", cuts the tag part at '_', and matches each token's
 * two-letter prefix to an EProperties value. PushProperty wraps that value with its modifier
 * delegate in an ObjectProps entry, and ApplyProperties sorts and runs the entries. Callers push
 * lookup paths, set AssetLoader and options, and then call Import, which builds the static prefix
 * table first and removes the component afterwards.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Object=UnityEngine.Object;

namespace JalbeVio
{
/*!
*	@class	Importer
*
*	@brief	Importer is the main class that imports modification from
*			the 3D DCC (for example 3dsMax 3dsx file in fenmetra). Thus,
*			levels and meshes can be build, using the DCC's functionalities
*/
[AddComponentMenu("FenmetraTools/Importer/Importer")]
public partial class Importer : IxteFen
{
    //----- Type definition and enum -----
    public delegate Object ObjectLoader(string assetPath, Type type);
	/// <summary>
	/// The dot-separated values of a light tag are read in this order: the first three are colour
	/// channels from 0 to 255, then intensity, spot angle and range. Count sizes the value array.
	/// </summary>
	private enum ELightArgs
	{
		ColorR,
		ColorG,
		ColorB,
		Intensity,
		Angle,
		Range,

		Count,
	};

	// This enumeration is use to sort the modification operations
	private enum EProperties
	{
		/// <summary>
		/// Each position is both the index of the tag prefix in s_PropertiesPrefix and the Priority
		/// stored on the ObjectProps entry. Reordering the members therefore changes the prefix
		/// slots and the ordering values at once.
		/// </summary>
		ChildProperties,
		SkipParentProperties,
		Static,
		StaticRecursive,
		Layer,
		LayerRecursive,
		Behaviour,

		BoxCollider,
		SphereCollider,
		CapsuleCollider,
		MeshCollider,
		Rigidbody,
		Trigger,
		Kinematic,

		Joint,
		HingeJoint,

		InteractiveCloth,

		Material,
		NoRenderer,
		KickRenderer,
		DontCastShadows,
		DontReceiveShadows,

		AudioSource,

		DirectionalLight,
		SpotLight,
		PointLight,

		Prefab,

		Count,
	};

    //----- Members -----
	// Prefixes & suffixes (hardcoded for now)
	private static string[] s_PropertiesPrefix = null;
	/// <summary>
	/// The prefixes listed here are all distinct two-letter strings, so a token can start with at
	/// most one of them. The token's remaining characters are the arguments handed to the modifier.
	/// </summary>
	private static string s_ChildProperties = "CP";
	private static string s_SkipParentProperties = "SP";
    private static string s_Static = "ST";
    private static string s_StaticRecursive = "SR";
	private static string s_Layer = "LY";
	private static string s_LayerRecursive = "LR";
	private static string s_Behaviour = "BH";
		private static string	s_Prefab = "PR";

	private static string s_Material = "MT";
	private static string s_NoRenderer = "NR";
	private static string s_KickRenderer = "KR";
	private static string s_DontCastShadow = "DC";
	private static string s_DontReceiveShadow = "DR";

	private static string s_BoxCollider = "BC";
	private static string s_SphereCollider = "SC";
	private static string s_CapsuleCollider = "CC";
	private static string s_MeshCollider = "MC";
	/// <summary>
	/// This marker is not in the prefix table. It is only recognised as the start of a mesh
	/// collider's arguments, as in "MCFC".
	/// </summary>
	private static string s_ForceConvex = "FC";
	private static string s_Rigidbody = "RB";
	private static string s_Trigger = "TR";
	private static string s_Kinematic = "KC";

	private static string s_Joint = "JT";
	private static string s_HingeJoint = "HJ";

	private static string s_InteractiveCloth = "IC";

	private static string s_AudioSource = "AS";
	private static string s_DirectionalLight = "DL";
	private static string s_SpotLight = "SL";
	private static string s_PointLight = "PL";

	/// <summary>
	/// This is a scratch list shared by every ImportNode call. Each call clears it, so a nested
	/// ImportNode started from a modifier replaces the entries of the node being processed.
	/// </summary>
	private List<ObjectProps> m_PropertiesContainer = new List<ObjectProps>();

	/// <summary>
	/// Holds the root node's name with its tag part removed. It is used as a subfolder in asset
	/// lookups and in the labels passed to IsValid.
	/// </summary>
	private string m_ObjectName = "";
	/// <summary>
	/// When true, material and prefab lookups go into a subfolder named after m_ObjectName.
	/// </summary>
	private bool m_ExtractObjectName = true;
	/// <summary>
	/// Defaults to false, so nodes keep their tagged names unless CleanName is set.
	/// </summary>
	private bool m_CleanName;
	/// <summary>
	/// This shadow mode is applied to each light that carries arguments.
	/// </summary>
	private LightShadows m_Shadows;
	/// <summary>
	/// Each lookup path ends with '/' because the Push methods add it. They are searched in the
	/// order they were pushed.
	/// </summary>
	private List<string> m_MaterialsPathes = new List<string>();
	private List<string> m_PhysicMaterialsPathes = new List<string>();
	private List<string> m_PrefabsPathes = new List<string>();

	/// <summary>
	/// Every asset load goes through this delegate. The loaders cast its result to the requested
	/// type.
	/// </summary>
	private ObjectLoader m_AssetLoader;

    protected override void Start() //<! Remove the component at runtime
    {
		base.Start();
		DestroyImmediate(this);
    }

	//    --------------------------------------------------------------------------------    
	//	>	private METHODS
	//	--------------------------------------------------------------------------------

	// Private methods =================================
	private void PreparePropertiesSuffixes()
	{
		// The table is static, so it is filled once and shared by all instances. AnalyseNodeSuffix
		// indexes it, so this must run before any node is analysed.
		if (s_PropertiesPrefix == null)
		{
			s_PropertiesPrefix = new string[(int)EProperties.Count];

			s_PropertiesPrefix[(int)EProperties.ChildProperties] = s_ChildProperties;
			s_PropertiesPrefix[(int)EProperties.SkipParentProperties] = s_SkipParentProperties;
			s_PropertiesPrefix[(int)EProperties.Static] = s_Static;
    		s_PropertiesPrefix[(int)EProperties.StaticRecursive] = s_StaticRecursive;
    		s_PropertiesPrefix[(int)EProperties.Layer] = s_Layer;
    		s_PropertiesPrefix[(int)EProperties.LayerRecursive] = s_LayerRecursive;
			s_PropertiesPrefix[(int)EProperties.Behaviour] = s_Behaviour;
			s_PropertiesPrefix[(int)EProperties.Prefab] = s_Prefab;

			s_PropertiesPrefix[(int)EProperties.BoxCollider] = s_BoxCollider;
			s_PropertiesPrefix[(int)EProperties.SphereCollider] = s_SphereCollider;
			s_PropertiesPrefix[(int)EProperties.CapsuleCollider] = s_CapsuleCollider;
			s_PropertiesPrefix[(int)EProperties.MeshCollider] = s_MeshCollider;
			s_PropertiesPrefix[(int)EProperties.Rigidbody] = s_Rigidbody;
			s_PropertiesPrefix[(int)EProperties.Trigger] = s_Trigger;
			s_PropertiesPrefix[(int)EProperties.Kinematic] = s_Kinematic;

			s_PropertiesPrefix[(int)EProperties.Joint] = s_Joint;
			s_PropertiesPrefix[(int)EProperties.HingeJoint] = s_HingeJoint;

			s_PropertiesPrefix[(int)EProperties.InteractiveCloth] = s_InteractiveCloth;

			s_PropertiesPrefix[(int)EProperties.Material] = s_Material;
			s_PropertiesPrefix[(int)EProperties.NoRenderer] = s_NoRenderer;
			s_PropertiesPrefix[(int)EProperties.KickRenderer] = s_KickRenderer;
			s_PropertiesPrefix[(int)EProperties.DontCastShadows] = s_DontCastShadow;
			s_PropertiesPrefix[(int)EProperties.DontReceiveShadows] = s_DontReceiveShadow;

			s_PropertiesPrefix[(int)EProperties.AudioSource] = s_AudioSource;
			
			s_PropertiesPrefix[(int)EProperties.DirectionalLight] = s_DirectionalLight;
			s_PropertiesPrefix[(int)EProperties.SpotLight] = s_SpotLight;
			s_PropertiesPrefix[(int)EProperties.PointLight] = s_PointLight;
		}
	}

	// This function is use to go through all level/meshes GameObjects and
	// create their internal content.
	private void Import(Transform node)
	{
		// Trailing numbers are stripped before the name is used. The root name is captured once,
		// on the first call, before any tag that loads assets can need it.
		MaxClean(node);
		ExtractObjectNameInternal(node);
		ImportNode(node, node.name, false, true);

		// Proceed hierarchically
		for (int i=0; i<node.childCount; ++i)
		{
			// Children are visited after their parent's tags are applied. A parent with "CP"
			// therefore gives its properties to its children before their own names are read here.
			Import(node.GetChild(i));
		}
	}

	// Import Node (create Fenmetra's content out of the node name)
	private void ImportNode(Transform node, string properties, bool recursive, bool setName)
	{
		// Entries left over from the previous node or from a nested call are discarded.
		m_PropertiesContainer.Clear();

		// For example, "Crate__BC_RBm2,5" splits into "Crate" and "BC_RBm2,5", which yields the
		// tokens "BC" and "RBm2,5". With a limit of 3, a name holding two "__" separators gives
		// three parts and is reported. A name without "__" gives one part and pushes nothing.
		string[] nameArray = properties.Split(new string[] { "__" }, 3, StringSplitOptions.None);

		if (nameArray != null && nameArray.Length == 2)
		{
			// Proceed modification operations
			string[] actionArray = nameArray[1].Split('_');

			for (int i=0; i<actionArray.Length; ++i)
			{
				AnalyseNodeSuffix(node, actionArray[i]);
			}
		}
		else if (nameArray.Length > 2)
		{
			Logger.LogWithContext("Error", "'" + node.name + "' is not correctly named", node);
		}

		// This runs even when no token matched, in which case the cleared list applies nothing.
		ApplyProperties();

		// Proceed hierarchically
		if (recursive)
		{
			for (int i=0; i<node.childCount; ++i)
			{
				ImportNode(node.GetChild(i), properties, recursive, setName);
			}
		}

		
		// With CleanName set, only calls that pass setName rename the node, to the part before
		// "__". In the example above the node becomes "Crate".
		if (m_CleanName)
		{
			if (setName)
			if (nameArray != null && nameArray.Length > 0)
			{
				node.gameObject.name = nameArray[0];
			}
		}
	}

	// Light setter (handle all kind of light)
	private void AddLight(Transform node, LightType type, string prefix, string suffix)
	{
		// The light prefix is removed, so "PL255.128.0" leaves "255.128.0".
		string lightSuffix = suffix.Substring(prefix.Length, suffix.Length - prefix.Length);

		// Create the light
		// Make sure we haven't any other light alreay present
		Light lightComp = node.light;
		// An existing light is not replaced. It is still given the requested type and the parsed
		// arguments.
		if (lightComp == null)
		{
			lightComp = node.gameObject.AddComponent<Light>();
			Logger.LogWithContext("Importer", "'" + node.name + "': Adding " + type.ToString() + " light", node);
		}
		else
		{
			Logger.LogWithContext("Error", "'" + node.name + "': Unable to add a light as an other one already exists", node);
		}

		lightComp.type = type;

		if (lightSuffix != "")
		{
			// Handle intensity/range/color
			string[] lightProps = new string[(int)ELightArgs.Count];
			// Slots without a value stay empty, and ApplyLightProperties skips empty slots. A
			// light tag can therefore set only some fields.
			for (int i=0; i<lightProps.Length; ++i) lightProps[i] = "";

			ReadLightProperties(ref lightSuffix, ref lightProps);
			ApplyLightProperties(ref lightProps, ref lightComp);
		}
	}

	// Read light's properties: the values in ELightArgs order, separated by '.' as material lists are,
	// so a decimal is written with a comma. The suffix is consumed.
	private void ReadLightProperties(ref string lightSuffix, ref string[] lightProps)
	{
		string[] values = lightSuffix.Split('.');
		for (int i=0; i<values.Length && i<lightProps.Length; ++i) lightProps[i] = values[i];
		lightSuffix = "";
	}

	// Apply light's properites
	private void ApplyLightProperties(ref string[] lightProps, ref Light lightComp)
	{
		// The colour starts as white, so the channels that are not given stay at 1. For example, a
		// tag giving only R as "0" results in the colour (0, 1, 1).
		Color color = Color.white;
		bool hasColor = false;

		for (int i=0; i<lightProps.Length; ++i)
		{
			if (lightProps[i] != "")
			{
				switch ((ELightArgs)i)
				{
				case	ELightArgs.ColorR:
					hasColor = true;
					color.r = int.Parse(lightProps[i]) / 255.0f;
					break;
				case	ELightArgs.ColorG:
					hasColor = true;
					color.g = int.Parse(lightProps[i]) / 255.0f;
					break;
				case	ELightArgs.ColorB:
					hasColor = true;
					color.b = int.Parse(lightProps[i]) / 255.0f;
					break;
				case	ELightArgs.Intensity:
					// The comma is turned back into a decimal point and parsed with the invariant
					// culture, so the result does not depend on the machine's locale.
					lightComp.intensity = float.Parse(lightProps[i].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
					break;
				case	ELightArgs.Angle:
					lightComp.spotAngle = float.Parse(lightProps[i].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
					break;
				case	ELightArgs.Range:
					lightComp.range = float.Parse(lightProps[i].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
					break;
				default:
					break;
				}
			}
		}

		// Apply color
		if (hasColor)
		{
			lightComp.color = color;
		}

		// Shadows are only assigned here, and this method is only reached when the light tag has
		// arguments.
		lightComp.shadows = m_Shadows;		
	}

	// Properties container interface
	private void PushProperty(EProperties prop, Transform node, string suffix)
	{
		// Append an interpretation function
		ObjectProps props = null;
		// The enum value indexes the prefix table built by PreparePropertiesSuffixes.
		string prefix = s_PropertiesPrefix[(int)prop];

		switch (prop)
		{
		case EProperties.ChildProperties :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnChildProperties)
			);
			// A breaker entry stops ApplyProperties right after it runs. OnChildProperties
			// re-enters ImportNode, which clears and refills the shared list that ApplyProperties
			// is iterating over.
			props.IsBreaker = true;
			break;
		case EProperties.SkipParentProperties :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnSkipParentProperties)
			);
			props.IsBreaker = true;
			break;
		case EProperties.Static :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnStatic)
			);
			break;
    	case EProperties.StaticRecursive :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnStaticRecursive)
			);
			break;
    	case EProperties.Layer :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnLayer)
			);
			break;
    	case EProperties.LayerRecursive :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnLayerRecursive)
			);
			break;
		case EProperties.Behaviour :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnBehaviour)
			);
			break;
		case EProperties.Prefab :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnPrefab)
			);
			break;

		case EProperties.BoxCollider :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnBoxCollider)
			);
			break;
		case EProperties.SphereCollider :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnSphereCollider)
			);
			break;
		case EProperties.CapsuleCollider :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnCapsuleCollider)
			);
			break;
		case EProperties.MeshCollider :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnMeshCollider)
			);
			break;
		case EProperties.Rigidbody :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnRigidbody)
			);
			break;
		case EProperties.Trigger :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnTrigger)
			);
			break;
		case EProperties.Kinematic :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnKinematic)
			);
			break;

		case EProperties.Joint :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnJoint)
			);
			break;
		case EProperties.HingeJoint :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnHingeJoint)
			);
			break;
		case EProperties.InteractiveCloth:
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnInteractiveCloth)
			);
			break;

		case EProperties.Material :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnMaterial)
			);
			break;
		case EProperties.NoRenderer :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnNoRenderer)
			);
			break;
		case EProperties.KickRenderer :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnKickRenderer)
			);
			break;
		case EProperties.DontCastShadows :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnDontCastShadows)
			);
			break;
		case EProperties.DontReceiveShadows :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnDontReceiveShadows)
			);
			break;

		case EProperties.AudioSource :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnAudioSource)
			);
			break;

		case EProperties.DirectionalLight :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnDirectionalLight)
			);
			break;
		case EProperties.SpotLight :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnSpotLight)
			);
			break;
		case EProperties.PointLight :
			props = new ObjectProps
			(
				prefix, suffix,
				new ObjectProps.ObjectPropModifier(OnPointLight)
			);
			break;
		
		// This is only reached for Count or for a value that has no case here. Adding a property
		// needs a prefix, a case in this switch and a modifier.
		default:
			Logger.LogWithContext("Error", "Importer properties pusher does not know: " + prop, node);
			break;
		}

		// Common initialization
		if (props != null)
		{
			props.Node = node;
			props.Suffix = suffix;
			// The Priority is the enum position. The list's Sort relies on ObjectProps' own
			// ordering.
			props.Priority = (int)prop;

			m_PropertiesContainer.Add(props);
		}
	}

	// Apply properties
	private void ApplyProperties()
	{
		// Sort them ascending
		m_PropertiesContainer.Sort();

		// Proceed in order
		for (int i=0; i<m_PropertiesContainer.Count; ++i)
		{
			ObjectProps props = m_PropertiesContainer[i];
			if (props != null)
			{
				// Each modifier receives the node, the two-letter prefix and the whole token, and
				// cuts its arguments from the token itself.
				props.Modifier(props.Node, props.Prefix, props.Suffix);

				if (props.IsBreaker)
				{
					// Entries after a breaker are never run for this node.
					return;
				}
			}
		}
	}

	// Material loader
	private Material LoadMaterial(string materialName)
	{
		if (Scene.CheckAssertion(m_MaterialsPathes.Count > 0, "MaterialsPath has not been set!") == false)
		{
			return null;
		}

		Material mat = null;
		foreach (string materialsPath in m_MaterialsPathes)
		{
			// With ExtractObjectName set, path "Assets/Mats/", root "Level1" and name "Stone" give
			// "Assets/Mats/Level1/Stone.mat". Without it, the path is "Assets/Mats/Stone.mat".
			string path = materialsPath + materialName + ".mat";
			if (m_ExtractObjectName)
			{
				path = materialsPath + m_ObjectName + '/' + materialName + ".mat";
			}

			if (m_AssetLoader.IsValid("AssetLoader"))
			{
				mat = (Material)m_AssetLoader(path, typeof(Material));
			}

			// The first path that yields an asset wins, so the push order sets the precedence.
			if (mat != null)
				break;
		}

		mat.IsValid(m_ObjectName + "." + materialName);
		return mat;
	}

	// Prefab loader
	private GameObject LoadPrefab(string prefabName)
	{
		if (Scene.CheckAssertion(m_PrefabsPathes.Count > 0, "PrefabsPath has not been set!") == false)
		{
			return null;
		}

		GameObject prefab = null;
		for (int i=0; i<m_PrefabsPathes.Count; ++i)
		{
			string prefabPath = m_PrefabsPathes[i];

			string path = prefabPath + prefabName + ".prefab";
			if (m_ExtractObjectName)
			{
				path = prefabPath + m_ObjectName + '/' + prefabName + ".prefab";
			}

			if (m_AssetLoader.IsValid(m_ObjectName + ".AssetLoader"))
			{
				prefab = (GameObject) m_AssetLoader(path, typeof(GameObject));
			}

			// As with materials, the first path that yields a prefab is returned.
			if (prefab != null)
				return prefab;
		}

		prefab.IsValid(m_ObjectName + "." + prefabName);
		return prefab;
	}

	// Physic material loader
	private PhysicMaterial LoadPhysicMaterial(string materialName)
	{
		if (Scene.CheckAssertion(m_PhysicMaterialsPathes.Count > 0, "PhysicMaterialsPathes has not been set!") == false)
		{
			return null;
		}

		PhysicMaterial mat = null;
		foreach (string materialsPath in m_PhysicMaterialsPathes)
		{
			// Physic materials are looked up directly under each path, without the object-name
			// subfolder.
			string path = materialsPath + materialName + ".physicMaterial";

			if (m_AssetLoader.IsValid("AssetLoader"))
			{
				mat = (PhysicMaterial)m_AssetLoader(path, typeof(PhysicMaterial));
			}

			if (mat != null)
			{
				break;
			}
		}

		mat.IsValid(m_ObjectName + "." + materialName);
		return mat;
	}

	// Extract object's name
	private void ExtractObjectNameInternal(Transform node)
	{
		// Only the first node reaches this branch, which is the root passed from the public
		// Import. Later nodes keep the root's name.
		if (m_ObjectName == "")
		{
			m_ObjectName = node.name;

			if (m_ObjectName.Contains("__"))
			{
				// For example, "Level1__ST" gives "Level1".
				m_ObjectName = m_ObjectName.Split(new string[] {"__"}, 3, StringSplitOptions.None)[0];
			}

			Logger.LogWithContext("Importer", "Importer.ExtractObjectName: " + m_ObjectName, node);
		}
	}

	// Extract a material id from a string
	private string ExtractMaterialId(string src, ref int idx)
	{
		int i=0;
		string name = "";
		string nameIdx = "";
		// Leading digits form the slot index and the rest is the name, so "2Brick" sets idx to 2
		// and returns "Brick".
		while(src[i] >= '0' && src[i] <= '9')
		{
			nameIdx += src[i];
			++i;
		}

		idx = int.Parse(nameIdx);

		while (i < src.Length)
		{
			name += src[i];
			++i;
		}

		return name;
	}

	// Interpret collider arguments (trigger flag and physic material)
	private void InterpretColliderArguments(ref string args, Collider col)
	{
		// The trigger marker is only recognised before the material name. "BCTRMetal" makes a
		// trigger box with the physic material "Metal", and any remaining text is treated as a
		// physic material name.
		if (args.StartsWith(s_Trigger))
		{
			col.isTrigger = true;

			args = args.Substring(s_Trigger.Length, args.Length - s_Trigger.Length);
		}

		if (args != "")
		{
			col.material = LoadPhysicMaterial(args);
		}
	}

	// Make sure the string end with the specified character
	private void EnsureTerminatingCharacter(ref string str, char c)
	{
		// Null and empty strings are left unchanged. "Assets/Mats" becomes "Assets/Mats/", so the
		// loaders can append names directly.
		if (str != null && str.Length > 0)
		{
			if (str[str.Length - 1] != c)
			{
				str += c;
			}
		}
	}

	// Conform fenmetra naming conventi
	private void MaxClean(Transform node)
	{
		// Remove trailing " 0" to " 19"
		for (int i=0; i<20; ++i)
		{
			// Each suffix from " 0" to " 19" is tested once in ascending order, so "Door 12"
			// becomes "Door".
			string str = " " + i;
			if (node.name.EndsWith(str))
			{
				node.name = node.name.Remove(node.name.Length - str.Length);
			}
		}
	}

	//    --------------------------------------------------------------------------------    
	//	>	public METHODS
	//	--------------------------------------------------------------------------------
	public bool CleanName
	{
		// When true, each node that is imported with setName is renamed to the part of its name
		// before "__".
		get { return m_CleanName; }
		set { m_CleanName = value; }
	}
	
	public bool ExtractObjectName
	{
		get { return m_ExtractObjectName; }
		set { m_ExtractObjectName = value; }
	}

	public LightShadows Shadows
	{
		get { return m_Shadows; }
		set { m_Shadows = value; }
	}

	/// <summary>
	/// This is the entry point. The prefix table must exist before the walk starts. The component
	/// destroys itself at the end, so each instance imports once.
	/// </summary>
	public virtual void Import()
	{
		PreparePropertiesSuffixes();
        Import(transform);
		Logger.Log("Info", "Import ended on: " + name);
		DestroyImmediate(this);
	}

	// Push a material lookup path into the list
	public void PushMaterialsPath(string path)
	{
		// The separator is added so that lookups can concatenate the path and the name without
		// checking.
		EnsureTerminatingCharacter(ref path, '/');
		m_MaterialsPathes.Add(path);
	}

	// Push a physic material lookup path into the list
	public void PushPhysicMaterialsPath(string path)
	{
		EnsureTerminatingCharacter(ref path, '/');
		m_PhysicMaterialsPathes.Add(path);
	}

	// Push a prefab lookup path into the list
	public void PushPrefabsPath(string path)
	{
		EnsureTerminatingCharacter(ref path, '/');
		m_PrefabsPathes.Add(path);
	}

	/// <summary>
	/// This must be set before Import. Each loader skips its load when the delegate fails its
	/// IsValid check.
	/// </summary>
	public ObjectLoader AssetLoader { set { m_AssetLoader = value; } }

	//    --------------------------------------------------------------------------------    
	//	>	public Delegate
	//	--------------------------------------------------------------------------------
	protected virtual void AnalyseNodeSuffix(Transform node, string suffix)
	{
		// Prefixes are scanned in enum order and the first match is pushed. A token that matches
		// no prefix is ignored without any message.
		for (int i=0; i<s_PropertiesPrefix.Length; ++i)
		{
			string prefix = s_PropertiesPrefix[i];
			if (prefix == null || prefix == "")
			{
				Logger.LogWithContext("Error", "i=" + i + " - Importer doesn't know '" + (EProperties)i + "' property", node);
			}
			else if (suffix.StartsWith(prefix))
			{
				PushProperty((EProperties)i, node, suffix);
				return;
			}
		}
	}

	// Child properties
	protected virtual void OnChildProperties(Transform node, string prefix, string suffix)
	{
		Logger.LogWithContext("Importer", "'" + node.name + "': Setting ChildProperties", node);

		// For "Group__MTStone_CP_ST", splitting on "_CP" gives "Group__MTStone" and "_ST".
		// Children are imported with "Group__MTStone", so they receive the material and keep their
		// names. The node itself is then imported with "CurrentNode__ST".
		string[] nameArray = node.name.Split(new string[] {"_" + prefix}, StringSplitOptions.None);


		if (nameArray.Length >= 1)
		{
			for (int i=0; i<node.childCount; ++i)
			{
				// Any child whose name contains "SP" anywhere is left out of the parent's
				// properties.
				if (node.GetChild(i).name.Contains(s_SkipParentProperties) == false)
				{
					ImportNode(node.GetChild(i), nameArray[0], false, false);
				}
			}

			if (nameArray.Length > 1)
			{
				// This nested call renames the node only when CleanName is set. The outer
				// ImportNode that dispatched this modifier renames it afterwards, so the node's
				// final name is the part before its own "__", such as "Group".
				ImportNode(node, "CurrentNode_" + nameArray[1], false, true);
			}
		}
	}

	// Skip parent properties
	protected virtual void OnSkipParentProperties(Transform node, string prefix, string suffix)
	{
	}

	// Static
	protected virtual void OnStatic(Transform node, string prefix, string suffix)
	{
		Logger.LogWithContext("Importer", "'" + node.name + "': Setting Static", node);

		node.gameObject.isStatic = true;
	}

	// Static recursive
	protected virtual void OnStaticRecursive(Transform node, string prefix, string suffix)
	{
		Logger.LogWithContext("Importer", "'" + node.name + "': Setting Static Recursively", node);

		Scene.SetStaticRecursively(node, true);
	}

	// Layer
	protected virtual void OnLayer(Transform node, string prefix, string suffix)
	{
		string layerSuffix = suffix.Substring(prefix.Length, suffix.Length - prefix.Length);

		// Try to parse a value
		int layer = -1;

		// A numeric argument is used directly, as "LY8" gives 8. Otherwise the text is looked up
		// as a layer name, and Unity returns -1 for an unknown name. A value outside 0 to 31 is
		// logged as an error.
		if ( int.TryParse(layerSuffix, out layer) == false)
		{
			layer = LayerMask.NameToLayer(layerSuffix);
		}

		if (layer < 0 || layer > 31)
		{
			Logger.LogWithContext("Error", "'" + node.name + "': Unable to parse Layer: " + layerSuffix, node);
		}

		node.gameObject.layer = layer;
		Logger.LogWithContext("Importer", "'" + node.name + "': Setting Layer: " + layerSuffix, node);
	}

	// Layer recursive
	protected virtual void OnLayerRecursive(Transform node, string prefix, string suffix)
	{
		string layerSuffix = suffix.Substring(prefix.Length, suffix.Length - prefix.Length);

		// Try to parse a value
		int layer = -1;

		if ( int.TryParse(layerSuffix, out layer) == false)
		{
			layer = LayerMask.NameToLayer(layerSuffix);
		}

		// Only -1 is reported here, which covers an unknown layer name.
		if (layer == -1)
		{
			Logger.LogWithContext("Error", "'" + node.name + "': Unable to parse Layer: " + layerSuffix, node);
		}

		Scene.SetLayerRecursively(node, layer);
		Logger.LogWithContext("Importer", "'" + node.name + "': Setting Layer Recursively: " + layerSuffix, node);
	}

	// Behaviour
	protected virtual void OnBehaviour(Transform node, string prefix, string suffix)
	{
		string behaviourSuffix = suffix.Substring(prefix.Length, suffix.Length - prefix.Length);

		Logger.LogWithContext("Importer", "'" + node.name + "': Adding Behaviour: " + behaviourSuffix, node);
		// This adds a component by its type name, so "BHDoorScript" adds a component called
		// DoorScript.
		node.gameObject.AddComponent(behaviourSuffix);
	}

	// Box Collider
	protected virtual void OnBoxCollider(Transform node, string prefix, string suffix)
	{
		string boxColSuffix = suffix.Substring(prefix.Length, suffix.Length - prefix.Length);

		BoxCollider colComp = node.gameObject.AddComponent<BoxCollider>();
		// The arguments after "BC" may start with "TR" and may end with a physic material name.
		InterpretColliderArguments(ref boxColSuffix, colComp);

		Logger.LogWithContext("Importer", "'" + node.name + "': Adding BoxCollider", node);
	}

	// Sphere Collider
	protected virtual void OnSphereCollider(Transform node, string prefix, string suffix)
	{
		string sphereColSuffix = suffix.Substring(prefix.Length, suffix.Length - prefix.Length);

		SphereCollider colComp = node.gameObject.AddComponent<SphereCollider>();
		InterpretColliderArguments(ref sphereColSuffix, colComp);

		Logger.LogWithContext("Importer", "'" + node.name + "': Adding SphereCollider", node);
	}

	// Capsule Collider
	protected virtual void OnCapsuleCollider(Transform node, string prefix, string suffix)
	{
		string capsuleColSuffix = suffix.Substring(prefix.Length, suffix.Length - prefix.Length);

		CapsuleCollider colComp = node.gameObject.AddComponent<CapsuleCollider>();

		// A single leading digit sets the capsule axis, where 0, 1 and 2 are X, Y and Z. So
		// "CC1TRIce" gives the Y axis, makes a trigger and uses the physic material "Ice".
		if (capsuleColSuffix != null && capsuleColSuffix != "" && capsuleColSuffix[0] >= '0' && capsuleColSuffix[0] <= '9')
		{
			colComp.direction = capsuleColSuffix[0] - '0';
			capsuleColSuffix = capsuleColSuffix.Substring(1);
		}

		InterpretColliderArguments(ref capsuleColSuffix, colComp);

		Logger.LogWithContext("Importer", "'" + node.name + "': Adding CapsuleCollider", node);
	}

	// Mesh collider
	protected virtual void OnMeshCollider(Transform node, string prefix, string suffix)
	{
		string meshColSuffix = suffix.Substring(prefix.Length, suffix.Length - prefix.Length);

		MeshCollider colComp = node.gameObject.AddComponent<MeshCollider>();

		// "FC" must come before "TR" and the material name. For example, "MCFCTR" makes a convex
		// trigger.
		if (meshColSuffix.StartsWith(s_ForceConvex))
		{
			meshColSuffix = meshColSuffix.Substring(s_ForceConvex.Length, meshColSuffix.Length - s_ForceConvex.Length);
			colComp.convex = true;
		}

		InterpretColliderArguments(ref meshColSuffix, colComp);

		Logger.LogWithContext("Importer", "'" + node.name + "': Adding MeshCollider", node);
	}

	// Rigidbody
	protected virtual void OnRigidbody(Transform node, string prefix, string suffix)
	{
		string rigidbodySuffix = suffix.Substring(prefix.Length, suffix.Length - prefix.Length);

		// Destroy the previous one
		if (node.rigidbody != null)
		{
			// The rigidbody is removed immediately, so the AddComponent on the next line does not
			// meet an existing one.
			DestroyImmediate(node.rigidbody);
			Logger.LogWithContext("Importer", "'" + node.name + "': The existing Rigidbody has ben removed", node);
		}

		Rigidbody rigidbody = node.gameObject.AddComponent<Rigidbody>();

		if (rigidbodySuffix != "")
		{
			// Only a mass argument is understood. "RBm2,5" sets the mass to 2.5, and any other
			// argument is logged and ignored.
			if (rigidbodySuffix[0] == 'm')
			{
				string mass = rigidbodySuffix.Substring(1, rigidbodySuffix.Length - 1);
				float weight = 1.0f;

				if (float.TryParse(mass.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out weight))
				{
					rigidbody.mass = weight;
				}
				else
				{
					Logger.LogWithContext("Error", "'" + node.name + "': Unable to parse rigidbody's mass: " + mass, node);

				}
			}
			else
			{
				Logger.LogWithContext("Error", "'" + node.name + "': Unknown Rigidbody argument: " + rigidbodySuffix, node);
			}
		}

		Logger.LogWithContext("Importer", "'" + node.name + "': Adding Rigidbody", node);
	}

	// Trigger
	protected virtual void OnTrigger(Transform node, string prefix, string suffix)
	{
		// Trigger comes after the collider entries in EProperties. When there is no collider, a
		// MeshCollider is created so that the flag has a target.
		if (node.collider == null)
		{
			node.gameObject.AddComponent<MeshCollider>();
			Logger.LogWithContext("Importer", "Adding a default MeshCollider to make the node a trigger", node);

		}

		node.collider.isTrigger = true;
		Logger.LogWithContext("Importer", "'" + node.name + "': Setting Trigger", node);
	}

	// Kinematic
	protected virtual void OnKinematic(Transform node, string prefix, string suffix)
	{
		// Kinematic comes after Rigidbody in EProperties. A default rigidbody is added when the
		// node has none.
		if (node.rigidbody == null)
		{
			node.gameObject.AddComponent<Rigidbody>();
			Logger.LogWithContext("Importer", "Adding a default Rigidbody to make the node Kinematic", node);
		}

		node.rigidbody.isKinematic = true;
		Logger.LogWithContext("Importer", "'" + node.name + "': Setting Kinematic", node);
	}

	// Joint
	protected virtual void OnJoint(Transform node, string prefix, string suffix)
	{
		Logger.LogWithContext("Importer", "Joints are not done yet", node);
	}

	// HingeJoint
	protected virtual void OnHingeJoint(Transform node, string prefix, string suffix)
	{
		node.gameObject.AddComponent<HingeJoint>();
		Logger.LogWithContext("Importer", "Joints are not done yet", node);
	}

	// InteractiveCloth
	protected virtual void OnInteractiveCloth(Transform node, string prefix, string suffix)
	{
		node.gameObject.AddComponent<ConfigureInteractiveCloth>();
		Logger.LogWithContext("Importer", "'"+node.name+"': Adding InteractiveCloth", node);
	}

	// Material
	protected virtual void OnMaterial(Transform node, string prefix, string suffix)
	{
		string materialSuffix = suffix.Substring(prefix.Length, suffix.Length - prefix.Length);

		if (node.renderer.IsValid(m_ObjectName + "." + node.name + ".renderer"))
		{
			// Slots are separated by '.', and this is why decimals in light values use commas.
			string[] names = materialSuffix.Split('.');

			// Mutli material
			if (names.Length > 1)
			{
				// A single name always takes the other branch, even when it starts with digits, so
				// "MT1Stone" loads "1Stone". "MT0Stone.1Wood" fills slot 0 with Stone and slot 1
				// with Wood.
				Material[] materials = node.renderer.sharedMaterials;

				for (int i=0; i<names.Length; ++i)
				{
					int idx = 0;
					string name = ExtractMaterialId(names[i], ref idx);

					Logger.LogWithContext("Importer", "'" + node.name + "': Setting material" + idx + ": " + name, node);
					Material mat = LoadMaterial(name);

					// Append the material id
					if (mat != null)
					{
						// An index outside the renderer's current slot count is asserted against
						// and skipped. The array is assigned back afterwards so that the renderer
						// takes the changes.
						if (Scene.CheckAssertion(idx >= 0 && idx < materials.Length, "matIdx(" + idx + ") < materials.Length(" + materials.Length + ")"))
						{
							materials[idx] = mat;
						}
					}
				}

				node.renderer.sharedMaterials = materials;
			}
			else
			{
				// If the load fails, the renderer keeps its current material.
				Logger.LogWithContext("Importer", "'" + node.name + "': Setting material: " + materialSuffix, node);
				Material mat = LoadMaterial(materialSuffix);
				if (mat != null)
				{
					node.renderer.sharedMaterial = mat;
				}
			}
		}
	}

	// No renderer
	protected virtual void OnNoRenderer(Transform node, string prefix, string suffix)
	{
		Logger.LogWithContext("Importer", "'" + node.name + "': Deactivating renderer", node);

		// The renderer stays on the object, only disabled, unlike KR, which removes it.
		if (node.gameObject.renderer != null)
		{
			node.gameObject.renderer.enabled = false;
		}
	}

	// Kick renderer
	protected virtual void OnKickRenderer(Transform node, string prefix, string suffix)
	{
		Logger.LogWithContext("Importer", "'" + node.name + "': Kicking renderer", node);

		if (node.gameObject.renderer != null)
		{
			// The renderer is removed at once, during import.
			DestroyImmediate(node.gameObject.renderer);
		}
	}

	// Dont cast shadows
	protected virtual void OnDontCastShadows(Transform node, string prefix, string suffix)
	{
		Logger.LogWithContext("Importer", "'" + node.name + "': Deactivating shdow casting", node);

		if (node.gameObject.renderer != null)
		{
			node.gameObject.renderer.castShadows = false;
		}
	}

	// Dont receive shadows
	protected virtual void OnDontReceiveShadows(Transform node, string prefix, string suffix)
	{
		Logger.LogWithContext("Importer", "'" + node.name + "': Deactivating shadow receiver", node);

		if (node.gameObject.renderer != null)
		{
			node.gameObject.renderer.receiveShadows = false;
		}
	}

	// AudioSource
	protected virtual void OnAudioSource(Transform node, string prefix, string suffix)
	{
		Logger.LogWithContext("Importer", "'" + node.name + "': Adding AudioSource", node);

		node.gameObject.AddComponent<AudioSource>();
	}

	// Directional light
	protected virtual void OnDirectionalLight(Transform node, string prefix, string suffix)
	{
		// The three light modifiers differ only in the LightType they pass to AddLight.
		AddLight(node, LightType.Directional, prefix, suffix);
	}

	// SpotLight
	protected virtual void OnSpotLight(Transform node, string prefix, string suffix)
	{
		AddLight(node, LightType.Spot, prefix, suffix);
	}

	// PointLight
	protected virtual void OnPointLight(Transform node, string prefix, string suffix)
	{
		AddLight(node, LightType.Point, prefix, suffix);
	}

	// Prefab
	protected virtual void OnPrefab(Transform node, string prefix, string suffix)
	{
		// For example, "PRTree" loads the prefab "Tree".
		string prefabSuffix = suffix.Substring(prefix.Length, suffix.Length - prefix.Length);
		if (node.IsValid(m_ObjectName + "." + node.name))
		{
			Logger.LogWithContext("Importer", "'" + node.name + "': Setting prefab: " + prefabSuffix, node);
			GameObject prefab  = LoadPrefab(prefabSuffix);
			if (prefab != null)
			{
				// The instance is named after the argument and placed under the tagged node, and
				// the node keeps its own components.
				prefab = (GameObject)GameObject.Instantiate(prefab);
				prefab.name = prefabSuffix;

				Scene.SetParent(prefab.transform, node, true);
			}
		}
	}

}
}
