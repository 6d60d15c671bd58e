// Stand-ins for the game around the project's files: its entities, effects and string pool.
using System.Collections.Generic;
using UnityEngine;

public class BaseEntity : MonoBehaviour {
	public bool IsDestroyed;
}

public class BasePlayer : BaseEntity {
	public static List<BasePlayer> activePlayerList = new List<BasePlayer>();
}

public class GameObjectRef {
	public string resourcePath;
	public bool isValid => !string.IsNullOrEmpty(resourcePath);
}

public class Effect {
	public static class server {
		public static void Run(string strName, BaseEntity ent, uint boneID, Vector3 posLocal, Vector3 normLocal) {
			Debug.Log("Effect " + strName + " on " + ent.gameObject.name);
		}
	}
}

public static class StringPool {
	static readonly Dictionary<string, uint> ids = new Dictionary<string, uint>();

	public static uint Get(string str) {
		if (!ids.TryGetValue(str, out uint id)) ids[str] = id = (uint)ids.Count + 1;
		return id;
	}
}

public class SpawnGroup : MonoBehaviour { }

public class PathInterestNode : MonoBehaviour { }
