/*
 * Supplies a concrete decorator that adds nothing, forwarding every avatar call to its wrapped
 * component.
 */
using JalbeVio.DecoratableBehaviour;

namespace Metegol.Avatar
{
	public class AvatarDecoratorDefault : AAvatarDecoratorBase<AvatarDecoratorDefault>
	{
		public AvatarDecoratorDefault (IxteFenTypedComponentInterface< Avatar, IAvatarPrivate, IAvatarComponent > internalComponent) 
			: base(internalComponent)
		{
		}
	}
}
