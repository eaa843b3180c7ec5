namespace MelvoNia.Constants.Event
{
	/// <summary>
	/// Names of the events sent through the NotifierManager. The notifier keys its table on the
	/// boxed value, so an event is told apart by its name, not by its number.
	/// </summary>
	public enum EEvent
	{
		// Match flow
		StartGame = 0,
		StartEndGame,
		EndGame,
		KickOff,
		KickOff_PlacementDone,
		KickOff_Restart,
		Action_PlacementDone,
		Action_Restart,
		Action_Restarted,
		InPlaceForAction,
		ActionTime,
		BallInPlay,
		Cutscene,
		DebugMode,

		// Referee
		Goal,
		Goal_Validated,
		GoldGoal,
		OutOfField,
		OutOfField_Validated,
		Foul,
		Foul_Marked,
		Foul_Advantage,
		Foul_Validated,

		// Ball and avatars
		ShootZoneDetermined,
		LockShoot,
		UnlockShoot,
		PassDone,
		BallShot,
		BallTouched,
		BallHitTheGround,
		BallHitTheNet,
		BallAvatarCollision,
		EjectBall,
		AvatarPoisoned,
		TornadoAvatarCollision,
		WaterFallAvatarCollision,

		// Ai
		AI_Activate,
		Ai_ActionFinished,

		// Camera and music
		Camera_Shaking,
		Camera_ZoomAt,
		Camera_ZoomCancel,
		Music_Intensify,

		// Statistics
		Stats_Shoot,
		Stats_Pass,
		Stats_Dribble,
		Stats_Dodge,
		Stats_Tackle,
		Stats_SpecialSkill,
		Stats_Feedback,
		Stats_KeepCatch,
		Stats_KeepIntercept,
		Stats_KeepDiveTry,
		Stats_KeepDiveSuccess,
		Stats_KeepDiveEnd,
		Stats_AceJGFV,
		Stats_BestShootJGFV,
		Stats_FoulJGFV,
		Stats_PointJGFV,
		Stats_ScoredPointJGFV,
	}

	/// <summary>
	/// Why the camera zooms. The cameras keep the zoom with the lowest value: a request replaces
	/// the current zoom only when its value is lower or equal, so a goal wins over everything.
	/// Count means that no zoom is active.
	/// </summary>
	public enum EZoomAction
	{
		Goal = 0,
		OutOfField,
		SpecialSkill,
		Shoot,
		Touch,
		Dribble,
		Count,
	}
}
