/*
 * Runs every profile in AICollection.all through its own EconomyAIRunner for twelve weeks in
 * four-week steps. After each step it logs era rank and lifetime coins, and at the end it logs a
 * warning line with the final era and current coins.
 */
using UnityEngine;

public class SimulateAllAI : MonoBehaviour
{
	public EconomyInfo economyInfo;

	void Start()
	{
		Consts.DEBUG = true;
		this.economyInfo.Initialize();

		foreach (EconomyAI ai in AICollection.all)
		{
			EconomyAIRunner runner = new EconomyAIRunner(this.economyInfo, ai);

			// The economy reference is taken once and read after every step, and the labels treat
			// the three four-week steps as cumulative totals of 4, 8 and 12 weeks.
			Economy economy = runner.simulation.economy;

			runner.RunAIForWeeks(4);
			Debug.Log("AI " + ai.name);
			Debug.Log("AFTER 4 WEEKS:");
			Debug.Log("- era: " + economy.GetEra().rank);
			Debug.Log("- lifetime earning: " + economy.GetLifetimeCoin());

			runner.RunAIForWeeks(4);
			Debug.Log("AFTER 8 WEEKS:");
			Debug.Log("- era: " + economy.GetEra().rank);
			Debug.Log("- lifetime earning: " + economy.GetLifetimeCoin());

			runner.RunAIForWeeks(4);
			Debug.Log("AFTER 12 WEEKS:");
			Debug.Log("- era: " + economy.GetEra().rank);
			Debug.Log("- lifetime earning: " + economy.GetLifetimeCoin());

			Debug.LogWarning("AI " + ai.name + " after 12 WEEKS, ERA=" + economy.GetEra().rank + ", COINS=" + economy.GetCoin());
			Debug.Log("####################################");
		}
	}
}
