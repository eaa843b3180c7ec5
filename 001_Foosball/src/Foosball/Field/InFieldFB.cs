/*
 * Re-arms the goal and out triggers. When a non-trigger collider on the Ball or BallTrigger layer
 * enters, it clears the shared DataTable's WaitForInField flag, which GoalFB and OutFieldFB set
 * after reporting. Unlike those two, it does not react to the InfiniteTrigger layer.
 */
using MelvoNia.Constants;

using UnityEngine;

using JalbeVio;

namespace Foosball.Field
{
	public class InFieldFB : IxteFen
	{
        private DataTable m_DataTable;

		protected override void Update()
		{
			base.Update();
		}

        protected void OnTriggerEnter( Collider collider )
        {
            if ( !collider.isTrigger )
            {
                if(collider.gameObject.layer == (int)MelvoNia.Constants.Game.ELayerMask.Ball ||
                   collider.gameObject.layer == (int)MelvoNia.Constants.Game.ELayerMask.BallTrigger)
                {
                    if ( m_DataTable.IsValid( "InFieldFB.DataTable" ) )
                    {
                        m_DataTable.WaitForInField = false;
                    }
                }
            }
        }

		public void Initialize()
		{
			
		}

		public DataTable DataTable
		{
			set
			{
				m_DataTable = value;
			}
		}
	}
}
