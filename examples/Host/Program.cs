// The engine's part for the project's scripts: creates the objects, sets their fields as a scene
// would, runs frames and prints what each job returns.
using Rust.Ai;
using UnityEngine;

static class Program
{
	static void Main() {
		Vector3 aim = new Vector3(0f, 0f, 1f);
		for (int i = 0; i < 2; i++) {
			Debug.Log("Aim cone 4, inside: " + AimConeUtil.GetModifiedAimConeDirection(4f, aim));
			Debug.Log("Aim cone 4, on the rim: " + AimConeUtil.GetModifiedAimConeDirection(4f, aim, false));
		}
		Debug.Log("Aim cone 4 rotation: " + AimConeUtil.GetAimConeQuat(4f));

		GameObject camera = new GameObject("Camera");
		// The camera is built inactive so BlockCompress gets OnEnable only once lena is set, since
		// AddComponent on an active object sends OnEnable at once.
		camera.SetActive(false);
		camera.AddComponent<BlockCompress>().lena = new Texture2D(256, 256, TextureFormat.RGBA32, false);
		camera.SetActive(true);
		// The tests expect the first frame to draw every row except destTex2, which shows from the
		// second frame, after its GPU request completes.
		RunFrames(3, 1f / 30f);
		// OnDisable is expected to release the textures and materials that enabling made.
		camera.SetActive(false);

		SquadManager manager = new GameObject("SquadManager").AddComponent<SquadManager>();
		manager.FleeExplosionEffect = Effect("flee_explosion");
		manager.TakeCoverEffect = Effect("take_cover");
		manager.AggroEffect = Effect("aggro");
		manager.ChatterEffect = Effect("chatter");
		manager.DeathEffect = Effect("death");
		manager.RespondDeathEffect = Effect("respond_death");
		manager.RespondOkEffect = Effect("respond_ok");
		manager.ReloadEffect = Effect("reload");
		manager.PatrolPointGroup = new GameObject("PatrolPoints").transform;
		for (int i = 1; i <= 3; i++) {
			GameObject node = new GameObject("PatrolPoint" + i);
			node.AddComponent<PathInterestNode>();
			node.transform.position = new Vector3(i * 25f, 0f, 0f);
			node.transform.SetParent(manager.PatrolPointGroup);
		}

		// In the tests, members at 0, 2 and 4 share one squad and one at 40 gets its own.
		float[] xs = { 0f, 2f, 4f, 40f, 45f };
		SquadMember[] members = new SquadMember[xs.Length];
		for (int i = 0; i < xs.Length; i++) {
			GameObject scientist = new GameObject("Scientist" + i);
			scientist.transform.position = new Vector3(xs[i], 0f, 0f);
			members[i] = scientist.AddComponent<SquadMember>();
			members[i].Entity = scientist.AddComponent<BaseEntity>();
			members[i].Manager = manager;
			manager.Add(members[i]);
		}
		RunFrames(2, 1f);
		PrintSquads(manager);

		Debug.Log("Scientist1 moves to (-30, 0, 0)");
		// The tests expect a member moved this far to drop out of its squad into SquadlessMembers
		// on the next one-second frame.
		members[1].transform.position = new Vector3(-30f, 0f, 0f);
		RunFrames(1, 1f);
		PrintSquads(manager);
		Squad closest = manager.GetSquadClosestToPoint(new Vector3(50f, 0f, 0f), out float distSqr);
		Debug.Log("Squad closest to (50, 0, 0): " + closest.Position + ", squared distance " + distSqr);

		Debug.Log("Scientist3 calls Aggro");
		// The tests expect aggro only once per cooldown from the caller, and a respond_ok from
		// another member only after a few more one-second frames, hence four frames here.
		manager.OnActionCallback(SquadManager.ActionCallbackEnum.Aggro, members[3].Squad, members[3]);
		RunFrames(4, 1f);

		Debug.Log("First patrol point 10 to 100 from Scientist0: " + manager.GetFirstPatrolPointInRange(members[0].transform.position).gameObject.name);
	}

	/// <summary>
	/// A non-empty path makes the reference's isValid true.
	/// </summary>
	static GameObjectRef Effect(string name) => new GameObjectRef { resourcePath = "assets/effects/" + name + ".prefab" };

	static void RunFrames(int count, float seconds) {
		for (int i = 0; i < count; i++) {
			Engine.Frame(seconds);
			// Time.realtimeSinceStartup moves only through Engine.Frame, so this prints the sum of
			// the seconds run so far.
			Debug.Log("-- frame at " + Time.realtimeSinceStartup + " s");
		}
	}

	static void PrintSquads(SquadManager manager) {
		foreach (Squad squad in manager.Squads) {
			Debug.Log("Squad at " + squad.Position + ": " + string.Join(", ", squad.Members.ConvertAll(m => m.gameObject.name)));
		}
		Debug.Log("Squadless: " + string.Join(", ", manager.SquadlessMembers.ConvertAll(m => m.gameObject.name)));
	}
}
