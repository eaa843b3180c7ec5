/*
 * Adds nothing to the base avatar decorator and only passes the wrapped component to the base
 * constructor.
 */
namespace Foosball.Avatar
{
    using JalbeVio.DecoratableBehaviour;

    public class AvatarDecoratorDefault : AAvatarDecoratorBase<AvatarDecoratorDefault>
    {
        /* CONSTRUCTOR */
        public AvatarDecoratorDefault(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(internalComponent) { }
    }
}
