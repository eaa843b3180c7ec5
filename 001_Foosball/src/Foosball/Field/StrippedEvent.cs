/*
 * Declares a field event that adds no members of its own; all of its behaviour comes from
 * FieldEventBase, whose constructor it calls.
 */
using Foosball.Avatar;
using Foosball.Field.FieldEvent;
using MelvoNia.Constants;
using UnityEngine;
using JalbeVio;
using JalbeVio.Physics;

namespace Foosball.Field
{
    public class StrippedEvent : FieldEventBase
    {
        #region Enums

        #endregion

        #region Members

        #region Private

        #endregion

        #endregion

        #region Methods

        public StrippedEvent()
            : base()
        {
            return;
        }
        #endregion
    }
}
