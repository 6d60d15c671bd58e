/*
 * Checks SquadManager on members lined up along the x axis: grouping by nearness, leaving and
 * joining after moves, merging, removal until no squad is left, closest-squad search, the aggro
 * callout and patrol point picks. NewManager gives a path only to the aggro and respond_ok refs,
 * and AddMember names each member after its x. Changes are driven by Engine.Frame(1f) or by
 * calling Tick directly.
 */
using System.Text.RegularExpressions;
using Rust.Ai;
using UnityEngine;
using Xunit;

public class SquadManagerTests
{
	static SquadManager NewManager() {
		SquadManager manager = new GameObject("SquadManager").AddComponent<SquadManager>();
		manager.FleeExplosionEffect = manager.TakeCoverEffect = manager.ChatterEffect = manager.DeathEffect = new GameObjectRef();
		manager.RespondDeathEffect = manager.ReloadEffect = new GameObjectRef();
		manager.AggroEffect = new GameObjectRef { resourcePath = "aggro.prefab" };
		manager.RespondOkEffect = new GameObjectRef { resourcePath = "respond_ok.prefab" };
		return manager;
	}

	static SquadMember AddMember(SquadManager manager, float x) {
		GameObject go = new GameObject("Member" + x);
		go.transform.position = new Vector3(x, 0f, 0f);
		SquadMember member = go.AddComponent<SquadMember>();
		member.Entity = go.AddComponent<BaseEntity>();
		member.Manager = manager;
		manager.Add(member);
		return member;
	}

	[Fact]
	public void MembersJoinAndLeaveSquadsUntilTheLastIsDisbanded() {
		SquadManager manager = NewManager();
		// Members at 0, 2 and 4 are expected to share one squad and the one at 40 to get the
		// second.
		SquadMember a = AddMember(manager, 0f), b = AddMember(manager, 2f), c = AddMember(manager, 4f), far = AddMember(manager, 40f);
		Assert.Equal(2, manager.Squads.Count);
		Assert.Equal(new[] { a, b, c }, a.Squad.Members);
		Assert.True(manager.IsTicking);

		BasePlayer near = new GameObject("Near").AddComponent<BasePlayer>(), away = new GameObject("Away").AddComponent<BasePlayer>();
		near.transform.position = new Vector3(10f, 0f, 0f);
		away.transform.position = new Vector3(20f, 0f, 0f);
		// Once b leaves, the squad's centre is at 2, so the player at 10 is 8 away and is expected
		// to count while the one at 20, 18 away, is not.
		BasePlayer.activePlayerList.AddRange(new[] { near, away });
		b.transform.position = new Vector3(-30f, 0f, 0f);
		Engine.Frame(1f);
		// Cleared at once so the static list does not carry players into later tests.
		BasePlayer.activePlayerList.Clear();
		Assert.Null(b.Squad);
		Assert.Contains(b, manager.SquadlessMembers);
		Assert.Equal(new[] { a, c }, a.Squad.Members);
		Assert.Equal(new[] { near }, a.Squad.NearbyEnemies);

		manager.Remove(a);
		manager.Remove(c);
		manager.Remove(far);
		// One frame after every member is removed, no squad is expected to remain and ticking to
		// stop.
		Engine.Frame(1f);
		Assert.Empty(manager.Squads);
		Assert.False(manager.IsTicking);
	}

	[Fact]
	public void SquadlessMemberInRangeOfTwoSquadsJoinsTheFirstOnly() {
		SquadManager manager = NewManager();
		SquadMember a = AddMember(manager, 0f), b = AddMember(manager, 20f), c = AddMember(manager, 10f);
		// c at 10 is as near the squad at 0 as the one at 20, yet after Remove and Tick it must
		// sit in a's squad and no other.
		manager.Remove(c);
		manager.Tick();
		Assert.Single(manager.Squads, squad => squad.Members.Contains(c));
		Assert.Same(a.Squad, c.Squad);
		Assert.DoesNotContain(c, manager.SquadlessMembers);
	}

	[Fact]
	public void MergedMembersBelongToTheSquadTheyJoined() {
		SquadManager manager = NewManager();
		SquadMember a = AddMember(manager, 0f), b = AddMember(manager, 10f), c = AddMember(manager, 30f);
		// Moving c from 30 to 5 is expected to fold all three members into one squad over two
		// ticks, after which removing c must also take it out of that squad.
		c.transform.position = new Vector3(5f, 0f, 0f);
		manager.Tick();
		manager.Tick();
		Squad merged = Assert.Single(manager.Squads);
		Assert.Same(merged, c.Squad);
		manager.Remove(c);
		Assert.DoesNotContain(c, merged.Members);
	}

	[Fact]
	public void ClosestSquadIsFoundBySquaredDistance() {
		SquadManager manager = NewManager();
		Assert.Null(manager.GetSquadClosestToPoint(Vector3.zero, out float none));
		Assert.Equal(float.MaxValue, none);
		AddMember(manager, 0f);
		SquadMember far = AddMember(manager, 40f);
		Assert.Same(far.Squad, manager.GetSquadClosestToPoint(new Vector3(30f, 0f, 0f), out float distSqr));
		// Squads sit at 0 and 40; from 30 the nearer one is 10 away, reported squared as 100.
		Assert.Equal(100f, distSqr);
	}

	[Fact]
	public void AggroPlaysOnceInItsCooldownAndAnotherMemberRepliesLater() {
		SquadManager manager = NewManager();
		SquadMember caller = AddMember(manager, 0f);
		AddMember(manager, 2f);
		string call = TestHost.Capture(() => {
			// Two calls within the cooldown must still give one aggro effect, and the reply from
			// the member at 2 comes only in the next three frames.
			manager.OnActionCallback(SquadManager.ActionCallbackEnum.Aggro, caller.Squad, caller);
			manager.OnActionCallback(SquadManager.ActionCallbackEnum.Aggro, caller.Squad, caller);
			Engine.Frame(1f);
		});
		Assert.Single(Regex.Matches(call, "Effect aggro.prefab on Member0"));
		Assert.DoesNotContain("respond_ok", call);

		string reply = TestHost.Capture(() => {
			for (int i = 0; i < 3; i++) Engine.Frame(1f);
		});
		Assert.Contains("Effect respond_ok.prefab on Member2", reply);
	}

	[Fact]
	public void PatrolPointsAreChosenWithinRange() {
		SquadManager manager = NewManager();
		manager.PatrolPointGroup = new GameObject("PatrolPoints").transform;
		foreach (float x in new[] { 5f, 50f, 150f }) {
			GameObject node = new GameObject("PatrolPoint" + x);
			node.AddComponent<PathInterestNode>();
			node.transform.position = new Vector3(x, 0f, 0f);
			node.transform.SetParent(manager.PatrolPointGroup);
		}
		// From the origin, the node at 5 is expected to be too near and the one at 150 to be
		// passed over, leaving 50; from 1000 none is in range.
		Assert.Equal("PatrolPoint50", manager.GetFirstPatrolPointInRange(Vector3.zero).gameObject.name);
		Assert.Null(manager.GetFirstPatrolPointInRange(new Vector3(1000f, 0f, 0f)));
		Assert.NotEqual("PatrolPoint5", manager.GetRandomPatrolPointInRange(Vector3.zero, 10f, 200f).gameObject.name);
	}
}
