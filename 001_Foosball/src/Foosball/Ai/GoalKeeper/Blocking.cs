/*
 * Goalkeeper state built on TimedGoalState with a zero-second timeout; Enter and Exit only forward
 * to the base. Each Update gives ReflexPass the first chance, and when it returns true the base
 * update is skipped for that frame.
 */
using UnityEngine;

namespace Foosball.Ai.GoalKeeper
{
    class Blocking : TimedGoalState
    {
        /// <summary>
        /// Passed to the base constructor as this state's time limit.
        /// </summary>
        const float c_TimeOut = 0.0f;       //after x seconds we take our default behavior

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public Blocking()
            : base(c_TimeOut)
        {
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        /// <summary>
        /// OnEnter state()
        /// </summary>
        public override void Enter()
        {
            base.Enter();            
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        /// <summary>
        /// update state()
        /// </summary>
        public override void Update()
        {
            if (ReflexPass())
                return;

            base.Update();            
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        /// <summary>
        /// OnExit state()
        /// </summary>
        public override void Exit()
        {
            base.Exit();            
        }

    }
}
