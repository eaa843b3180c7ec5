/*
 * Adds debug visuals to an avatar's behaviour by wrapping the base decorator. The constructor
 * builds marker spheres and line renderers, and every marker except the ball sphere starts hidden.
 * Move and PrepareShoot first forward to the base behaviour and then reposition the markers, but
 * only while the matching flag in m_DebugStates is set. DebugAvatar is the only path that sets
 * those flags and shows or hides the marker groups. PrepareShoot keeps the incoming angle in
 * m_ShootTargetDelta and then draws the shot cone from the opponent goal's geometry, the avatar's
 * stats and the gauge value.
 */
namespace Foosball.Avatar
{
    using UnityEngine;
    using JalbeVio;
    using JalbeVio.Asset;
    using JalbeVio.DecoratableBehaviour;

    using Foosball.Field;

    using static MelvoNia.Constants.Game;
    using MelvoNia.Constants.Debug;

    public class AvatarDecoratorDebug : AAvatarDecoratorBase<AvatarDecoratorDebug>
    {
        /* PRIVATE */
        private bool[] m_DebugStates;

        /// <summary>
        /// Green sphere placed one unit along the avatar's forward axis while Move debugging is on.
        /// </summary>
        private GameObject m_CurrentOrient;
        /// <summary>
        /// Red sphere placed one unit along the requested move direction, so the gap between the
        /// two spheres shows the turn still to be made.
        /// </summary>
        private GameObject m_TargetOrient;

        /// <summary>
        /// Cyan sphere attached under the avatar's ball node. It is never deactivated.
        /// </summary>
        private GameObject m_DebugBallDummy;

        /* Shoot */
        private float m_ShootTargetDelta;

        private GameObject m_ShootCone;
        private GameObject m_ShootMaxCone;
        private GameObject m_ShootTarget;
        private GameObject m_ShootLineTarget;

        private GameObject m_ShootOutPostLeft;
        private GameObject m_ShootOutPostRight;
        private GameObject m_ShootOutPostTop;

        /// <summary>
        /// Once cleared in DrawDebugPrepareShoot, nothing in this class sets it back, so every
        /// later call takes the forward-line branch.
        /// </summary>
        private bool m_CanShootInTarget = true;

