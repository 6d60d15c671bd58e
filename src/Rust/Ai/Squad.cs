/*
 * Each Tick averages the positions of the live members (Entity set, enabled and not flagged
 * IsDestroyed) into Position and boxes them into Bounds. UpdateNearbyEnemies then refills
 * NearbyEnemies with the enabled, undestroyed players in BasePlayer.activePlayerList that lie
 * within SquadManager.squad_radius of Position, as the last Tick left it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rust.Ai
{
	/// <summary>
	/// A pooled group of members kept by SquadManager. Position and Bounds follow the live members
	/// and stay as they were while none is live.
	/// </summary>
	public class Squad
	{
		public SquadManager Manager { get; set; }
		public List<SquadMember> Members { get; } = new List<SquadMember>();
		public List<SquadMember> PendingRemoval { get; } = new List<SquadMember>();
		public List<BasePlayer> NearbyEnemies { get; } = new List<BasePlayer>();
		public Vector3 Position { get; private set; }
		public Bounds Bounds { get; private set; }

		public void Tick() {
			int live = 0;
			Vector3 sum = Vector3.zero;
			Bounds bounds = default(Bounds);
			foreach (SquadMember member in Members) {
				if (member.Entity == null || member.Entity.enabled == false || member.Entity.IsDestroyed) {
					continue;
				}

				Vector3 position = member.transform.position;
				// The first live member seeds a zero-size box that later members grow; e.g.
				// members at x 0, 2 and 4 give Position (2, 0, 0) and Bounds from 0 to 4.
				if (live == 0) {
					bounds = new Bounds(position, Vector3.zero);
				} else {
					bounds.Encapsulate(position);
				}
				sum += position;
				live++;
			}

			if (live > 0) {
				Position = sum / live;
				Bounds = bounds;
			}
		}

		public void UpdateNearbyEnemies() {
			NearbyEnemies.Clear();
			foreach (BasePlayer player in BasePlayer.activePlayerList) {
				if (player == null || player.enabled == false || player.IsDestroyed) {
					continue;
				}

				if (Vector3.Distance(Position, player.transform.position) <= SquadManager.squad_radius) {
					NearbyEnemies.Add(player);
				}
			}
		}
	}
}
