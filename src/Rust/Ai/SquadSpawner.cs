/*
 * Spawn group settings naming a squad location and its SquadManager, plus stored population and
 * per-tick spawn defaults.
 */
using UnityEngine;

namespace Rust.Ai
{
	public class SquadSpawner : SpawnGroup
	{
		public enum SquadSpawnerLocation {
			MilitaryTunnels
		};
		
		public SquadSpawnerLocation Location;
		public bool IsMainSpawner = true;
		
		public SquadManager Manager;
		
		private int defaultMaxPopulation;
		private int defaultNumToSpawnPerTickMax;
		private int defaultNumToSpawnPerTickMin;
	}
}
