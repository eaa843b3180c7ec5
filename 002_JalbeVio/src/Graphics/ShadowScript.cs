using System;
using UnityEngine;
using JalbeVio.Replay;

namespace JalbeVio.Graphics
{
	/// <summary>
	/// This script must be placed on a plane above the ground that will represent the dynamic shadow.
	/// Its parent is this plane, with same rotation and offset by -0.05f up to avoid ZFight and avoid to 
	/// move it more in terms of positionXZ, without changing rotation and scale.
	/// 
	/// List of features:
	///		- Follow a tracked transform
	///		- Scale/Alpha affectation with a defined min and max height (shadow becomes bigger while its tracked transform go up and vice versa).
	///		- Positionning on XZ axes following transform tracked position or forward axis.
	///		- Positionning on Y axis aiming to the object under the tracked transform with a raycast.
	///		- Optional Y deformation used for ragdoll characters.
	/// </summary>
	public class ShadowScript : IxteFen
	{
		// About the position of the shadow, we set it to this Y coordinate
		private const float c_DefaultPosY = 0.10f;

		// Offset added to the position after raycast to avoid Z-Fight
		private const float c_RaycastPosYDecal = 0.06f;
		
		// Limit used to affect scale and alpha
		private const float c_MaxHeight = 10.0f;
		
		// Limit used to affect scale and alpha
		private const float c_MinHeight = 2.0f;

		// Min alpha
		private const float c_MinAlpha = 0.0f;
		
		// Max scale
		private const float c_MaxScale = 1.5f;
		
		// If tracked transform is under this position, the shadow is disabled
		private const float c_MinTrackedPosY = -0.01f;
		
		// Delta coef used to affect the scale on xz axes in order to simulate a deformation (used for ragdoll only)
		private const float c_MinDeltaBoundsForDeform = 0.1f;
		
		// When a character has its hips up, tilt shadow is cut in two and instead of using middle position yet, it doesn't seem very beautiful
		// So we use vertical alignement up to a certain dotProduct behaviour
		private const float c_MinDotToManageRelativeBottomPos = 0.5f;


		private const float c_RagdollShadowWidth = 0.3f;


		// Used for regulation on deformation, allowing to choose how much over the xz bounds to deform.
		private const float c_DeformationCoef = 0.5f;


		// Static shared material
		private static Material s_CommonMaterial = null;

		// Instanciated material, stored to avoid memory allocation 
		private Material m_InstanciatedMaterial = null;

		// Alpha modification
		private float m_GlobalAlpha = 1.0f;

		// Shadow is active depending on ragdoll state
		private bool m_IsActive = true;

		// Save previous position (use the transform's parent) = the place where the shadow is located
		private Vector3 m_PreviousShadowPos = Vector3.zero;

		// ModifyUV script, use to change the shadow MainTexture
		private ModifyUV m_ModifyUV = null;

		// Tracked part of the GameObject used as the center of the shadow (optional, used if sync position XZ is activated)
		[SerializeField]
		protected Transform m_TrackedTrans = null;

		// Optional :Used for deformation with ragdoll only
		[SerializeField]
		private Transform m_Middle = null;

		// Optional :Used for deformation with ragdoll only - should be the top of the character
		[SerializeField]
		private Transform m_Top = null;
		
		// Optional :Used for deformation with ragdoll only - should be the bottom of the character
		[SerializeField]
		private Transform m_Bottom = null;

		// Save last tracked value, not ask for UnityEditor when shadow stays in a "near" position
		private float m_LastTrackedY = 0.0f;

		// Used to optimize, if the coef is not set here from the inspector, we affect linear transform
		[SerializeField]
		private float m_InitialScaleCoef = 1.0f;

		// If active, the shadow will sync position xz from tracked transform
		[SerializeField]
		private bool m_SyncPositionXZFromTracked = false;

		// If active, the deformation defined will be set
		[SerializeField]
		private EDeformationType m_DeformationType = EDeformationType.None;

		// Saving linear deformation on X axis
		private float m_LinearDeformationXBase = 0.0f;