        /* CONSTRUCTOR */
        public AvatarDecoratorDebug(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent)
            : base(internalComponent)
        {
            // All three debug flags start off, matching the hidden markers created below.
            m_DebugStates = new bool[3];
            for (int i = 0; i < 3; i++)
            {
                m_DebugStates[i] = false;
            }

            /* Global Debug Dummy */
            GameObject debugDummy = new GameObject("DebugDummy");
            // Shared parent at the avatar's origin, so the markers stay grouped under the avatar
            // in the hierarchy.
            debugDummy.transform.parent = Avatar.transform;
            debugDummy.transform.localPosition = Vector3.zero;
            debugDummy.transform.localRotation = new Quaternion();
            debugDummy.transform.localScale = new Vector3(1f, 1f, 1f);

            /* Ball Dummy */
            m_DebugBallDummy = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            m_DebugBallDummy.name = "Ball Dummy";
            // Parenting under the ball node makes this sphere follow that node, and zeroing its
            // local position afterwards puts it exactly on the node.
            m_DebugBallDummy.transform.parent = Finder.FindTransform(Avatar.Transform, "Ball_Node_Rotate", false);
            // Colliders are disabled on every primitive marker so the markers cannot collide with
            // the ball or the players.
            m_DebugBallDummy.collider.enabled = false;
            m_DebugBallDummy.transform.localPosition = Vector3.zero;
            m_DebugBallDummy.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
            m_DebugBallDummy.renderer.material.color = Color.cyan;


            /* Run */
            m_CurrentOrient = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            m_CurrentOrient.collider.enabled = false;
            m_CurrentOrient.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
            m_CurrentOrient.renderer.material.color = Color.green;
            m_CurrentOrient.name = "Current Orient";
            m_CurrentOrient.transform.parent = debugDummy.transform;
            m_CurrentOrient.SetActive(false);

            m_TargetOrient = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            m_TargetOrient.collider.enabled = false;
            m_TargetOrient.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
            m_TargetOrient.renderer.material.color = Color.red;
            m_TargetOrient.name = "Target Orient";
            m_TargetOrient.transform.parent = debugDummy.transform;
            m_TargetOrient.SetActive(false);

            /* Shoot */
            m_ShootTarget = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            m_ShootTarget.collider.enabled = false;
            m_ShootTarget.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
            m_ShootTarget.renderer.material.color = Color.magenta;
            m_ShootTarget.name = "Shoot Target";
            m_ShootTarget.transform.parent = debugDummy.transform;
            m_ShootTarget.SetActive(false);

            string debugConeMat = "Graphics/Materials/Debug/ShootConeDebug";

            // Drawn as a two-point line from the avatar to the target sphere, or along the
            // avatar's forward axis when a goal shot is not possible.
            m_ShootLineTarget = new GameObject("Shoot Line Target");

            LineRenderer lr = m_ShootLineTarget.AddComponent<LineRenderer>();
            m_ShootLineTarget.transform.parent = debugDummy.transform;
            m_ShootLineTarget.SetActive(false);
            lr.material = AssetManager.Instance.InstantiateResource<Material>(debugConeMat);
            lr.material.color = Color.magenta;
           
            // Inner cone, spanning the angular spread left by the avatar's attack stat.
            m_ShootCone = new GameObject("Shoot Cone");
            LineRenderer cone = m_ShootCone.AddComponent<LineRenderer>();
            m_ShootCone.transform.parent = debugDummy.transform;
            m_ShootCone.SetActive(false);
            cone.material = AssetManager.Instance.InstantiateResource<Material>(debugConeMat);
     
            // Outer cone, reaching out to the widened out-posts computed in DrawDebugPrepareShoot.
            m_ShootMaxCone = new GameObject("Shoot MaxCone");
            LineRenderer maxCone = m_ShootMaxCone.AddComponent<LineRenderer>();
            m_ShootMaxCone.transform.parent = debugDummy.transform;
            m_ShootMaxCone.SetActive(false);
            maxCone.material = AssetManager.Instance.InstantiateResource<Material>(debugConeMat);
            maxCone.material.color = Color.red;
                  
            // The three out-post spheres mark the outer cone's left, right and top end points.
            m_ShootOutPostLeft = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            m_ShootOutPostLeft.collider.enabled = false;
            m_ShootOutPostLeft.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
            m_ShootOutPostLeft.renderer.material.color = Color.cyan;
            m_ShootOutPostLeft.name = "Shoot Left OutPost";
            m_ShootOutPostLeft.transform.parent = debugDummy.transform;
            m_ShootOutPostLeft.SetActive(false);

            m_ShootOutPostRight = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            m_ShootOutPostRight.collider.enabled = false;
            m_ShootOutPostRight.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
            m_ShootOutPostRight.renderer.material.color = Color.cyan;
            m_ShootOutPostRight.name = "Shoot Right OutPost";
            m_ShootOutPostRight.transform.parent = debugDummy.transform;
            m_ShootOutPostRight.SetActive(false);

            m_ShootOutPostTop = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            m_ShootOutPostTop.collider.enabled = false;
            m_ShootOutPostTop.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
            m_ShootOutPostTop.renderer.material.color = Color.cyan;
            m_ShootOutPostTop.name = "Shoot Top OutPost";
            m_ShootOutPostTop.transform.parent = debugDummy.transform;
            m_ShootOutPostTop.SetActive(false);
        }

        /* PUBLIC */
        public override void Move(Vector3 direction, EMoveType moveType)
        {
            base.Move(direction, moveType);

            if (m_DebugStates[0])
            {
                // Markers are only moved while flag 0 is set, but base.Move above always runs.
                m_CurrentOrient.transform.position = Avatar.Position + Avatar.Forward;
                m_TargetOrient.transform.position = Avatar.Position + direction.NormalizedSafe();
            }
        }

        /// <summary>
        /// Stores the incoming angle as the current aim offset and draws with recompute false, so
        /// the zero shootDirection passed here is not read.
        /// </summary>
        public override void PrepareShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
        {
            base.PrepareShoot(angleBetweenDirAndGoalCenter, gaugePercent);

            m_ShootTargetDelta = angleBetweenDirAndGoalCenter;

            DrawDebugPrepareShoot(Vector3.zero, gaugePercent, false);
        }

