/*
 * Turns a cone angle in degrees into random aim spread: a random point in the unit circle or
 * sphere scales pitch and yaw to at most half the angle, so 10 gives up to ±5 degrees.
 */
using UnityEngine;

public class AimConeUtil 
{
	public static Vector3 GetModifiedAimConeDirection(float aimCone, Vector3 inputVec, bool anywhereInside = true) {
		Quaternion lookRotation = Quaternion.LookRotation(inputVec);
		// The normalized offset lies on the circle's edge, so the spread is always the full
		// half-angle instead of anywhere inside it.
		Vector2 offset = anywhereInside ? Random.insideUnitCircle : Random.insideUnitCircle.normalized;
		return lookRotation * Quaternion.Euler(offset.x * aimCone * 0.5f, offset.y * aimCone * 0.5f, 0f) * Vector3.forward;
	}

	public static Quaternion GetAimConeQuat(float aimCone) {
		Vector3 insideUnitSphere = Random.insideUnitSphere;
		return Quaternion.Euler(insideUnitSphere.x * aimCone * 0.5f, insideUnitSphere.y * aimCone * 0.5f, 0f);
	}
}