		// Saving linear deformation on Y axis
		private float m_LinearDeformationZBase = 0.0f;

		// Stored in order to optimize deformation in realtime
		private Mesh m_Mesh = null;

		// Std vertices of the shadow's mesh
		private Vector3[] m_SavedVertices = null;

		// Store the deformation to apply to the mesh
		private Vector3[] m_ModifiedVertices = null;

		// Saved deltaBounds on X axis
		private float m_DefaultDeltaBoundsX = 0.0f;

		// Saved deltaBounds on Z axis
		private float m_DefaultDeltaBoundsZ = 0.0f;

		// If active, the shadow plane follows the forward axis of its tracked transform in local space
		[SerializeField]
		private bool m_FollowTrackedForward = false;
		
		// Scale when origin is the ground (overloaded by ScaleManager in budget) : shadow is scaled only when initialized
		[SerializeField]
		private Vector3 m_InitialScale = Vector3.zero;

		// Saving 1.0f / m_InitialScaleCoef
		private float m_InitialScaleCoefReverse = 0.0f;

		// Layer used by the ground raycast, negative to raycast over all layers
		[SerializeField]
		private int m_RaycastLayer = -1;


		// Flags

		[SerializeField]
		private bool m_UseFixedUpdate = false;

		[SerializeField]
		private bool m_SyncWithRenderer = false;


		#region Item Replay

		[SerializeField]
		private bool m_RecordEventForReplay = true;


		// RecorderManager
		private RecorderManager m_RecorderManager = null;

		// EventRecorderAllShadows
		private EventRecorderShadow m_EventRecorder = null;

		#endregion

		/// <summary>
		/// Start assumes this object has a parent, a renderer, a MeshFilter and a ModifyUV, all of
		/// which it reads without null checks.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			
			// Saving for optimization
			m_InitialScaleCoefReverse = 1.0f / m_InitialScaleCoef;

			// Instanciate common material of the shadows
			if (s_CommonMaterial == null)
			{
				// The first shadow to start takes its material as the shared one for every
				// ShadowScript. Later shadows keep that material even if theirs differs.
				s_CommonMaterial = renderer.sharedMaterial;
				
				// This writes to the shared asset, so every shadow using it starts out opaque
				// white.
				s_CommonMaterial.color = Color.white;
			}
			
			// This per-instance copy is only put on the renderer when alpha is below 1, so fully
			// opaque shadows keep sharing one material.
			m_InstanciatedMaterial = Instantiate(s_CommonMaterial) as Material;

			// Initialize properties about the mesh
			MeshFilter mf = GetComponent<MeshFilter>();
			
			if (mf.IsValid("ShadowScript.MeshFilter"))
			{
				// MeshFilter.mesh returns this renderer's own copy of the mesh, so the vertex
				// edits below never reach the shared asset.
				m_Mesh = mf.mesh;
				// This runs before the vertices are cached, so the saved vertices already include
				// the initial scale. Deformation always starts from these scaled vertices.
				InitializeParentScale(); // To manage budget for example, the shadow should follow object scale global modification
				m_SavedVertices = new Vector3[m_Mesh.vertexCount];
				m_ModifiedVertices = new Vector3[m_Mesh.vertexCount];

				// Copy vertices into cached data to use them for deformation later
				m_Mesh.vertices.CopyTo(/*in*/m_SavedVertices, 0);
			}

			// Initialize ModifyUV
			m_ModifyUV = gameObject.GetComponent<ModifyUV>();
			m_ModifyUV.IsValid("ShadowScript.ModifyUV");


			#region Replay

			// Without a RecorderManager, no recorder is created and DisplayShadow records nothing.
			m_RecorderManager = Singleton<RecorderManager>.Instance;
			
			if (m_RecorderManager != null)
			{
				m_EventRecorder = new EventRecorderShadow(this, m_RecorderManager, Singleton<ReplayManager>.Instance);

				if (m_RecordEventForReplay)
				{
					m_RecorderManager.Add(m_EventRecorder);
					// Records the initial visible state so a replay starts with the shadow shown.
					m_RecorderManager.DoManualRecord(m_EventRecorder, true);
				}
			}
			
