/*
 * Integer step IDs, stored in the player's tutorialFlags on completion and used as dependency
 * keys; FLAGS lists all eight.
 */
namespace PRISAREN.Tutorial {
	public class TutorialStepID {
		public const int GAME_INTRODUCTION = 0;
		public const int ECONOMY_INTRODUCTION = 1;
		public const int POST_RUN_DIRECTION = 2;
		public const int PRESTIGE = 3;
		public const int CASTLE_INTRODUCTION = 4;
		public const int HEART_INTRODUCTION = 5;
		public const int PRE_RUN_DIRECTION = 6;
		public const int BARBARIAN_CAMP_INTRODUCTION = 7;
		public static int[] FLAGS = new int[] {
			GAME_INTRODUCTION,
			ECONOMY_INTRODUCTION,
			POST_RUN_DIRECTION,
			PRESTIGE,
			CASTLE_INTRODUCTION,
			HEART_INTRODUCTION,
			PRE_RUN_DIRECTION,
			BARBARIAN_CAMP_INTRODUCTION,
		};
	}
}
