/*
 * Steps an EconomyAI's Simulate enumerator against an EconomySimulation for a bounded span of
 * simulated milliseconds. Each yielded value is a wait in hours. A wait running past the span's
 * end is kept in waitTime and finished first on the next RunAI call, before the AI resumes.
 */
using System.Collections;
using UnityEngine;

public class EconomyAIRunner : IEconomyAIRunner
{
	EconomyAI ai;

	long waitTime;
	IEnumerator enumerator;

	public EconomySimulation simulation { get; private set; }

	public Economy economy { get; private set; }

	public EconomyAIRunner(EconomyInfo economyInfo, EconomyAI ai)
	{
		this.economy = new Economy(0, economyInfo, null);
		this.simulation = new EconomySimulation(this.economy);
		this.ai = ai;
		this.enumerator = this.ai.Simulate(this.simulation);
	}
	public EconomyAIRunner(EconomySimulation simulation, EconomyAI ai)
	{
		this.economy = simulation.economy;
		this.simulation = simulation;
		this.ai = ai;
		this.enumerator = this.ai.Simulate(this.simulation);
	}

	public void RunAIForWeeks(int weeks)
	{
		this.RunAI(weeks * 7L * 24L * 3600L * 1000L);
	}

	public void RunAIForDays(int days)
	{
		this.RunAI(days * 24L * 3600L * 1000L);
	}

	public void RunAI(long durationMilli)
	{
		long end = this.simulation.time + durationMilli;

		if (this.waitTime != 0)
		{
			// If the leftover wait still outlasts this span, the call ends without resuming the
			// AI.
			this.waitTime = this.simulation.SimulateUpTo(this.waitTime, end);
			if (this.waitTime > 0)
			{
				return;
			}
		}

		// Checking the clock first keeps the AI from resuming once the span is used up.
		while (this.simulation.time < end && enumerator.MoveNext())
		{
			int hours = (int)enumerator.Current;
			if (hours <= 0)
			{
				Debug.LogError("Can't wait for a negative or null period of time");
			}

			this.waitTime = this.simulation.SimulateUpTo(hours * 3600L * 1000L, end);
		}
	}
}