			#endregion
		}

		protected override void FixedUpdate()
		{
			base.FixedUpdate();

			// Exactly one of FixedUpdate and LateUpdate drives the shadow, chosen by this flag.
			// ChangeTransformToTrack can switch it at runtime.
			if (m_UseFixedUpdate)
			{
				UpdateShadow();
			}
		}

		protected override void LateUpdate()
		{
			base.LateUpdate();

			if (!m_UseFixedUpdate)
			{
				UpdateShadow();
			}
		}

		#region Properties

		public Transform TrackedTranform
		{
			get { return m_TrackedTrans; }
		}

		public Transform Bottom
		{
			get { return m_Bottom; }
		}

		public Transform Top
		{
			get { return m_Top; }
		}

		public Transform Middle
		{
			get { return m_Middle; }
		}

		public float GlobalAlpha
		{
			get { return m_GlobalAlpha; }
			set
			{
				// Near-equal values are ignored. Any real change forces a refresh that skips the
				// 0.05 height threshold.
				if (m_GlobalAlpha.MoreOrLessEquals(value))
				{
					return;
				}

				m_GlobalAlpha = value;
				UpdateShadowScaleAlpha(true); // Force update
			}
		}

		public bool FollowTrackedForward
		{
			get { return m_FollowTrackedForward; }
		}

		public bool UseFixedUpdate
		{
			get { return m_UseFixedUpdate; }
		}

		public Vector3 InitialScale
		{
			get { return m_InitialScale; }
		}

		public bool RecordEventForReplay
		{
			get { return m_RecordEventForReplay; }
			set
			{
				m_RecordEventForReplay = value;
			}
		}
		#endregion

		#region Modifiers

		public void SetParentScale(Vector3 scale)
		{
			m_InitialScale = scale;
			
			// The transform is only rescaled in play mode, but the coefficients below are always
			// updated.
			if (Application.isPlaying)
			{
				// Scaling mesh
				MeshScaler.ScaleMesh(transform, scale);
			}

			// Only X is used as the coefficient, which assumes a uniform scale. An X of 0 makes
			// the reverse infinite.
			m_InitialScaleCoef = scale.x;
			m_InitialScaleCoefReverse = 1.0f / m_InitialScaleCoef;
		}

		public void SetShadowOffsetPositionXZ(Vector2 offset)
		{
			SetShadowOffsetPosition(new Vector3(offset.x, 0.0f, offset.y));
		}

		public void SetShadowOffsetPosition(Vector3 offset)
		{
			transform.localPosition = offset;
		}

		#endregion

		#region Checkers

		/// <summary>
		/// Check if the tracked position y is not negative.
		/// </summary>
		/// <returns><c>true</c>, if tracked position y was checked, <c>false</c> otherwise.</returns>
		private bool CheckTrackedPosY()
		{
			// When a bottom transform is set, it decides visibility instead of the tracked
			// transform. A value of exactly 0 is still above the -0.01 limit, so it stays visible.
			if (m_Bottom != null)
			{
				return m_Bottom.position.y > c_MinTrackedPosY;
			}

			return m_TrackedTrans.position.y > c_MinTrackedPosY;
		}

		#endregion checkers

		#region Initializers

		public void InitializeShadow(Transform trackedTrans, Vector3 initialScale, bool followTrackedForward, int raycastLayer, bool useFixedUpdate)
		{
			InitializeShadow(trackedTrans, initialScale, followTrackedForward, raycastLayer, useFixedUpdate, 0.0f, null);
		}

		public void InitializeShadow(Transform trackedTrans, Vector3 initialScale, bool followTrackedForward, int raycastLayer, bool useFixedUpdate, string shadowTexName)
		{
			InitializeShadow(trackedTrans, initialScale, followTrackedForward, raycastLayer, useFixedUpdate, 0.0f, shadowTexName);
		}

