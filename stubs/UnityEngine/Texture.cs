// Stand-in for UnityEngine.Texture, Texture2D and RenderTexture: sizes and settings only, no pixels.
namespace UnityEngine {
	public enum TextureFormat { ARGB32 = 5 }

	public enum TextureWrapMode { Clamp = 1 }

	public class Texture : Object {
		// set by the constructors, or by the host for loaded textures
		public int width { get; set; }
		public int height { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public sealed class Texture2D : Texture {
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
			this.width = width;
			this.height = height;
		}

		// no pixel data is kept
		public void ReadPixels(Rect source, int destX, int destY) {}
		public void Apply(bool updateMipmaps) {}
	}

	public sealed class RenderTexture : Texture {
		public RenderTexture(int width, int height, int depth) {
			this.width = width;
			this.height = height;
		}

		public static RenderTexture active { get; set; }
	}
}
