/*
 * Serializable per-structure save record nested inside EconomyBackup.structures.
 */
using System;

[Serializable]
public class StructureBackup
{
	public int rank;
	public BigInteger structureCount;
	public bool hasManager;
	public long lastLoopDate;
	public int unlockLevel;
}