		public void InitializeShadow(Transform trackedTrans, Vector3 initialScale, bool followTrackedForward, int raycastLayer, bool useFixedUpdate, float offsetY)
		{
			InitializeShadow(trackedTrans, initialScale, followTrackedForward, raycastLayer, useFixedUpdate, offsetY, null);
		}

		public void InitializeShadow(Transform trackedTrans, Vector3 initialScale, bool followTrackedForward, int raycastLayer, bool useFixedUpdate, float offsetY, string shadowTexName)
		{
			// Tracking is set first and the layer second, because AdjustShadowPosition reads both.
			// The scale comes last.
			ChangeTransformToTrack(trackedTrans, followTrackedForward, useFixedUpdate);

			m_RaycastLayer = raycastLayer;

			if (!string.IsNullOrEmpty(shadowTexName))
			{
				SetShadowTexName(shadowTexName);
			}
			
			// With no tracked transform, the shadow is not placed here.
			if (trackedTrans != null)
			{
				AdjustShadowPosition(true, offsetY);
			}
			
			SetParentScale(initialScale);
		}

		public void SetDeformationTransforms(Transform tracked, Transform top, Transform bottom, EDeformationType deformation, bool followTrackedForward, bool useFixedUpdate)
		{
			SetDeformationTransforms(tracked, top, bottom, null, deformation, followTrackedForward, useFixedUpdate);
		}

		public void SetDeformationTransforms(Transform tracked, Transform top, Transform bottom, Transform middle, EDeformationType deformation, bool followTrackedForward, bool useFixedUpdate)
		{
			ChangeTransformToTrack(tracked, followTrackedForward, useFixedUpdate);
			
			m_Top = top;
			m_Bottom = bottom;
			m_Middle = middle;
			
			// Both top and bottom must be valid. Otherwise deformation is turned off and the new
			// tracked transform stays in place.
			if (!m_Top.IsValid("ShadowScript.Deformation.Top", false) || !m_Bottom.IsValid("ShadowScript.Deformation.Bottom", false))
			{
				// If not valid, we deactivate the deformation required (the shadow should not be invalid here! however with bomber, it's possible due to bomber's behaviour)
				Logger.Log("Error", string.Format("You attempt to configure {0} with invalid transforms: deformation deactivated!", transform.parent.name));
				m_DeformationType = EDeformationType.None;
				return;
			}

			m_DeformationType = deformation;

			// Deformation properties, useful for linear behaviour
			if (m_DeformationType == EDeformationType.Linear || m_DeformationType == EDeformationType.ReverseLinear)
			{
				// These base distances are taken when the transforms are set. Linear deformation
				// then measures change from this pose, not from zero.
				m_LinearDeformationXBase = Mathf.Abs(m_Top.position.x - m_Bottom.position.x);
				m_LinearDeformationZBase = Mathf.Abs(m_Top.position.z - m_Bottom.position.z);
			}

			// Reset the shadow to avoid bugs
			if (m_Mesh != null)
			{
				// Puts back the undeformed vertices so a deformation left from an earlier setup
				// does not linger.
				m_Mesh.vertices = m_SavedVertices;
			}
		}

		public void ChangeTransformToTrack(Transform trackedTrans, bool followTrackedForward, bool useFixedUpdate)
		{
			m_FollowTrackedForward = followTrackedForward;
			m_UseFixedUpdate = useFixedUpdate;

			// The flags above change even when the transform is the same or null. The reset below
			// only runs for a new transform.
			if (trackedTrans == m_TrackedTrans || trackedTrans == null)
			{
				return;
			}

			m_TrackedTrans = trackedTrans;
			// When the shadow is a child of the tracked transform, the hierarchy already moves it,
			// so XZ is not copied.
			m_SyncPositionXZFromTracked = !transform.IsChildOf(trackedTrans);
			m_SyncWithRenderer = trackedTrans.renderer != null;
			// -1 is far from most heights, so the next UpdateShadowScaleAlpha passes the 0.05
			// threshold and refreshes scale and alpha.
			m_LastTrackedY = -1.0f;
			// Clears any earlier DisplayShadow(false), so updates run again.
			m_IsActive = true;

			Logger.Log("Shadow", string.Format("{0} tracks now {1}", transform.parent.name, trackedTrans.name));
		}
		#endregion initializers

