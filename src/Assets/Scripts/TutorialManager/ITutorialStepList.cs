namespace PRISAREN.Tutorial {
	// The tutorial steps of each level; TutorialManager adds the ones up to the player's level.
	public interface ITutorialStepList {
		/// <summary>
		/// Each level returns its own steps. An empty array means that level adds none.
		/// </summary>
		TutorialStep[] Level0();
		TutorialStep[] Level1();
		TutorialStep[] Level2();
		TutorialStep[] Level3();
		TutorialStep[] Level4();
		TutorialStep[] Level5();
		TutorialStep[] Level6();
	}
}
