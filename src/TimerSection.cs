namespace ModelData {
	/// <summary>
	/// The parts of the game that AppTimer times for analytics.
	/// </summary>
	public enum TimerSection {
		Play,
		GiftCreation,
		GiftReceiving
	}
}