		#region Setters

		public void AdjustShadowPosition(bool useRaycastPos, float offsetY)
		{
			//-- Declare.
			Vector3 shadowPos = Vector3.zero;

			//-- Processing.

			// Manage XZ position
			if (m_TrackedTrans.renderer != null)
			{
				// Affect Y position of the shadow
				shadowPos = m_TrackedTrans.renderer.bounds.center;
			}
			else
			{
				shadowPos = m_TrackedTrans.position;
			}
			
			// If the raycast is off or misses, Y stays at 0.10. The ray then starts at 1.10, so
			// ground above that height is not found.
			shadowPos.y = c_DefaultPosY;
			
			// Manage Y position
			Vector3 hitPos;

			if (useRaycastPos && CheckShadowRaycast(shadowPos, out hitPos))
			{
				// Use raycast position, so use its Y
				shadowPos = hitPos;
			}

			shadowPos.y += offsetY;
			transform.parent.position = shadowPos; // Only move the shadow of its parent to avoid hierachy issue

			//-- Save to avoid the shadow positionning at first frame when UpdateShadowPosition() occurs.
			m_PreviousShadowPos = shadowPos;
		}

		public void SetAlpha(float alpha)
		{
			// Alpha 1 goes back to the shared material. Any other value goes on the instance,
			// which the renderer then uses.
			bool notOpacyDefault = !alpha.MoreOrLessEquals(1.0f);

			if(notOpacyDefault)
			{
				// It worths to instanciate
				Color c = m_InstanciatedMaterial.color;
				c.a = alpha;
				m_InstanciatedMaterial.color = c;

				renderer.material = m_InstanciatedMaterial;
			}
			else
			{
				// Use the common to optimize memory usage
				renderer.sharedMaterial = s_CommonMaterial;
			}
		}

		public void SetShadowTexName(string shadowTexName)
		{
			// This can be called from InitializeShadow before Start has cached the ModifyUV.
			if ( !m_ModifyUV )
			{
				m_ModifyUV = gameObject.GetComponent<ModifyUV>();
			}

			m_ModifyUV.Name = shadowTexName;
			m_ModifyUV.ModifyUVs();
		}

		public void DisplayShadow(bool b)
		{
			if (m_TrackedTrans == null)
			{
				return;
			}
			else if (renderer == null)
			{
				/// To remove if found, but should not be useful because only tagged GameObjects should have a ShadowScript!
				Logger.LogYellow("Error", string.Format("The shadow of {0} has no renderer, it should not be possible! Show it to Sam!", m_TrackedTrans.name));
				XKDebug.Break("sam");
				return;
			}
			
			Logger.Log("Shadow", string.Format("{0}'s shadow is now enabled: {1}", m_TrackedTrans.name, b.ToString()));
			// With m_IsActive false, UpdateShadow exits early, so the height check cannot turn the
			// renderer back on until this is called with true or the tracked transform changes.
			m_IsActive = renderer.enabled = b;
			
			#region Replay
			
			if (m_RecordEventForReplay && m_RecorderManager != null)
			{
				m_RecorderManager.Add(m_EventRecorder);
				m_RecorderManager.DoManualRecord(m_EventRecorder, b);
			}
			
			#endregion
		}

		/// <summary>
		/// Force the update of shadow position.
		/// </summary>
		public void ForceShadowPositionUpdate()
		{
			// We approve a rotation problem with shadow!
			m_PreviousShadowPos += Vector3.forward * 20.0f;
			// Moving the saved position 20 units forward guarantees an XZ difference, so the
			// ground raycast runs again this frame.
			UpdateShadowPosition(); // Put it back in high position (case of skydancer's shadow loosing its position when it loops)
		}

		#endregion setters

		#region Updaters

		private void InitializeParentScale()
		{
			transform.parent.localScale = Vector3.one;

			// Scaling mesh
			MeshScaler.ScaleMesh(m_Mesh, m_InitialScale);
		}
		
