/*
 * Drives BlockCompress through three 0.1-second frames and captures what each prints. The first
 * frame must draw lena, sourceTex, destTex and sourceTex2 on a 256-pixel grid but not destTex2,
 * which appears in the second, and the third must not report FAILED. Texture and material counts
 * must return to their earlier value after each disable.
 */
using UnityEngine;
using Xunit;

public class BlockCompressTests
{
	[Fact]
	public void DrawsThreeRowsAndDestTex2OnceItsRequestCompletes() {
		GameObject camera = new GameObject("Camera");
		camera.SetActive(false);
		camera.AddComponent<BlockCompress>().lena = new Texture2D(256, 256, TextureFormat.RGBA32, false);
		// Counted with lena already made, so only what enabling creates is compared.
		int live = Live();
		camera.SetActive(true);
		string first = TestHost.Capture(() => Engine.Frame(0.1f));
		string second = TestHost.Capture(() => Engine.Frame(0.1f));
		string third = TestHost.Capture(() => Engine.Frame(0.1f));
		camera.SetActive(false);

		Assert.Contains("(x:0, y:0, width:256, height:256) lena.RGBA32", first);
		Assert.Contains("(x:0, y:256, width:256, height:256) sourceTex.ARGBFloat", first);
		Assert.Contains("(x:256, y:256, width:256, height:256) destTex.DXT5", first);
		Assert.Contains("(x:0, y:512, width:256, height:256) sourceTex2.ARGBFloat", first);
		Assert.DoesNotContain("destTex2", first);
		Assert.Contains("(x:256, y:512, width:256, height:256) destTex2.DXT5", second);
		Assert.DoesNotContain("FAILED", third);

		// Each disable releases what the enable made, also the native texture not read yet.
		Assert.Equal(live, Live());
		camera.SetActive(true);
		Engine.Frame(0.1f);
		camera.SetActive(false);
		Assert.Equal(live, Live());
	}

	static int Live() => Resources.FindObjectsOfTypeAll<Texture>().Length + Resources.FindObjectsOfTypeAll<Material>().Length;
}
