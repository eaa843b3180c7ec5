namespace MelvoNia.Constants.Layer
{
	/// <summary>
	/// The Unity layers of the game objects, as compared with GameObject.layer. The game's layers
	/// follow Unity's eight built-in ones. An avatar's body is on FleshAttack or LegoAttack, the two
	/// layers (14 and 15) that the field events' scripts compare.
	/// </summary>
	public enum ELayer
	{
		Ball = 8,
		BallTrigger,
		BallThrough,
		InfiniteTrigger,
		Player1,
		Player1InTackle,
		FleshAttack,
		LegoAttack,
		FoulLine,
		SmallStriker,
		MediumStriker,
		BigStriker,
		eActionSphere,
		eDefenseAvatar,
		eMiddleAvatar,
		eOffenseAvatar,
		Player2InTackle,
		Repulser,
		Wall,
		Goal,
		Obstacle,
		Player2,
	}

	/// <summary>
	/// Layer masks for raycasts and steering tests: one bit per layer of ELayer.
	/// </summary>
	public enum ELayers
	{
		Wall = 1 << (int)ELayer.Wall,
		Goal = 1 << (int)ELayer.Goal,
		Obstacle = 1 << (int)ELayer.Obstacle,
	}
}
