/*
 * Groups AI squad members into squads by distance and voices squad chatter. Members join through
 * Add: the first squad whose centre is within squad_radius takes them, or a new pooled squad is
 * made, and the first squad starts a repeating Tick. Each Tick merges squads whose bounds overlap
 * and ticks every squad. It also queues out-of-range members for removal and then removes them,
 * disbands emptied squads, places squadless members into nearby squads and refreshes nearby
 * enemies. OnActionCallback plays voice effects under a per-topic cooldown and may start
 * coroutines in which another member answers back. Patrol points are read lazily from
 * PatrolPointGroup's children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facepunch;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Rust.Ai
{
	public class SquadManager : FacepunchBehaviour
	{
		/// <summary>
		/// Each value indexes ActionCallbackTimers and pairs with the effect field of the same
		/// name.
		/// </summary>
		public enum ActionCallbackEnum {
			FleeExplosion,
			TakeCover,
			Aggro,
			Chatter,
			Death,
			RespondDeath,
			RespondOk,
			Reload
		};
		
		[ServerVar(Help = "squad_tick_rate defines how often we tick a squad to manage its members. (default: 0.5)")]
		public static float squad_tick_rate = 0.5f;
		
		/// <summary>
		/// Used both to keep members in a squad during Tick and to pick a squad for a joining or
		/// squadless member.
		/// </summary>
		[ServerVar(Help = "squad_radius defines the max distance from the squad center a unit can be to be considered a member. (default: 15)")]
		public static float squad_radius = 15f;
		
		[ServerVar(Help = "squad_min_delay_individual_speak defines the minimum interval between each time a single individual is allowed to speak. (default: 5)")]
		public static float squad_min_delay_individual_speak = 5f;
		
		[ServerVar(Help = "squad_min_delay_topic_speak defines the minimum interval between each time a topic is allowed to be spoken about. (default: 11)")]
		public static float squad_min_delay_topic_speak = 11f;
		
		[ServerVar(Help = "If squad_disable is set to true then squads won't spawn.. which means there will not spawn any scientists. (default: true)")]
		public static bool squad_disable = true;
		
		[ServerVar(Help = "squad_max_population_military_tunnels defines the size of the squad population at military tunnels. (default: 10)")]
		public static int squad_max_population_military_tunnels = 10;
		
		[ServerVar(Help = "squad_spawn_per_tick_max_military_tunnels defines how many can maximum spawn at once at military tunnels. (default: 4)")]
		public static int squad_spawn_per_tick_max_military_tunnels = 4;
		
		[ServerVar(Help = "squad_spawn_per_tick_min_military_tunnels defineshow many will minimum spawn at once at military tunnels. (default: 2)")]
		public static int squad_spawn_per_tick_min_military_tunnels = 2;
		
		[ServerVar(Help = "squad_respawn_delay_max_military_tunnels defines the maximum delay between spawn ticks at military tunnels. (default: 480)")]
		public static float squad_respawn_delay_max_military_tunnels = 480f;
		
		[ServerVar(Help = "squad_respawn_delay_min_military_tunnels defines the minimum delay between spawn ticks at military tunnels. (default: 240)")]
		public static float squad_respawn_delay_min_military_tunnels = 240f;
		
		[ServerVar(Help = "If squad_try_spawn_intelligently is set to true then squads will try to prevent spawning right next to players.")]
		public static bool squad_try_spawn_intelligently = true;
		
		[ServerVar(Help = "squad_valid_aim_cone defines how close their aim needs to be on target in order to fire. (default: 5)")]
		public static float squad_valid_aim_cone = 0.8f;
		
		[ServerVar(Help = "squad_cover_compromised_cooldown defines how long a cover point is marked as compromised before it's cleared again for selection. (default: 10)")]
		public static float squad_cover_compromised_cooldown = 10f;
		
		[ServerVar(Help = "If squad_cover_use_path_distance is set to true then squads will look at the distance between the cover point and their target using the path between the two, rather than the straight-line distance.")]
		public static bool squad_cover_use_path_distance = true;
		
		[ServerVar(Help = "squad_cover_path_vs_straight_dist_max_diff defines what the maximum difference between straight-line distance and path distance can be when evaluating cover points. (default: 2)")]
		public static float squad_cover_path_vs_straight_dist_max_diff = 2f;

		[ServerVar(Help = "squad_door_trigger_size defines the size of the trigger box on doors that opens the door as NPCs walk close to it (default: 1.5)")]
		public static float squad_door_trigger_size = 1.5f;
		
		public GameObjectRef FleeExplosionEffect;
		public GameObjectRef TakeCoverEffect;
		public GameObjectRef AggroEffect;
		public GameObjectRef ChatterEffect;
		public GameObjectRef DeathEffect;
		public GameObjectRef RespondDeathEffect;
		public GameObjectRef RespondOkEffect;
		public GameObjectRef ReloadEffect;

		[ReadOnly]
		public bool IsTicking = false;
		
		/// <summary>
		/// Members that left a squad while their entity is still alive; each Tick tries to place
		/// them into a squad within range.
		/// </summary>
		public List<SquadMember> SquadlessMembers = new List<SquadMember>();
		public List<Squad> Squads = new List<Squad>();
		/// <summary>
		/// One entry per ActionCallbackEnum value, holding the realtime at which that topic may be
		/// voiced again; all start at 0, so each first callback plays.
		/// </summary>
		private readonly float[] ActionCallbackTimers = new float[Enum.GetValues(typeof(ActionCallbackEnum)).Length];
		/// <summary>
		/// Squads queued during a tick for disbanding; only those still empty when the queue is
		/// processed are disbanded.
		/// </summary>
		public List<Squad> DisbandingSquads = new List<Squad>();

		public Transform CoverPointGroup;
		public Transform PatrolPointGroup;

		List<PathInterestNode> patrolPoints;

		/// <summary>
		/// Steps run in order: merge, tick and range check, deferred removal, disband, placement of
		/// squadless members, enemy update. A merged squad is ticked after taking its new members,
		/// so its position is recomputed before the range check.
		/// </summary>
		public void Tick() {
			IsTicking = true;

			// merge any squads that have started overlapping
			foreach (Squad squad in Squads) {
				if (squad.Members.Count == 0) {
					continue;
				}

				foreach (Squad squad2 in Squads) {
					if (squad == squad2) continue;
					if (squad2.Members.Count == 0) continue;

					// Dead or disabled members of squad2 are dropped rather than moved; squad2 is
					// emptied either way and queued for disbanding.
					if (squad.Bounds.Intersects(squad2.Bounds)) {
						// merge squad2 into squad

						foreach (SquadMember member in squad2.Members) {
							if (member.Entity == null || member.Entity.enabled == false || member.Entity.IsDestroyed) {
								continue;
							}

							squad.Members.Add(member);
							member.Squad = squad;
						}
						squad2.Members.Clear();

						DisbandingSquads.Add(squad2);
					}
				}
			}

			foreach (Squad squad in Squads) {
				// update squad state
				squad.Tick();

				// check distance for each member of the squad and remove them if it's too far
				foreach (SquadMember member in squad.Members) {
					if (member.Entity == null || member.Entity.enabled == false || member.Entity.IsDestroyed) {
						continue;
					}

					if (Vector3.Distance(squad.Position, member.transform.position) > squad_radius) {
						// Removal waits for PendingRemoval so Members is not changed while this
						// loop enumerates it.
						squad.PendingRemoval.Add(member);
					}
				}
			}

			// remove any pending members that need it
			foreach (Squad squad in Squads) {
				foreach (SquadMember pendingMember in squad.PendingRemoval) {
					LeaveSquad(squad, pendingMember);
				}

				squad.PendingRemoval.Clear();
			}

			foreach (Squad squad in DisbandingSquads) {
				if (squad.Members.Count == 0) {
					// A squad refilled since it was queued is kept.
					DisbandSquad(squad);
				}
			}
			DisbandingSquads.Clear();

			// add members without a squad to a squad, if they are near
			if (SquadlessMembers.Count > 0) {
				// The pooled list is taken only when a member is actually placed, and removal
				// waits until after the loop, since removing from SquadlessMembers while
				// enumerating it throws.
				List<SquadMember> assignedMembers = null;
				foreach (SquadMember member in SquadlessMembers) {
					if (member.Entity == null || member.Entity.enabled == false || member.Entity.IsDestroyed) {
						continue;
					}

					// A member within range of several squads joins the first of them only.
					foreach (Squad squad in Squads) {
						if (Vector3.Distance(squad.Position, member.transform.position) <= squad_radius) {
							EnterSquad(squad, member);

							if (assignedMembers == null) {
								assignedMembers = Pool.GetList<SquadMember>();
							}
							assignedMembers.Add(member);
							break;
						}
					}
				}

				if (assignedMembers != null) {
					foreach (SquadMember assignedMember in assignedMembers) {
						SquadlessMembers.Remove(assignedMember);
					}
					Pool.FreeList(ref assignedMembers);
				}
			}

			foreach (Squad squad in Squads) {
				squad.UpdateNearbyEnemies();
			}
		}
		
		public void Add(SquadMember member) {			
			// find a squad to fit in, or create a new squad to fit in
			foreach (Squad squad in Squads) {
				if (Vector3.Distance(squad.Position, member.transform.position) <= squad_radius) {
					// Squad order decides the choice: the first squad within range is joined even
					// if another is closer.
					EnterSquad(squad, member);
					return;
				}
			}

			Squad newSquad = Pool.Get<Squad>();
			newSquad.Manager = this;
			EnterSquad(newSquad, member);

			Squads.Add(newSquad);

			// IsTicking stops a second schedule; Tick then repeats every squad_tick_rate seconds
			// with a 0.1 randomization until DisbandSquad cancels it.
			if (!IsTicking) {
				IsTicking = true;
				InvokeRandomized(Tick, 0.0f, squad_tick_rate, 0.1f);
			}
		}

		public void Remove(SquadMember member) {
			if (member.Squad != null) {
				LeaveSquad(member.Squad, member);
			}
		}

		void EnterSquad(Squad squad, SquadMember member) {
			squad.Members.Add(member);
			// Ticking right after the add updates the squad's state to include the new member.
			squad.Tick();
			member.Squad = squad;
		}

		void LeaveSquad(Squad squad, SquadMember member) {
			squad.Members.Remove(member);

			// An emptied squad is only queued here; disbanding happens later in Tick.
			if (squad.Members.Count > 0) {
				squad.Tick();
			} else {
				DisbandingSquads.Add(squad);
			}

			// A dead or disabled member keeps its Squad reference and is not tracked as squadless.
			if (member.Entity == null || member.Entity.enabled == false || member.Entity.IsDestroyed) {
				return;
			}

			// add any members without a squad to a global collection.
			member.Squad = null;
			SquadlessMembers.Add(member);
		}

		void DisbandSquad(Squad squad) {
			Squads.Remove(squad);
			
			squad.Manager = null;

			// The squad goes back to the pool, so later code must not hold on to it.
			Pool.Free(ref squad);

			// Ticking stops once no squad remains; the next Add restarts it.
			if (Squads.Count == 0 && IsTicking) {
				IsTicking = false;

				CancelInvoke(Tick);
			}
		}

		/// <summary>
		/// Compares squared distances only; with no squads it returns null and distSqr stays
		/// float.MaxValue. For a point 3 units from one squad and 5 from another it returns the
		/// first, with distSqr 9.
		/// </summary>
		public Squad GetSquadClosestToPoint(Vector3 point, out float distSqr) {
			Squad closestSquad = null;
			distSqr = float.MaxValue;

			foreach (Squad squad in Squads) {
				Vector3 diff = point - squad.Position;
				float sqrMag = diff.sqrMagnitude;

				if (sqrMag < distSqr) {
					distSqr = sqrMag;
					closestSquad = squad;
				}
			}

			return closestSquad;
		}
		
		public void OnActionCallback(ActionCallbackEnum callback, Squad squad, SquadMember member) {
			if (squad == null || member.Entity == null || member.Entity.enabled == false || member.Entity.IsDestroyed) {
				return;
			}
			
			// if we are trying to make the squad talk or agree about something and it's not enough time since they did it last, simply ignore it
			if (ActionCallbackTimers[(int)callback] > Time.realtimeSinceStartup) {
				return;
			}

			// The cooldown is taken before the effect is checked, so a topic with no valid effect
			// still waits out the delay.
			ActionCallbackTimers[(int)callback] = Time.realtimeSinceStartup + squad_min_delay_topic_speak;
			
			switch (callback) {
				case ActionCallbackEnum.FleeExplosion:
					if (FleeExplosionEffect.isValid) {
						Effect.server.Run(FleeExplosionEffect.resourcePath, member.Entity, StringPool.Get("head"), Vector3.zero, Vector3.zero);	
					}
					break;
				case ActionCallbackEnum.TakeCover:
					if (TakeCoverEffect.isValid) {
						Effect.server.Run(TakeCoverEffect.resourcePath, member.Entity, StringPool.Get("head"), Vector3.zero, Vector3.zero);	
					}
					break;
				case ActionCallbackEnum.Aggro:
					if (AggroEffect.isValid) {
						Effect.server.Run(AggroEffect.resourcePath, member.Entity, StringPool.Get("head"), Vector3.zero, Vector3.zero);
						
						// Answers run back through OnActionCallback, so they obey the RespondOk
						// cooldown too; this one comes 1.5 to 3.5 seconds later.
						StartCoroutine(RespondOk(squad, member, 1.5f + Random.value * 2f));
					}
					break;
				case ActionCallbackEnum.Chatter:
					if (ChatterEffect.isValid) {
						Effect.server.Run(ChatterEffect.resourcePath, member.Entity, StringPool.Get("head"), Vector3.zero, Vector3.zero);
						
						// RespondChatter first drops out half the time, else waits 3 to 5 seconds.
						StartCoroutine(RespondChatter(squad, member, 3f + Random.value * 2f));						
					}
					break;
				case ActionCallbackEnum.Death:

					if (DeathEffect.isValid) {
						Effect.server.Run(DeathEffect.resourcePath, member.Entity, StringPool.Get("head"), Vector3.zero, Vector3.zero);
						
						// The response waits 1.5 to 2.5 seconds.
						StartCoroutine(RespondDeath(squad, member, 1.5f + Random.value * 1f));
					}
					break;
				case ActionCallbackEnum.RespondDeath:
					if (RespondDeathEffect.isValid) {
						Effect.server.Run(RespondDeathEffect.resourcePath, member.Entity, StringPool.Get("head"), Vector3.zero, Vector3.zero);
					}								
					break;
				case ActionCallbackEnum.RespondOk:
					if (RespondOkEffect.isValid) {
						Effect.server.Run(RespondOkEffect.resourcePath, member.Entity, StringPool.Get("head"), Vector3.zero, Vector3.zero);
					}								
					break;
				case ActionCallbackEnum.Reload:
					if (ReloadEffect.isValid) {
						Effect.server.Run(ReloadEffect.resourcePath, member.Entity, StringPool.Get("head"), Vector3.zero, Vector3.zero);
					}								
					break;
			}
			
		}

		public IEnumerator RespondOk(Squad squad, SquadMember member, float delay) {
			yield return CoroutineEx.waitForSeconds(delay);

			// Only the first other live member in list order answers; a lone member gets no reply.
			if (squad.Members.Count > 1) {
				foreach (SquadMember subMember in squad.Members) {
					if (subMember == member || subMember.Entity == null || subMember.Entity.enabled == false || subMember.Entity.IsDestroyed) {
						continue;
					}
					
					OnActionCallback(ActionCallbackEnum.RespondOk, squad, subMember);
					
					break;
				}
			}
		}

		public IEnumerator RespondDeath(Squad squad, SquadMember member, float delay) {
			yield return CoroutineEx.waitForSeconds(delay);

			if (squad.Members.Count > 1) {
				foreach (SquadMember subMember in squad.Members) {
					if (subMember == member || subMember.Entity == null || subMember.Entity.enabled == false || subMember.Entity.IsDestroyed) {
						continue;
					}
					
					OnActionCallback(ActionCallbackEnum.RespondDeath, squad, subMember);

					// only one person can answer this.
					break;
				}
			}
		}

		public IEnumerator RespondChatter(Squad squad, SquadMember member, float delay) {
			float initialChance = 0.5f;

			// Half of all chatter gets no reply, decided before any waiting.
			if (Random.value > initialChance) {
				yield break;
			}

			yield return CoroutineEx.waitForSeconds(delay);

			if (squad.Members.Count > 1) {
				foreach (SquadMember subMember in squad.Members) {
					if (subMember == member || subMember.Entity == null || subMember.Entity.enabled == false || subMember.Entity.IsDestroyed) {
						continue;
					}

					// With a valid chatter effect, 75% of replies play it directly without the
					// topic cooldown; the rest, and all replies without that effect, go through
					// RespondOk.
					if (ChatterEffect.isValid && Random.value < 0.75f) {
						Effect.server.Run(ChatterEffect.resourcePath, subMember.Entity, StringPool.Get("head"), Vector3.zero, Vector3.zero);
					} else {
						OnActionCallback(ActionCallbackEnum.RespondOk, squad, subMember);
					}

					break;
				}
			}
		}
		
		public PathInterestNode GetFirstPatrolPointInRange(Vector3 from, float minRange = 10f, float maxRange = 100f) {
			if (PatrolPointGroup == null) {
				return null;
			}
			
			// Child nodes are read once and cached; later changes under PatrolPointGroup are not
			// picked up.
			if (patrolPoints == null) {
				patrolPoints = new List<PathInterestNode>(PatrolPointGroup.GetComponentsInChildren<PathInterestNode>());
			}
			if (patrolPoints.Count == 0) {
				return null;
			}

			// Both bounds are inclusive and compared squared: the defaults 10 and 100 become 100
			// and 10000.
			float sqrMinRange = minRange * minRange;
			float sqrMaxRange = maxRange * maxRange;

			// Returns the first node in child order that is in range, not the nearest.
			foreach (PathInterestNode pathInterestNode in patrolPoints) {
				float sqrDistance = (pathInterestNode.transform.position - from).sqrMagnitude;
				if (sqrDistance >= sqrMinRange && sqrDistance <= sqrMaxRange) {
					return pathInterestNode;
				}
			}
			
			return null;
		}

		public PathInterestNode GetRandomPatrolPointInRange(Vector3 from, float minRange = 10f, float maxRange = 100f) {
			if (PatrolPointGroup == null) {
				return null;
			}
			
			if (patrolPoints == null) {
				patrolPoints = new List<PathInterestNode>(PatrolPointGroup.GetComponentsInChildren<PathInterestNode>());
			}
			if (patrolPoints.Count == 0) {
				return null;
			}
			
			float sqrMinRange = minRange * minRange;
			float sqrMaxRange = maxRange * maxRange;
			int iters = 0;
			
			// Draws with replacement, at most 20 times, so it may return null even when a node in
			// range exists.
			while (iters < 20) {
				PathInterestNode pathInterestNode = patrolPoints[Random.Range(0, patrolPoints.Count)];
				float sqrDistance = (pathInterestNode.transform.position - from).sqrMagnitude;
				if (sqrDistance >= sqrMinRange && sqrDistance <= sqrMaxRange) {
					return pathInterestNode;
				}
				
				iters++;
			}
			
			return null;
		}
	}
}