		private void UpdateShadow()
		{
			if (!m_IsActive)
			{
				return;
			}
			
			if (m_TrackedTrans != null)
			{
				//-- Check state first to reduce calls
				renderer.enabled = CheckTrackedPosY();
				
				// A hidden shadow skips scale, position and deformation, so it keeps its last pose
				// until it shows again.
				if (!renderer.enabled)
				{
					return;
				}
				
				UpdateShadowScaleAlpha(false);
				UpdateShadowPosition();
				UpdateShadowDeformation();
			}
		}

		private void UpdateShadowScaleAlpha(bool force)
		{
			float newTrackedY = m_TrackedTrans.position.y;

			// Scale and alpha are only recomputed after the height moves at least 0.05. Smaller
			// moves keep the last values.
			if (force || Mathf.Abs(m_LastTrackedY - newTrackedY) >= 0.05f)
			{
				m_LastTrackedY = newTrackedY;
				
				//-- Implement a Y limit, to avoid bigger shadows
				if (newTrackedY >= c_MaxHeight)
				{
					newTrackedY = c_MaxHeight;
				}
				// Implement a min Y, minimum 2.0 (shadow wouldn't be smaller)
				else if (newTrackedY <= c_MinHeight)
				{
					newTrackedY = c_MinHeight;
				}

				float mu = Matht.GetMu(c_MinHeight, c_MaxHeight, newTrackedY);

				// Affect Alpha with reverse lerp
				float newAlpha = Mathf.Lerp(c_MinAlpha, 1.0f, 1.0f - mu) * m_GlobalAlpha;

				// Affect scale today with lerp
				transform.localScale = Vector3.one * Mathf.Lerp(1.0f, c_MaxScale, mu);

				SetAlpha(newAlpha);
			}
		}

		private void UpdateShadowPosition()
		{
			Vector3 curPos = transform.parent.position;

			// -- Manage XZ position : we approve to use the middle position, to be near of its "colliding forms"
			if (m_SyncPositionXZFromTracked)
			{
				if (m_SyncWithRenderer)
				{
					if (m_TrackedTrans.renderer != null)
					{
						curPos = m_TrackedTrans.renderer.bounds.center;
					}
					else
					{
						// Once the renderer is gone, XZ syncing stays off for good, unless
						// ChangeTransformToTrack picks a new transform.
						m_SyncPositionXZFromTracked = false;
						return;
					}
				}
				else
				{
					curPos = m_TrackedTrans.position;
				}

			//-- Keep original Y coordinate
				curPos.y = transform.parent.position.y;

				///-- Add optional behaviour to implement the shadow forward axis
				if (m_FollowTrackedForward)
				{
					// Easier to compute for orientation with the YZ character coordinate system 
					Vector3 forward = m_TrackedTrans.forward; // This will be used in both cases

					// A negative up.y means the object is upside down, so forward is flipped to
					// keep the shadow's heading.
					if (m_TrackedTrans.up.y < 0.0f) // Animator is mirrored by YZ plan
					{
						forward = -forward;
					}

					Vector3 euler = new Vector3(0.0f, forward.ToDegXZ(), 0.0f);

					// We could set rotation of the parent (or the entire shadow in this case)
					transform.parent.rotation = Quaternion.Euler(euler);
				}
			}

			// Manage Y coordinate only if XZ have changed
			Vector3 shadowDelta = curPos - m_PreviousShadowPos;
			shadowDelta.y = 0.0f;

			// Do not continue if position doesn't undergo modifications
			if (!shadowDelta.x.MoreOrLessEquals(0.0f) || !shadowDelta.z.MoreOrLessEquals(0.0f))
			{
				Vector3 hitPos;

				float newY = 0.0f;

				// Probes half a unit ahead of and behind the movement direction. The higher hit
				// wins, so a shadow crossing a ledge goes onto the upper surface.
				Vector3 decall = shadowDelta.normalized * 0.5f;

				// Side test
				if (CheckShadowRaycast(curPos + decall, out hitPos))
				{
					newY = hitPos.y;
				}
				
				// Back test
				if (CheckShadowRaycast(curPos - decall, out hitPos) && hitPos.y > newY)
				{
					newY = hitPos.y;
				}
				
				// If both probes miss, Y becomes 0.
				curPos.y = newY;
			}
			transform.parent.position = curPos; // Only move the shadow of its parent to avoid hierachy issue
			m_PreviousShadowPos = curPos;
		}

