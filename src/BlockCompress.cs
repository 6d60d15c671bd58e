/*
 * Runs a block-compression test in edit and play mode. OnEnable checks float render texture
 * support, makes a hidden material from the BlockCompress shader and two quarter-size float render
 * textures, compresses one destination texture and requests a native DXT5 texture. Before each
 * camera render, both float textures are filled by shader pass 0 from lena. Pending native texture
 * and region-copy requests are then polled, and new copies from float textures to destinations are
 * issued. OnGUI lays out every texture in rows for visual comparison.
 */
using UnityEngine;
using GPU;

[ExecuteInEditMode]
public class BlockCompress : MonoBehaviour
{
    public Texture2D lena;
    int width;
    int height;
    RenderTexture sourceTex;
    RenderTexture sourceTex2;
    Texture2D destTex;
    Texture2D destTex2;
    GPU.CreateTextureRequest nativeDestTex2Request;
    Material blockCompressMat;

    RenderTexture temp;
    private GPU.CopyRegionRequest copyRequestDest;
    private GPU.CopyRegionRequest copyRequestDest2;

    void OnEnable()
    {
        // Without ARGBFloat support the component turns itself off and nothing else is created, so
        // the later null checks on the textures hold.
        if(!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBFloat))
        {
            Debug.LogError("Test format " + RenderTextureFormat.ARGBFloat + " is not supported on platform " + Application.platform + ".");
            enabled = false;
            return;
        }

        // HideAndDontSave keeps the material out of the scene and out of automatic cleanup, which
        // is why OnDisable destroys it explicitly.
        blockCompressMat = new Material(Shader.Find("Hidden/BlockCompress"));
        blockCompressMat.hideFlags = HideFlags.HideAndDontSave;

        // The lena texture must be assigned before the component is enabled; its size drives every
        // texture made here.
        width = lena.width;
        height = lena.height;

        // NOTE: I'm rendering a line of 4x1 blocks in sourceTex here (since we can only render one texture at a time)
        // In a real demo, we'd render a whole 4x4 grid of 4x4 blocks to fill the entire screen.
        sourceTex = new RenderTexture(width/4, height/4, 0, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Linear);
        // Each texel of the quarter-size targets stands for one 4x4 block, so a 256x256 image
        // gives 64x64 texels; an ARGBFloat texel and a DXT5 block are both 16 bytes.
        sourceTex.filterMode = FilterMode.Point;
        sourceTex.Create();
        // Clears colour only, not depth, to black.
        Graphics.SetRenderTarget(sourceTex);
        GL.Clear(false, true, Color.black);

        sourceTex2 = new RenderTexture(width/4, height/4, 0, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Linear);
        sourceTex2.filterMode = FilterMode.Point;
        sourceTex2.Create();

        // Compress(false) turns this texture into a block-compressed format using the
        // lower-quality path.
        destTex = new Texture2D(width, height, TextureFormat.ARGB32, false, false);
        destTex.filterMode = FilterMode.Point;
        destTex.Compress(false);


