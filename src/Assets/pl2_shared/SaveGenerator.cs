/*
 * Builds a fresh save for testing: a new player stamped with the clock's current seconds, given
 * the full TutorialStepID.FLAGS list and allowed to run. The save also gets an economy with
 * AddStructure(0, 10) applied and an empty empire, and leaves castles, runs and events null.
 */
using System.Linq;
using System.Collections.Generic;
using PRISAREN.Tutorial;

public class SaveGenerator
{
	public static AllPlayerModel CreateSave(PremiumOwner premiumOwner)
	{
		var now = MainManager.clockManager.seconds;

		var player = PlayerModel.CreateNewPlayer(now, "test");
		player.flags.tutorialFlags = TutorialStepID.FLAGS.ToList();

		player.flags.canRun = true;


		var economy = new Economy(now, GameDesign.design.economy, premiumOwner);
		economy.AddStructure(0, 10);

		AllPlayerModel allPlayerModel = new AllPlayerModel()
		{
			player = player,
			empire = new List<PlayerHexModel>(),
			economy = economy,
			castles = null,
			runs = null,
			events = null
		};

		return allPlayerModel;
	}
}
