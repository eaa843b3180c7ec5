/*
 * Field event that inherits every default no-op hook and 30-second wait.
 */
using UnityEngine;

namespace Foosball.Field
{
    public class GranatesEvent : FieldEventBase
    {
        public GranatesEvent()
            : base()
        {
        }
    }
}
