/*
 * Gives each avatar the IntentionalFoolers dribble decorator, built by a shared singleton builder,
 * and registers the matching IntentionalFoolers special skill for this team.
 */
using UnityEngine;
using JalbeVio;
using Metegol.Avatar;
using static MelvoNia.Constants.Game;


namespace Metegol.Team
{
    public class IntentionalFoulers : Team
    {
        public override void InflateAvatarBehaviour(IAvatar avatar)
        {
            avatar.DecorateBehaviour<AvatarDecoratorIntentionalFoolersDribble, AvatarDecoratorIntentionalFoolersDribble.Builder>(Singleton<AvatarDecoratorIntentionalFoolersDribble.Builder>.Instance);
            avatar.RegisterSpecialSkill(ETeam.IntentionalFoolers);
        }

        public override void InitTeamSpirit()
        {
            // The team spirit is initialised to Agressive.
            m_TeamSpirit = ESpirit.Agressive;
        }
    }
}
