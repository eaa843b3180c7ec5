// Stand-in for 2D Toolkit's tk2dSprite: the plain sprite, all held by tk2dBaseSprite.
public class tk2dSprite : tk2dBaseSprite
{
}
