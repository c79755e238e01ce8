/*
 * Base for scripted players whose Simulate yields waits in hours. Between waits, subclasses call
 * BasicStrategy, which either prestiges or spends coins on upgrades, then managers, then
 * buildings. currentUpgrade indexes the next entry in economyInfo.upgrades and is reset to 0 on
 * prestige.
 */
using System.Collections;
using UnityEngine;

public abstract class EconomyAI
{
	protected const int DAY = 24;
	protected const int WEEK = 168;

	public string name;

	int currentUpgrade;

	public abstract IEnumerator Simulate(EconomySimulation simulation);

	protected EconomyAI()
	{
	}

	protected void BuyAllManager(EconomySimulation simulation)
	{
		for (int rank = Economy.BUILDING_MAX_RANK; rank >= 0; rank--)
		{
			simulation.BuyManager(rank);
		}
	}


	protected void BuyAllBuilding(EconomySimulation simulation)
	{
		Economy economy = simulation.economy;

		for (int rank = Economy.BUILDING_MAX_RANK; rank >= 0; rank--)
		{
			Structure structure = economy.GetStructure(rank);

			// Highest rank first, buying at most 100 of each rank while coins exceed that rank's
			// cost.
			for (int i = 0; economy.GetCoin() > structure.cost.Value && i < 100; i++)
			{
				simulation.BuyStructure(rank);
			}
		}
	}

	protected void BuyHalfUpgrades(EconomySimulation simulation)
	{
		EconomyInfo economyInfo = simulation.economy.economyInfo;

		// buy up to 6 upgrades

		BigInteger coin = simulation.economy.GetCoin() / 2;

		// Makes at most six attempts, stopping once coins drop to half the starting amount, the
		// list ends or a purchase fails.
		for (int attempt = 5; simulation.economy.GetCoin() > coin && attempt >= 0 && currentUpgrade < economyInfo.upgrades.Length; attempt--)
		{
			if (simulation.economy.BuyUpgrade(economyInfo.upgrades[currentUpgrade].id))
			{
				currentUpgrade++;
			}
			else
			{
				break;
			}
		}
	}

	protected void BasicStrategy(EconomySimulation simulation)
	{
		// The threshold is 10^(era rank+1): rank 0 needs more than 10, rank 2 more than 1000.
		if (simulation.economy.extraAngels.Value > (long)Mathf.Pow(10, simulation.economy.era.Value.rank + 1))
		{
			simulation.economy.Prestige();
			currentUpgrade = 0;
		} else
		{
			this.BuyHalfUpgrades(simulation);
			this.BuyAllManager(simulation);
			this.BuyAllBuilding(simulation);
		}
	}
}
