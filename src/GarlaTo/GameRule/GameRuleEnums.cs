namespace GarlaTo.GameRule
{
	/// <summary>
	/// The phases of a game rule. Sent to clients as XML by ChangeGameStateRPC.
	/// </summary>
	public enum GameState
	{
		PREPARATION,
		PRE_ROUND,
		IN_ROUND,
		END_ROUND,
		INTERMISSION
	}

	/// <summary>
	/// Events GameRuleManager broadcasts through BSEventDistributor when a rule starts and ends.
	/// </summary>
	public enum GameRuleManagerEvent
	{
		OnStartGameRule,
		OnEndGameRule
	}
}
