// Stand-in for the native GPU plugin: each request stays pending until the render event, the
// function from RustNative.Graphics.GetRenderEventFunc() that GL.IssuePluginEvent calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GPU
{
	public abstract class Request {
		internal static readonly List<Request> pending = new List<Request>();
		public bool Completed { get; private set; }
		public bool Succeeded { get; private set; }
		public bool Failed => Completed && !Succeeded;

		protected Request() { pending.Add(this); }

		internal void Complete() {
			Succeeded = Run();
			Completed = true;
		}

		protected abstract bool Run();
	}

	public class CreateTextureRequest : Request {
		readonly int width, height, mips;
		readonly TextureFormat format;
		readonly bool linear;
		public Texture2D Texture { get; private set; }

		public CreateTextureRequest(int width, int height, int mips, TextureFormat format, bool linear) {
			this.width = width;
			this.height = height;
			this.mips = mips;
			this.format = format;
			this.linear = linear;
		}

		protected override bool Run() {
			if (width <= 0 || height <= 0) return false;
			Texture = new Texture2D(width, height, format, mips > 1, linear);
			return true;
		}
	}

	public class CopyRegionRequest : Request {
		readonly Texture dst, src;
		readonly int dstMip, dstX, dstY, srcMip, srcX, srcY, width, height;

		public CopyRegionRequest(Texture dst, int dstMip, int dstX, int dstY, Texture src, int srcMip, int srcX, int srcY, int width, int height) {
			this.dst = dst;
			this.dstMip = dstMip;
			this.dstX = dstX;
			this.dstY = dstY;
			this.src = src;
			this.srcMip = srcMip;
			this.srcX = srcX;
			this.srcY = srcY;
			this.width = width;
			this.height = height;
		}

		bool Fits(Texture t, int mip, int x, int y) => t != null && x >= 0 && y >= 0 && x + width <= t.width >> mip && y + height <= t.height >> mip;

		protected override bool Run() => Fits(dst, dstMip, dstX, dstY) && Fits(src, srcMip, srcX, srcY);
	}
}

namespace RustNative
{
	public static class Graphics {
		public static Action<int> GetRenderEventFunc() => eventID => {
			foreach (GPU.Request request in GPU.Request.pending) request.Complete();
			GPU.Request.pending.Clear();
		};
	}
}
