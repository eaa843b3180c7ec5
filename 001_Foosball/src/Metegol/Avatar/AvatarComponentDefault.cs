/*
 * Adds no overrides, so every member keeps the base class defaults.
 */
namespace Metegol.Avatar
{
    public class AvatarComponentDefault : AAvatarComponentBase<AvatarComponentDefault>
    {
        public AvatarComponentDefault(Avatar avatar)
            : base(avatar)
        { }
    }
}
