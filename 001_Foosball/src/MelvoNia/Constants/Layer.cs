namespace MelvoNia.Constants.Layer
{
	/// <summary>
	/// The Unity layers of the game objects, as compared with GameObject.layer. The game's layers
	/// follow Unity's eight built-in ones.
	/// </summary>
	public enum ELayer
	{
		Ball = 8,
		BallTrigger,
		BallThrough,
		InfiniteTrigger,
		Player1,
		Player1InTackle,
		Player2InTackle,
		Repulser,
		FoulLine,
		SmallStriker,
		MediumStriker,
		BigStriker,
		eActionSphere,
		eDefenseAvatar,
		eMiddleAvatar,
		eOffenseAvatar,
		FleshAttack,
		LegoAttack,
		Wall,
		Goal,
		Obstacle,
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
