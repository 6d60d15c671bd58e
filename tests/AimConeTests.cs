/*
 * Checks AimConeUtil with a 4-degree cone over 200 calls each: the default direction must stay
 * within 2√2 degrees of the input and sometimes fall under 1.5, the false variant must land 2
 * degrees off, give or take 0.01, and GetAimConeQuat(4) may turn forward by at most 2√2 degrees.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AimConeTests
{
	/// <summary>
	/// Neither vector needs unit length, since atan2 of the cross product's length over the dot
	/// product divides out both lengths.
	/// </summary>
	static double AngleBetween(Vector3 a, Vector3 b) {
		double cx = a.y * b.z - a.z * b.y, cy = a.z * b.x - a.x * b.z, cz = a.x * b.y - a.y * b.x;
		return Math.Atan2(Math.Sqrt(cx * cx + cy * cy + cz * cz), a.x * b.x + a.y * b.y + a.z * b.z) * 180.0 / Math.PI;
	}

	[Fact]
	public void DirectionStaysInsideTheConeOrOnItsRim() {
		Vector3 input = new Vector3(0f, 0.8f, 0.6f);
		List<double> inside = new List<double>();
		for (int i = 0; i < 200; i++) {
			inside.Add(AngleBetween(input, AimConeUtil.GetModifiedAimConeDirection(4f, input)));
			Assert.InRange(AngleBetween(input, AimConeUtil.GetModifiedAimConeDirection(4f, input, false)), 1.99, 2.01);
		}
		Assert.All(inside, angle => Assert.InRange(angle, 0.0, 2.0 * Math.Sqrt(2.0)));
		Assert.Contains(inside, angle => angle < 1.5);
	}

	[Fact]
	public void RotationTurnsForwardWithinTheCone() {
		Vector3 forward = Vector3.forward;
		for (int i = 0; i < 200; i++) {
			Assert.InRange(AngleBetween(forward, AimConeUtil.GetAimConeQuat(4f) * forward), 0.0, 2.0 * Math.Sqrt(2.0));
		}
	}
}