		/// <summary>
		/// By raycast : cost, so worth to get out of per frame operations.
		/// </summary>
		private bool CheckShadowRaycast(Vector3 pos, out Vector3 hitPos)
		{
			// The ray starts 1 unit above pos and points straight down, so surfaces more than 1
			// unit above pos are not hit.
			Ray decalRay = new Ray(pos + Vector3.up, -Vector3.up);
			RaycastHit hitInfo;

			bool hasHit = false;

			if (m_RaycastLayer >= 0)
			{
				// Raycast restricted by layer, maybe a bit more "expensive" but more accurate in some rare cases
				hasHit = UnityEngine.Physics.Raycast(decalRay, out hitInfo, Mathf.Infinity, 1 << m_RaycastLayer);
			}
			else
			{
				// Less "expensive" raycast : raycast over all layers!
				hasHit = UnityEngine.Physics.Raycast(decalRay, out hitInfo);
			}

			if (hasHit)
			{
				hitPos = hitInfo.point;
				// The collider's top replaces the contact point, so the shadow sits on the highest
				// part of that collider.
				hitPos.y = hitInfo.collider.bounds.max.y; // Use top info to be sure it's higher than the ground : behaviour of the shadow over a platform

				if (m_SyncWithRenderer && m_TrackedTrans.renderer != null)
				{
					// PROBLEM : IF IT FALLS FROM A LEVI NEXT TO THE GROUND, 3 SHADOWS CAN BE PRESENT... LET'S CORRECT THIS!
					if (hitPos.y > m_TrackedTrans.renderer.bounds.center.y)
					{
						// Limits the shadow to the tracked renderer's center, so it never ends up
						// above the object it belongs to.
						hitPos.y = m_TrackedTrans.renderer.bounds.center.y;
					}
				}

				// Manage decal affectation s.a. it always over the hitcollider ground: assume that shadow needs this decal to be visible!
				hitPos.y += c_RaycastPosYDecal;
			}
			else 
			{
				// By default, no raycast hit - should be near 0 by inspection tuning, but is only a safety to avoid a ground which doesn't have a collider!
				hitPos = Vector3.zero;
			}

			return hasHit;
		}

