/*
 * Draws textures into a temporary render target and reads the result back as a new Texture2D.
 * Composite takes explicit TextureSpec layers. The ApplyFrame overloads derive an output size from
 * the frame and background, place the background with an Alignment, stretch the frame over the
 * whole output, and then reuse the same drawing path. Layers are drawn in array order, so later
 * ones cover earlier ones.
 */
using UnityEngine;
using eldalio.DIGUI;

namespace Brilarex.Utils
{
	public class TextureSpec
	{
		public Texture 		Tex;
		public Material		Mat;
		public Rect 		DrawRect;
		public Rect 		SrcRect;
		public RectOffset 	Border;
		
		public TextureSpec(Texture tex)
		{
			Tex 		= tex;
			Mat 		= null;
			// DrawRect defaults to the texture's full pixel size, or 1x1 when there is no texture.
			// SrcRect is in normalized texture space, so (0,0,1,1) samples the whole image.
			DrawRect 	= (Tex == null ? new Rect(0, 0, 1, 1) : new Rect(0, 0, Tex.width, Tex.height));
			SrcRect 	= new Rect(0, 0, 1, 1);
			Border 		= new RectOffset(0, 0, 0, 0);
		}
	}
	
	public class TextureCompositor
	{
		public static Texture2D ApplyFrame(Texture backgroundImage, Texture frame)
		{
			return PerformApplyFrame(backgroundImage, frame, -1, new Vector2(0.5f, 0.5f));
		}

		public static Texture2D ApplyFrame(Texture backgroundImage, Texture frame, Vector2 backgroundPivot)
		{
			return PerformApplyFrame(backgroundImage, frame, -1, backgroundPivot);
		}

		public static Texture2D ApplyFrame(Texture backgroundImage, Texture frame, int imageWidth)
		{
			return PerformApplyFrame(backgroundImage, frame, imageWidth, new Vector2(0.5f, 0.5f));
		}

		public static Texture2D ApplyFrame(Texture backgroundImage, Texture frame, int imageWidth, Vector2 backgroundPivot)
		{
			return PerformApplyFrame(backgroundImage, frame, imageWidth, backgroundPivot);
		}

		public static Texture2D Composite(int destWidth, int destHeight, params TextureSpec[] textureSpecs)
		{
			return PerformComposite(destWidth, destHeight, textureSpecs);
		}

		private static Texture2D PerformApplyFrame(Texture backgroundImage, Texture frame, int imageWidth, Vector2 backgroundPivot)
		{
			Texture bg 		= backgroundImage;
			Texture fr 		= frame;
			
			if (bg == null && fr == null)
			{
				return null;
			}
			
			// With only a frame given, the frame is drawn as a plain background with no overlay.
			if (bg == null)
			{
				bg = fr;
				fr = null;
			}
			
			int newImageHeight 	= 0;
			
			if (imageWidth < 0)
			{
				if (fr != null)
				{
					// For a 1000x500 frame, a 2000-wide background gives a 2000x1000 output, while
					// an 800-wide one keeps 1000x500. A 500x1000 frame over a 1500-high background
					// gives 750x1500.
					if (fr.width >= fr.height)
					{
						float aspectHeightWidth	= (float)fr.height / (float)fr.width;
						
						imageWidth 		= bg.width <= fr.width ? fr.width : bg.width;
						newImageHeight 	= imageWidth != fr.width ? (int)(aspectHeightWidth * imageWidth) : fr.height;
					}
					else
					{
						float aspectWidthHeight	= (float)fr.width / (float)fr.height;
						
						newImageHeight	= bg.height <= fr.height ? fr.height : bg.height;
						imageWidth 		= newImageHeight != fr.height ? (int)(aspectWidthHeight * newImageHeight) : fr.width;
					}
				}
				else
				{
					imageWidth 		= bg.width;
					newImageHeight 	= bg.height;
				}
			}
			else
			{
				// With an explicit width, the height follows the frame's aspect, or the
				// background's when there is no frame: width 600 with a 1000x500 frame gives
				// 600x300.
				float aspect 		= (fr != null ? (float)fr.height / (float)fr.width : (float)bg.height / (float)bg.width);
				newImageHeight 		= (int)(aspect * imageWidth);
			}
			
			// RenderTexture with background image only
			if (fr == null)
			{
				TextureSpec backgroundOnly = new TextureSpec(bg);
				backgroundOnly.DrawRect = new Rect(0, 0, imageWidth, newImageHeight);
				return Composite(imageWidth, newImageHeight, new TextureSpec[]{backgroundOnly});
			}

			TextureSpec background = new TextureSpec(bg);
			TextureSpec foreground = new TextureSpec(fr);

			foreground.DrawRect.width = imageWidth;
			foreground.DrawRect.height = newImageHeight;

			// The background's placement comes from Alignment, using its own pixel size,
			// AspectFill and the given pivot, evaluated over the output rectangle.
			Alignment alignment 		= new Alignment();
			alignment.Dimensions 		= new Vector2(bg.width, bg.height);
			alignment.Pivot 			= backgroundPivot;
			alignment.RatioBehaviour 	= RatioType.AspectFill;
			alignment.RelativeRect 		= new Rect(0.5f, 0.5f, 1, 1);
            
			background.DrawRect 		= alignment.GetCalculatedRect(new Rect(0, 0, imageWidth, newImageHeight));
			
			return PerformComposite(imageWidth, newImageHeight, new TextureSpec[]{background, foreground});
		}
		
		private static Texture2D PerformComposite(int destWidth, int destHeight, params TextureSpec[] textureSpecs)
		{
			if (textureSpecs == null || textureSpecs.Length == 0)
			{
				return null;
			}

            Rect destinationRect        = new Rect(0, 0, destWidth, destHeight);
			RenderTexture renTex        = RenderTexture.GetTemporary(destWidth, destHeight);
			RenderTexture oldRT         = RenderTexture.active;
            RenderTexture.active        = renTex;
            GL.PushMatrix();
            // Bottom is the height and top is 0, so y grows downward and DrawRect values map
            // straight to pixel rows counted from the top.
            GL.LoadPixelMatrix(destinationRect.x, destinationRect.width, destinationRect.height, destinationRect.y);
            GL.Clear(true, true, Color.clear);
			
			for (int i = 0; i < textureSpecs.Length; ++i)
			{
				DrawTexSpec(textureSpecs[i]);
			}

            GL.PopMatrix();
            
            Texture2D directOutput      = new Texture2D(destWidth, destHeight);
            // ReadPixels copies from the active render texture, so it must run before the previous
            // target is restored and the temporary one is released.
            directOutput.ReadPixels(destinationRect, 0, 0);
            directOutput.Apply(false);
            
            RenderTexture.active        = oldRT;
            RenderTexture.ReleaseTemporary(renTex);
            return directOutput;
		}

		private static void DrawTexSpec(TextureSpec toDraw)
		{
			// Null specs and specs without a texture are skipped, so the remaining layers still
			// draw.
			if (toDraw == null)
			{
				return;
			}

			if (toDraw.Tex == null)
			{
				return;
			}

			Graphics.DrawTexture(toDraw.DrawRect, toDraw.Tex, 
					toDraw.SrcRect, 
					toDraw.Border.left, toDraw.Border.right, toDraw.Border.top, toDraw.Border.bottom, 
					toDraw.Mat);
		}
	}
}