        /// <summary>
        /// Draws nothing unless flag 1 is on. When the avatar faces the opponent goal it builds
        /// both cones and the target marker; otherwise it draws only a forward line.
        /// </summary>
        private void DrawDebugPrepareShoot(Vector3 shootDirection, float gaugePercent, bool recompute)
        {
            if (m_DebugStates[1])
            {
                if (CanShootInGoal() && m_CanShootInTarget)
                {
                    GoalFB opponent = Avatar.Team.OpponentGoal;
                    GoalFB own = Avatar.Team.OwnGoal;

                    // The floor of 0.1 keeps the divisions below finite when Attack is zero or
                    // negative.
                    float shootPower = Mathf.Max(0.1f, Avatar.Stats.Attack);

                    // Positions are flattened to y = 0, so the cones lie on the ground and height
                    // comes only from maxAngularMovY.
                    Vector3 avatarPos = new Vector3(Avatar.Position.x, 0f, Avatar.Position.z);
                    Vector3 targetPos = new Vector3(opponent.Position.x, 0f, opponent.Position.z);
                    Vector3 leftPost = new Vector3(opponent.LeftPost.x, 0f, opponent.LeftPost.z);
                    Vector3 rightPost = new Vector3(opponent.RightPost.x, 0f, opponent.RightPost.z);

                    Vector3 targetTopPost = new Vector3(targetPos.x, opponent.TopPost.y, targetPos.z);
                    // Example: a top post at height 2 with Attack 0.05 is floored to power 0.1,
                    // which gives a maximum height of 20.
                    float maxAngularMovY = opponent.TopPost.y / shootPower;

                    // The direction runs from the own goal to the opponent goal, not from the
                    // avatar, so the sideways axis below depends only on field orientation.
                    Vector3 avatarShootDir = new Vector3(opponent.Position.x, 0f, opponent.Position.z) - new Vector3(own.Position.x, 0f, own.Position.z);
                    avatarShootDir = avatarShootDir.NormalizedSafe();

                    Vector3 cross = Vector3.Cross(avatarShootDir, Vector3.up).NormalizedSafe();
                    Vector3 crossR = -cross;

                    // Each post is pushed outward by three quarters of the field length, on
                    // opposite sides along the sideways axis.
                    Vector3 goalLeftOutPost = leftPost + opponent.Field.Length * 0.75f * cross;
                    Vector3 goalRightOutPost = rightPost + opponent.Field.Length * 0.75f * crossR;
                    Vector3 goalTopOutPost = new Vector3(targetTopPost.x, targetTopPost.y, targetTopPost.z);

                    m_ShootOutPostLeft.transform.position = goalLeftOutPost;
                    m_ShootOutPostRight.transform.position = goalRightOutPost;
                    m_ShootOutPostTop.transform.position = goalTopOutPost;

                    Vector3 goalLeftOutPostProj = new Vector3(goalLeftOutPost.x, 0f, goalLeftOutPost.z);
                    Vector3 goalRightOutPostProj = new Vector3(goalRightOutPost.x, 0f, goalRightOutPost.z);

                    Vector3 shootDir_Max_LeftTarget = (leftPost - avatarPos);
                    Vector3 shootDir_Max_RightTarget = (rightPost - avatarPos);
                    Vector3 shoopDir_Max_TopTarget = (targetTopPost - avatarPos);

                    Vector3 shootDir_LeftOutPerimeter = (goalLeftOutPostProj - avatarPos);
                    Vector3 shootDir_RightOutPerimeter = (goalRightOutPostProj - avatarPos);
                    Vector3 shootDir_BottomOutPerimeter = (goalTopOutPost - avatarPos);

                    Vector3 shootCenterTarget = (targetPos - avatarPos);
                    Vector3 shootDir_TargetComputed = shootCenterTarget;

                    // This is the angle in degrees between the directions to the two posts.
                    // Example: a 30° gap with power 2 gives an angular spread of 15°, so the cone
                    // edges sit 7.5° either side of the goal centre.
                    float shootSpreadAngle = Mathf.Acos(Vector3.Dot((shootDir_Max_LeftTarget.NormalizedSafe()), (shootDir_Max_RightTarget.NormalizedSafe()))) * Mathf.Rad2Deg;
                    float shootSpreadAngularMov = shootSpreadAngle / shootPower;
                    // This is the per-frame limit on how far the aim may shift, scaled by frame
                    // time, the inverse of Accuracy and half the angular spread.
                    float shootDeltaClamp = Time.deltaTime * (1 / Avatar.Stats.Accuracy) * (shootSpreadAngularMov * 0.5f);
                    // Eases the gauge into a height factor: a gauge of 0 gives 0, 0.5 gives 0.375
                    // and 1 gives 1.
                    float spreadDirZ = (gaugePercent * gaugePercent + gaugePercent) * 0.5f;

                    // The edges are rebuilt by rotating the goal-centre direction about the
                    // vertical axis, which replaces the post directions computed above.
                    shootDir_Max_LeftTarget = Quaternion.AngleAxis(shootSpreadAngularMov * 0.5f, Vector3.up) * shootCenterTarget;
                    shootDir_Max_RightTarget = Quaternion.AngleAxis(-shootSpreadAngularMov * 0.5f, Vector3.up) * shootCenterTarget;
                    shoopDir_Max_TopTarget.y = maxAngularMovY;

                    if (recompute)
                    {
                        m_ShootTargetDelta -= shootDirection.z * cross.z * shootDeltaClamp;
                        // The offset is kept within the inner cone's half-spread.
                        m_ShootTargetDelta = Mathf.Clamp(m_ShootTargetDelta, -shootSpreadAngularMov * 0.5f, shootSpreadAngularMov * 0.5f);
                    }

                    shootDir_TargetComputed = Quaternion.AngleAxis(m_ShootTargetDelta, Vector3.up) * shootCenterTarget;
                    // The shot height is the gauge factor times maxAngularMovY, so a full gauge
                    // aims at the top of the inner cone.
                    shootDir_TargetComputed.y = spreadDirZ * maxAngularMovY;

                    m_ShootTarget.transform.position = avatarPos + shootDir_TargetComputed;

                    LineRenderer shootCone = m_ShootCone.GetComponent<LineRenderer>();
                    shootCone.SetWidth(0.3f, 0.3f);
                    // Five vertices form one polyline with three spokes: to the left edge, back to
                    // the avatar, to the right edge, back again, then to the top.
                    shootCone.SetVertexCount(5);
                    shootCone.SetPosition(0, avatarPos + shootDir_Max_LeftTarget);
                    shootCone.SetPosition(1, avatarPos);
                    shootCone.SetPosition(2, avatarPos + shootDir_Max_RightTarget);
                    shootCone.SetPosition(3, avatarPos);
                    shootCone.SetPosition(4, avatarPos + shoopDir_Max_TopTarget);
                    shootCone.SetColors(Color.blue, Color.blue);

                    LineRenderer shootMaxCone = m_ShootMaxCone.GetComponent<LineRenderer>();
                    shootMaxCone.SetWidth(0.3f, 0.3f);
                    shootMaxCone.SetVertexCount(5);
                    // This uses the same spoke layout, but to the flattened left and right
                    // out-posts and to the raised top out-post.
                    shootMaxCone.SetPosition(0, avatarPos + shootDir_LeftOutPerimeter);
                    shootMaxCone.SetPosition(1, avatarPos);
                    shootMaxCone.SetPosition(2, avatarPos + shootDir_RightOutPerimeter);
                    shootMaxCone.SetPosition(3, avatarPos);
                    shootMaxCone.SetPosition(4, avatarPos + shootDir_BottomOutPerimeter);
                    shootMaxCone.SetColors(Color.red, Color.red);

                    LineRenderer lr = m_ShootLineTarget.GetComponent<LineRenderer>();
                    lr.SetWidth(0.3f, 0.3f);
                    lr.SetVertexCount(2);
                    lr.SetPosition(0, avatarPos);
                    lr.SetPosition(1, m_ShootTarget.transform.position);
                    lr.SetColors(Color.magenta, Color.magenta);
                }
                else
                {
                    // Cleared here, so the cone branch stays skipped afterwards even if the avatar
                    // turns back toward the goal.
                    m_CanShootInTarget = false;

                    Vector3 avatarPos0 = new Vector3(Avatar.Position.x, 0f, Avatar.Position.z);

                    LineRenderer lr = m_ShootLineTarget.GetComponent<LineRenderer>();
                    lr.SetWidth(0.3f, 0.3f);
                    lr.SetVertexCount(2);
                    lr.SetPosition(0, avatarPos0);
                    // This is a fixed 10-unit line along the avatar's forward axis, starting at
                    // its flattened position.
                    lr.SetPosition(1, avatarPos0 + Avatar.Forward * 10f);
                    lr.SetColors(Color.magenta, Color.magenta);
                }
            }
        }