        // The native DXT5 texture is created asynchronously, full size with no mipmaps;
        // OnPreRender collects it once the request completes.
        nativeDestTex2Request = new GPU.CreateTextureRequest(width, height, 0, TextureFormat.DXT5, false);
    }

    void OnDisable()
    {
        // OnEnable makes all of these again, so what it made is released here, with a native
        // texture whose request completed but was not read yet.
        if (nativeDestTex2Request != null && nativeDestTex2Request.Succeeded)
        {
            destTex2 = nativeDestTex2Request.Texture;
        }
        // destTex2 is in this list so a native texture read just above is also destroyed; null
        // entries are skipped.
        foreach (Object o in new Object[] { blockCompressMat, sourceTex, sourceTex2, destTex, destTex2 })
        {
            if (o != null)
            {
                DestroyImmediate(o);
            }
        }
        // Leaves no stale reference, so after re-enabling, no copy starts until the new request
        // succeeds.
        destTex2 = null;
    }

    void OnPreRender()
    {
        // Both float textures exist only when OnEnable got past the format check.
        if(sourceTex != null && destTex != null)
        {
            // Turns off linear-to-sRGB conversion on write so the float values reach the render
            // textures unchanged.
            GL.sRGBWrite = false;


            // Both targets get the same shader pass; each holds the shader's output for lena at a
            // quarter of its size.
            Graphics.Blit(lena, sourceTex, blockCompressMat, 0);

            Graphics.Blit(lena, sourceTex2, blockCompressMat, 0);

        }

        // Polled once per frame; the request is dropped after reading, so a failed request leaves
        // destTex2 null and no copy into it ever starts.
        if (nativeDestTex2Request != null && nativeDestTex2Request.Completed)
        {
            destTex2 = nativeDestTex2Request.Succeeded ? nativeDestTex2Request.Texture : null;
            if (nativeDestTex2Request.Failed)
            {
                Debug.Log("nativeDestTex2Request FAILED");
            }
            nativeDestTex2Request = null;
        }

        // A finished copy is released here so the block below may issue the next one in this same
        // frame.
        if (copyRequestDest != null && copyRequestDest.Completed)
        {
            if (copyRequestDest.Failed)
            {
                Debug.Log("copyRequestDest FAILED ");
            }
            copyRequestDest = null;
        }

        if (copyRequestDest2 != null && copyRequestDest2.Completed)
        {
            if (copyRequestDest2.Failed)
            {
                Debug.Log("copyRequestDest2 FAILED ");
            }
            copyRequestDest2 = null;
        }

        // Copies wait until the native DXT5 texture exists, even though destTex is ready from
        // OnEnable.
        if (sourceTex != null && destTex != null && destTex2 != null)
        {
            // At most one copy per destination is in flight; once it completes, a new copy of the
            // width/4 by height/4 region from origin to origin is queued.
            if (copyRequestDest == null || copyRequestDest.Completed)
            {
                // copy to destination texture...
                copyRequestDest = new CopyRegionRequest(destTex, 0, 0, 0, sourceTex, 0, 0, 0, width / 4, height / 4);
            }
            if (copyRequestDest2 == null || copyRequestDest2.Completed)
            {
                // copy to destination texture...
                copyRequestDest2 = new CopyRegionRequest(destTex2, 0, 0, 0, sourceTex2, 0, 0, 0, width / 4, height / 4);
            }
        }

        // Make a call back on the render thread at the end of the frame (in batch of calls).
        GL.IssuePluginEvent(RustNative.Graphics.GetRenderEventFunc(), 0);
    }

    /// <summary>
    /// Row one shows lena, row two sourceTex and destTex, row three sourceTex2 and destTex2; each
    /// cell is lena's size and scales its texture to fit.
    /// </summary>
    void OnGUI()
    {
        float x = 0;
        float y = 0;
        if(lena != null)
        {
            Rect r = new Rect(x, y, width, height);
            GUI.DrawTexture(r, lena, ScaleMode.ScaleToFit, true);
            // The label names the texture format, so the compressed and float results can be told
            // apart.
            GUI.Label(r, "lena." + lena.format);
            x += width;
        }

        x = 0;
        y += height;
        if(sourceTex != null)
        {
            Rect r = new Rect(x, y, width, height);
            GUI.DrawTexture(r, sourceTex, ScaleMode.ScaleToFit, true);
            GUI.Label(r, "sourceTex." + sourceTex.format);
            x += width;
        }
        if(destTex != null)
        {
            Rect r = new Rect(x, y, width, height);
            GUI.DrawTexture(r, destTex, ScaleMode.ScaleToFit, true);
            GUI.Label(r, "destTex." + destTex.format);
            x += width;
        }

        x = 0;
        y += height;
        if (sourceTex2 != null)
        {
            Rect r = new Rect(x, y, width, height);
            GUI.DrawTexture(r, sourceTex2, ScaleMode.ScaleToFit, true);
            GUI.Label(r, "sourceTex2." + sourceTex2.format);
            x += width;
        }
        if (destTex2 != null)
        {
            Rect r = new Rect(x, y, width, height);
            // Alpha blending is off here, so destTex2 is drawn opaque whatever its alpha holds.
            GUI.DrawTexture(r, destTex2, ScaleMode.ScaleToFit, false);
            GUI.Label(r, "destTex2." + destTex2.format);
            x += width;
        }
    }
}
