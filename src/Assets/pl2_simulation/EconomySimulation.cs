/*
 * Advances an Economy and a millisecond clock together, and groups the actions taken at each clock
 * value into session records that become text logs. Simulate moves both forward and recomputes day
 * and hour. SimulateUpTo caps an advance at a target time and returns the part it did not use.
 * GoForRun, BuyStructure and BuyManager first call UpdateSession. When the clock has moved since
 * the current session began, UpdateSession stores the old session, appends its log lines and
 * starts a new one. A session's lines therefore reach logs only when a later action at a different
 * time replaces it.
 */
using System.Linq;
using System.Collections.Generic;

public class EconomySimulationSession
{
	public long time;
	public long day;
	public long hour;

	public int[] buildingsBuilt;
	public int managersBought;

	public bool wentForARun;
	public int hexCapturedCount;
	public BigInteger coinsCollected;

	public EconomySimulationSession(long time)
	{
		this.time = time;
		// Example: time=90,000,000 ms gives day=1 (86,400,000 ms per day) and
		// hour=(90,000,000-86,400,000)/3,600,000=1.
		this.day = time / (24 * 3600 * 1000);
		this.hour = (time - this.day * 24 * 3600 * 1000) / (3600 * 1000);
		// Holds one counter per building rank, indexed by the rank passed to BuyStructure.
		this.buildingsBuilt = new int[Economy.BUILDING_COUNT];
	}

	public IEnumerable<string> GetLogs()
	{
		yield return "[AI] session day=" + this.day + " hour=" + this.hour + ":";

		if (this.wentForARun)
		{
			yield return "- went for a run. affected hex count=" + this.hexCapturedCount + " coins collected=" + this.coinsCollected;
		}
		else
		{
			yield return "- did not go for a run";
		}

		// The header and separator lines are always emitted, but the building and manager lines
		// only when their count is nonzero.
		int buildingCount = this.buildingsBuilt.Sum();
		if (buildingCount != 0)
		{
			yield return "- buildings built=" + buildingCount;
		}

		if (this.managersBought != 0)
		{
			yield return "- managers purchased=" + this.managersBought;
		}

		yield return "###################";
	}
}

public class EconomySimulation
{
	public Economy economy;
	public long time;
	public long day;
	public long hour;

	List<EconomySimulationSession> sessions;
	EconomySimulationSession currentSession;

	public int runCount;

	public List<string> logs;

	public EconomySimulation(Economy economy)
	{
		this.economy = economy;
		this.time = 0;
		this.runCount = 0;
		this.sessions = new List<EconomySimulationSession>();
		this.logs = new List<string>();
	}

	public void Simulate(long duration)
	{
		this.economy.Simulate(duration);
		this.time += duration;
		this.day = this.time / (24 * 3600 * 1000);
		this.hour = (this.time - this.day * 24 * 3600 * 1000) / (3600 * 1000);
	}

	/// <summary>
	/// Example: time=10h, upto=12h, duration=5h simulates 2h and returns 3h. If upto is already
	/// past, nothing advances and the whole duration is returned. The return is 0 when the whole
	/// duration fits.
	/// </summary>
	public long SimulateUpTo(long duration, long upto)
	{
		if (upto < this.time)
		{
			return duration;
		}

		if (duration > upto - this.time)
		{
			long rest = duration - (upto - this.time);
			this.Simulate(upto - this.time);
			return rest;
		}

		this.Simulate(duration);

		return 0;
	}

	public void GoForRun(int hexes)
	{
		// Runs before the session is touched so the run is recorded on the session for the current
		// time.
		this.UpdateSession();

		BigInteger earning = this.economy.GetCoinsCollectedDuringRun(hexes);
		this.economy.AddCoins(earning);

		this.currentSession.wentForARun = true;
		this.currentSession.hexCapturedCount = hexes;
		this.currentSession.coinsCollected = earning;

		this.runCount++;
	}

	public void BuyStructure(int rank)
	{
		// The session is touched only after a successful purchase, so a failed buy neither opens
		// nor flushes a session.
		if (this.economy.BuyStructure(rank, true))
		{
			this.UpdateSession();
			this.currentSession.buildingsBuilt[rank]++;
		}
	}

	public void BuyManager(int rank)
	{
		if (this.economy.BuyManager(rank))
		{
			this.UpdateSession();
			this.currentSession.managersBought++;
		}
	}

	void AddLog(string log)
	{
		this.logs.Add("[at=" + this.hour + "h" + this.day + "d]" + log);
	}

	void UpdateSession()
	{
		// Sessions are identified by their timestamp, so several actions at the same time add up
		// in one session.
		if (this.currentSession == null || this.currentSession.time != this.time)
		{
			if (this.currentSession != null)
			{
				this.sessions.Add(this.currentSession);

				foreach (var log in this.currentSession.GetLogs())
				{
					this.logs.Add(log);
				}
			}

			this.currentSession = new EconomySimulationSession(this.time);
		}
	}
}
