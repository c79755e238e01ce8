/*
 * Serializable snapshot of economy state: timestamps, angel and coin totals, per-structure
 * backups, upgrade ids, era id and counters.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class EconomyBackup
{
	public long lastUpdateDate;
	public long internalDate;
	public BigInteger angels;
	public BigInteger coin;
	public StructureBackup[] structures;
	public List<string> upgradeIds;
	public BigInteger lifetimeCoin;
	public BigInteger savedCoin;
	public string eraId;
	public int permanentMultiplier;
	public int castleCount;
	public int coinRank;
}
