/*
 * Abstract base for per-avatar AI agents. It hands the avatar and data table to the shared agent
 * base and reuses its Enable property as is.
 */
namespace MelvoNia.Ai {
    public abstract class AAiAvatar<AvatarInterface> : Sports.Ai.AiAgent<AvatarInterface> where AvatarInterface : Sports.Avatar.IAvatar {
        public AAiAvatar(AvatarInterface avatar, Sports.ADataTable dataTable) : base(avatar, dataTable) {
        }

        public override bool Enable {
            get { return base.Enable; }
            set { base.Enable = value; }
        }
    }
}