		private void UpdateShadowDeformation()
		{
			if (m_DeformationType == EDeformationType.None)
			{
				return;
			}

			float deltaX = 0.0f; // Ragdoll has basic line on XYZ
			float deltaZ = 0.0f;

			Vector3 bottomToTop = m_Top.position - m_Bottom.position;

			// Manage different deformation behaviours here
			if (m_DeformationType == EDeformationType.Ragdoll)
			{
				// If we're in a special case, we manage middle
				float dP = Vector3.Dot(bottomToTop, Vector3.up);
				// A dot product with an unnormalized vector is just its world Y length. So this
				// tests for top being more than 0.5 units above bottom, not an angle. Without a
				// middle transform, both deltas stay 0.
				if (dP > c_MinDotToManageRelativeBottomPos)
				{
					if (m_Middle != null)
					{
						// Common behaviour if we don't need the tricky function ManageBottomToTopDirection
						ManageRelativeBottomPos(/*out*/out deltaX, /*out*/out deltaZ);
					}
				}
				else // Normal mode
				{
					ManageBottomToTopDirection(/*bottomToTop*/ bottomToTop, /*out*/out deltaX, /*out*/out deltaZ);
				}
			}
			else // Linear behaviour
			{
				ManageLinearDeformation(/*bottomToTop*/ bottomToTop, /*out*/out deltaX, /*out*/out deltaZ);
			}

			// Change vertices
			m_SavedVertices.CopyTo(/*in*/m_ModifiedVertices, 0); // Low cost because arrays have the same length, no allocation involved

			if (!deltaX.MoreOrLessEquals(m_DefaultDeltaBoundsX, c_MinDeltaBoundsForDeform)) // Do not deform if change is too low - here we compare deltaX and not m_InitialDeltaBoundsX, beacause the first is deformed, the second is undeformed!
			{
				// This indexing assumes a quad with at least 4 vertices: 0 and 2 on −X, 1 and 3 on
				// +X, 0 and 1 on −Z, 2 and 3 on +Z. With a deltaX of 1.0 over a default of 0, each
				// side moves 0.5, so the width grows by 1.0.
				float halfDelta = (deltaX - m_DefaultDeltaBoundsX) * c_DeformationCoef; // Multiply by c_Coef to reduce deformation, useful because shadow can be oversized otherwise
				m_ModifiedVertices[0].x -= halfDelta;
				m_ModifiedVertices[2].x -= halfDelta;
				
				m_ModifiedVertices[1].x += halfDelta;
				m_ModifiedVertices[3].x += halfDelta;
			}

			if (!deltaZ.MoreOrLessEquals(m_DefaultDeltaBoundsZ, c_MinDeltaBoundsForDeform))
			{
				float halfDelta = (deltaZ - m_DefaultDeltaBoundsZ) * c_DeformationCoef; // Multiply by c_Coef to reduce deformation, useful because shadow can be oversized otherwise
				m_ModifiedVertices[0].z -= halfDelta;
				m_ModifiedVertices[1].z -= halfDelta;

				m_ModifiedVertices[2].z += halfDelta;
				m_ModifiedVertices[3].z += halfDelta;
			}

			m_Mesh.vertices = m_ModifiedVertices;
		}

		private void ManageRelativeBottomPos(out float deltaX, out float deltaZ)
		{
			// Test of a new way to manage deformation, could resolve horizontal ragdolls's issues

			deltaX = 0.0f;
			deltaZ = 0.0f;

			float bottomToZ = m_Middle.InverseTransformPoint(m_Bottom.position).z;
			// This doubles the distance from bottom to middle along middle's local Z, giving the
			// full length when middle lies halfway.
			deltaZ = Mathf.Abs(bottomToZ * 2.0f);
		}

		private void ManageBottomToTopDirection(Vector3 bottomToTop, out float deltaX, out float deltaZ)
		{
			// The x axis is always the same
			deltaX = c_RagdollShadowWidth * m_InitialScaleCoef;

			// Manage optimized sqrmagnitude and reverse scale
			deltaZ = bottomToTop.sqrMagnitude * m_InitialScaleCoefReverse;

			// Look rotation
			Vector3 up = bottomToTop.normalized;
			// Only the horizontal part of the body direction turns the shadow, so it stays flat on
			// the ground.
			up.y = 0.0f;
			transform.rotation = Quaternion.LookRotation(up, Vector3.up);
		}

		private void ManageLinearDeformation(Vector3 bottomToTop, out float deltaX, out float deltaZ)
		{
			// For example, a base of 0.2 and a current |x| of 0.6 give a deformX of 0.4. Getting
			// closer than the base gives a negative value.
			float deformX = Mathf.Abs(bottomToTop.x) - m_LinearDeformationXBase;
			float deformZ = Mathf.Abs(bottomToTop.z) - m_LinearDeformationZBase;

			if (m_DeformationType == EDeformationType.Linear)
			{
				deltaX = deformX;
				deltaZ = deformZ;
			}
			else
			{
				// ReverseLinear swaps the axes, so movement along X widens Z, and the other way
				// round.
				deltaX = deformZ;
				deltaZ = deformX;
			}
		}

		#endregion updaters

		public enum EDeformationType
		{
			None = 0,
			Ragdoll = 1,
			Linear = 2,
			ReverseLinear = 3,
		}

	} // Class ShadowScript
} // Namespace JalbeVio.Graphics
