using UnityEngine;
using JalbeVio;

/// <summary>
/// Bends the right foot and right hand toward one shared target. OnAnimatorIK only runs when the
/// Animator layer has its IK pass enabled.
/// </summary>
[RequireComponent (typeof(Animator))]
public class IKCtrl : IxteFen
{
	protected Animator m_AnimatorCtrl;

    #region Public
    public bool m_IKActiveHand; // Active un IK pour les mains
    public bool m_IKActiveLeg; // Active un IK pour les jambes
    /// <summary>
    /// 0 keeps the animated pose and 1 snaps fully to the target. The same weight is used for
    /// position and rotation.
    /// </summary>
    public float m_IKWeight;
	public Transform m_Target; // Cube qui possède le point que l'on veut IK
	#endregion

    #region Methods
    protected override void Start()
	{
		base.Start();
		m_AnimatorCtrl = GetComponent<Animator>();
	}

	protected override void Update()
	{

	}

	void OnAnimatorIK()
	{
		// Stays null until Start, so an IK pass before then does nothing.
		if (m_AnimatorCtrl != null)
		{
			if (m_IKActiveLeg == true)
			{
				// Définit la position et la rotation IK pour la jambe et le pied
				m_AnimatorCtrl.SetIKPositionWeight(AvatarIKGoal.RightFoot,m_IKWeight);
				m_AnimatorCtrl.SetIKRotationWeight(AvatarIKGoal.RightFoot, m_IKWeight);

				if (m_Target != null)
				{
					// Position et Rotation du pied IK
					m_AnimatorCtrl.SetIKPosition(AvatarIKGoal.RightFoot, m_Target.position);
					m_AnimatorCtrl.SetIKRotation(AvatarIKGoal.RightFoot, m_Target.rotation);
				}
			}
			else
			{
				// Si l'IK n'est pas actif, réinitialise la position des jambes et des pieds à ceux de l'animation
				m_AnimatorCtrl.SetIKPositionWeight(AvatarIKGoal.RightFoot, 0);
				m_AnimatorCtrl.SetIKRotationWeight(AvatarIKGoal.RightFoot, 0);
			}

			if(m_IKActiveHand == true)
			{
				// Définit la position et la rotation IK pour la main droite
			    m_AnimatorCtrl.SetIKPositionWeight(AvatarIKGoal.RightHand,m_IKWeight);
			    m_AnimatorCtrl.SetIKRotationWeight(AvatarIKGoal.RightHand, m_IKWeight);

			    if(m_Target != null)
			    {
				    // Position et Rotation de la main IK
				    m_AnimatorCtrl.SetIKPosition(AvatarIKGoal.RightHand, m_Target.position);
				    m_AnimatorCtrl.SetIKRotation(AvatarIKGoal.RightHand, m_Target.rotation);
			    }
			}
			else
			{
				// Si l'IK n'est pas actif, réinitialise la position de la main a celle de l'animation
				m_AnimatorCtrl.SetIKPositionWeight(AvatarIKGoal.RightHand, 0);
				m_AnimatorCtrl.SetIKRotationWeight(AvatarIKGoal.RightHand, 0);
			}
		}
	}
	#endregion
}