        public override void PreparePass(IAvatar passDestination, float gaugePercent, bool center)
        {
            // Only forwards to the base behaviour and adds no pass visuals.
            base.PreparePass(passDestination, gaugePercent, center);
        }

        public override void DebugAvatar(EAvatarCapacity debug, bool active)
        {
            // The base handling runs first; the switch then updates only this decorator's markers.
            base.DebugAvatar(debug, active);

            switch (debug)
            {
                case EAvatarCapacity.Move:
                    // PreparePass always passes false, so its markers are only ever switched off.
                    DebugRun(active);
                    break;

                case EAvatarCapacity.PrepareShoot:
                    DebugPrepareShoot(active);
                    break;

                case EAvatarCapacity.PreparePass:
                    DebugPreparePass(false);
                    break;

                default:
                    // Unhandled capabilities are logged rather than thrown, so the call still
                    // succeeds.
                    Logger.Log("FoosballAvatar", "Capacity debug not implemented. " + debug.ToString());
                    break;
            }
        }

        /* PRIVATE */
        private bool CanShootInGoal()
        {
            // The avatar's height is included here, unlike the flattened vectors used for drawing.
            Vector3 avatarShootDir = Avatar.Team.OpponentGoal.Position - Avatar.Position;
            float angle = Vector3.Dot(Avatar.Forward.NormalizedSafe(), avatarShootDir.NormalizedSafe());
            // A positive dot product means the forward axis is less than 90° from the direction to
            // the opponent goal centre. Exactly 90° counts as unable to shoot.
            if (angle > 0f)
            {
                return true;
            }

            return false;
        }

