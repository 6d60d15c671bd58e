/*
 * Holds each member's manager, squad and entity links used by SquadManager.
 */
namespace Rust.Ai
{
	public class SquadMember : FacepunchBehaviour
	{
		public SquadManager Manager { get; set; }
		public Squad Squad { get; set; }
		public BaseEntity Entity { get; set; }

		private float NextSpeakTime;
	}
}
