using UnityEngine;

namespace JalbeVio.SimpleMoves
{
    /// <summary>
    /// Base for the simple motion components; holds the update-callback choice and the update gate.
    /// </summary>
    public class SimpleMove : IxteFen
    {
        public EUpdateMode OperationTime = EUpdateMode.Update;
		public Performance.UpdateController UpdateControl = new Performance.UpdateController();
    }
}