        #region DebugCapacity

        private void DebugRun(bool active)
        {

            // Visibility changes only when the flag changes, so repeating the same request does
            // nothing.
            if (active && !m_DebugStates[0] )
            {
                m_CurrentOrient.SetActive(true);
                m_TargetOrient.SetActive(true);
            }
            else if (!active && m_DebugStates[0])
            {
                m_CurrentOrient.SetActive(false);
                m_TargetOrient.SetActive(false);
            }

            m_DebugStates[0] = active;
        }

        private void DebugPrepareShoot(bool active)
        {
            // Shows or hides all seven prepare-shoot markers together. The line positions are set
            // only by DrawDebugPrepareShoot.
            if (active && !m_DebugStates[1])
            {
                m_ShootTarget.SetActive(true);
                m_ShootLineTarget.SetActive(true);
                m_ShootCone.SetActive(true);
                m_ShootMaxCone.SetActive(true);
                m_ShootOutPostLeft.SetActive(true);
                m_ShootOutPostRight.SetActive(true);
                m_ShootOutPostTop.SetActive(true);
            }
            else if (!active && m_DebugStates[1])
            {
                m_ShootTarget.SetActive(false);
                m_ShootLineTarget.SetActive(false);
                m_ShootCone.SetActive(false);
                m_ShootMaxCone.SetActive(false);
                m_ShootOutPostLeft.SetActive(false);
                m_ShootOutPostRight.SetActive(false);
                m_ShootOutPostTop.SetActive(false);
            }

            m_DebugStates[1] = active;
        }

        private void DebugPreparePass(bool active)
        {
        }

        #endregion


        #region Builder

        /// <summary>
        /// The private constructor leaves instance creation to the generic base Builder.
        /// </summary>
        public new class Builder : AAvatarDecoratorBase<AvatarDecoratorDebug>.Builder<AvatarDecoratorDebug.Builder>
        {
            private Builder()
            {
            }

            public override AAvatarDecoratorBase<AvatarDecoratorDebug> Build(IAvatarComponent component)
            {
                // If the component does not implement this interface, the `as` cast yields null
                // and null is passed to the constructor.
                return new AvatarDecoratorDebug(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
            }
        }

        #endregion
    }
}
