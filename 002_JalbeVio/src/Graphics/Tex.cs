/*
 * Static Unity texture helpers that work on CPU-side pixel arrays. Screenshot renders one camera
 * alone into a temporary RenderTexture, reads it back, rotates it to match the device orientation,
 * then restores the cameras and render target. BlendTextures pads both inputs onto a shared
 * centred canvas through GetPixels and combines them pixel by pixel with ProcessColor, in the
 * manner of GPU blend factors. Resize samples the source at scaled coordinates through an
 * interpolation function picked by delegate, then swaps in a new texture.
 */
using UnityEngine;

namespace JalbeVio.Graphics
{
	public static class Tex
	{

		#region Public Methods

		/// <summary>
		/// Every other camera is switched off during the render so only the given camera draws into
		/// the capture. The returned Texture2D is new and belongs to the caller.
		/// </summary>
		public static Texture2D Screenshot( Camera camera, DeviceOrientation deviceOrientation )
		{
			int width = Screen.width;
			int height = Screen.height;

			DeviceOrientation trueOrientation = deviceOrientation;

			//Sauvegarder et changer les settings pour la camera.
			RenderTexture backup = camera.targetTexture;
			RenderTexture rt = new RenderTexture( width, height, 24 );
			// Camera.allCameras lists the enabled cameras, so the loop at the end turns back on
			// the same set that was switched off here.
			Camera[] allCams = Camera.allCameras;
			foreach( Camera _cam in allCams )
				_cam.enabled = false;
			camera.enabled = true;
			camera.targetTexture = rt;
			camera.Render();

			//Activer le RenderTexture comme source pour le ReadPixels.
			RenderTexture.active = rt;

			//Sauvegarder les pixels du RenderTexture dans une Texture2D.
			Texture2D screenShot = new Texture2D( width, height, TextureFormat.RGB24, false );
			screenShot.ReadPixels( new Rect( 0, 0, width, height ), 0, 0, false );
			screenShot.Apply( false );

			// Portrait already matches the capture, so it skips the copy.
			if( trueOrientation != DeviceOrientation.Portrait ) {
				Texture2D temp;
				if ( trueOrientation == DeviceOrientation.PortraitUpsideDown ) {
					temp = new Texture2D( width, height, TextureFormat.RGB24, false );
					for( int x = 0; x < width; ++x ) {
						for( int y = 0; y < height; ++y ) {
							Color pixel = screenShot.GetPixel( x, y );
							// A 180-degree turn: pixel (0,0) lands on the opposite corner
							// (width-1, height-1).
							temp.SetPixel( width - 1 - x, height - 1 - y, pixel );
						}
					}
				}
				else {
					// Quarter turns swap the dimensions, so the result is height wide and width
					// tall.
					temp = new Texture2D( height, width, TextureFormat.RGB24, false );
					if( trueOrientation == DeviceOrientation.LandscapeLeft ) {
						for( int x = 0; x < width; ++x ) {
							for( int y = 0; y < height; ++y ) {
								Color pixel = screenShot.GetPixel( x, y );
								// With width 4 and height 2, pixel (0,0) goes to (0,3) and pixel
								// (3,1) goes to (1,0).
								temp.SetPixel( y, width - 1 - x, pixel );
							}
						}
					}
					else {
						// Every remaining orientation, LandscapeRight included, turns the other
						// way: pixel (x,y) goes to (height-1-y, x).
						for( int x = 0; x < width; ++x ) {
							for( int y = 0; y < height; ++y ) {
								Color pixel = screenShot.GetPixel( x, y );
								temp.SetPixel( height - 1 - y, x, pixel );
							}
						}
					}
				}

				temp.Apply( false );
				// The unrotated capture is destroyed at once because only the rotated copy is
				// returned.
				Object.DestroyImmediate( screenShot );
				screenShot = temp;
			}

			//Remettre les settings comme d'accoutumer pour la camera.
			camera.enabled = false;
			foreach( Camera _cam in allCams )
				_cam.enabled = true;
			camera.targetTexture = backup;
			// rt is still the active target up to here, so it is cleared from RenderTexture.active
			// before being destroyed.
			RenderTexture.active = null;

			//Détruire le RenderTexture.
			Object.DestroyImmediate( rt );

			return screenShot;
		}


		/// <summary>
		/// Default is ordinary alpha blending. With a source alpha of 0.25, each channel becomes
		/// 0.25*src + 0.75*dst.
		/// </summary>
		public static Texture2D BlendTextures( Texture2D src, Texture2D dst )
		{
			return BlendTextures( src, dst, EBlendFactor.SrcAlpha, EBlendFactor.InvSrcAlpha );
		}

		public static Texture2D BlendTextures( Texture2D src, Texture2D dst, EBlendFactor srcFactor, EBlendFactor dstFactor )
		{
			// A null input returns the other texture object itself, not a copy. Two nulls return
			// null.
			if( src == null )
				return dst;
			if( dst == null )
				return src;

			// The canvas takes the larger size on each axis. A 4x8 and an 8x4 texture blend on an
			// 8x8 canvas, each padded around its centre.
			int width = Mathf.Max( src.width, dst.width );
			int height = Mathf.Max( src.height, dst.height );
			int size = width * height;

			Color[] srcColors = GetPixels( src, width, height );
			Color[] dstColors = GetPixels( dst, width, height );
			Color[] output = new Color[size];

			Texture2D texture = new Texture2D( width, height, TextureFormat.ARGB32, false );

			for( int i = 0; i < size; i++ )
			{
				// Each side is scaled by its own factor, which may read both colours, and the two
				// products are summed like a GPU blend equation.
				Color source = ProcessColor( srcColors[i], srcColors[i], dstColors[i], srcFactor );
				Color dest = ProcessColor( dstColors[i], srcColors[i], dstColors[i], dstFactor );

				output[i] = source + dest;
			}

			texture.SetPixels( output );
			texture.Apply( false );
			return texture;
		}

		/// <summary>
		/// No Apply is made here, so the grey pixels reach the GPU only when the caller applies the
		/// texture.
		/// </summary>
		public static void ConvertToGreyScale( Texture2D texture )
		{
			Color[] pixels = texture.GetPixels();
			ConvertToGreyScale( ref pixels );
			texture.SetPixels( pixels );
		}

		public static void ConvertToGreyScale( ref Color[] colors )
		{
			for( int i = 0; i < colors.Length; i++ )
			{
				colors[i] = Matht.ConvertToGreyScale( colors[i] );
			}
		}

		public static void Resize( ref Texture2D texture, int width, int height, EInterpolation mode )
		{
			int srcWidth = texture.width;
			int srcHeight = texture.height;

			// An unchanged size returns early and leaves the reference pointing at the original
			// texture.
			if( width == srcWidth && height == srcHeight )
				return;

			// The ratios map output pixels to source space. Shrinking 100 pixels to 50 gives 2, so
			// output column 10 samples source x 20.
			float xRatio = ( float )srcWidth / ( float )width;
			float yRatio = ( float )srcHeight / ( float )height;

			Color[] srcColors = texture.GetPixels();
			int size = width * height;
			Color[] outputColors = new Color[size];

			ColorInterpolation interpolation = null;

			switch( mode )
			{
				case EInterpolation.Lineare:
					interpolation = LineareInterpolation;
					break;

				case EInterpolation.Bilineare:
					interpolation = BilineareInterpolation;
					break;

				// None, and any other value, fall back to nearest-lower sampling.
				default:
					interpolation = WithoutInterpolation;
					break;
			}

			for( int i = 0; i < width; ++i )
			{
				for( int j = 0; j < height; ++j )
				{
					float x = i * xRatio;
					float y = j * yRatio;

					// Output is row-major with width as the stride, the same layout GetPixels
					// returns, so SetPixels can take it directly.
					outputColors[j * width + i] = interpolation.Invoke( x, y, srcWidth, srcHeight, srcColors );
				}
			}

			// The ref parameter is pointed at a new texture in the source's format. The earlier
			// Texture2D object is not destroyed here.
			texture = new Texture2D( width, height, texture.format, false );
			texture.SetPixels( outputColors );
			texture.Apply();
		}

		public static void Resize( ref Texture2D texture, float fact, EInterpolation mode )
		{
			// Sizes are floored, so 101 pixels at a factor of 0.5 become 50.
			Resize( ref texture, Mathf.FloorToInt( texture.width * fact ), Mathf.FloorToInt( texture.height * fact ), mode );
		}

		public static void Resize( ref Texture2D texture, float widthFact, float heightFact, EInterpolation mode )
		{
			Resize( ref texture, Mathf.FloorToInt( texture.width * widthFact ), Mathf.FloorToInt( texture.height * heightFact ), mode );
		}
		#endregion

		#region Private Methods

		private static Color WithoutInterpolation( float x, float y, int srcWidth, int srcHeight, Color[] srcColors )
		{
			// Since i < width, x = i*xRatio stays below srcWidth, so the floored index stays
			// inside the source.
			return srcColors[Mathf.FloorToInt( y ) * srcWidth + Mathf.FloorToInt( x )];
		}

		/// <summary>
		/// Blends only along x, within source row y1. At x = 2.25 the result is 0.75 of column 2
		/// plus 0.25 of column 3.
		/// </summary>
		private static Color LineareInterpolation( float x, float y, int srcWidth, int srcHeight, Color[] srcColors )
		{
			//Xn1    -      X       -      Xn2
			//|                            |
			//|                            |
			//Yn1    |      P               |
			//|                            |
			//|                            |
			//Yn2    -                      -

			//Pour trouver la couleur du pixel P, il nous faut lerp entre les coulueurs de Xn1 et Xn2.
			//Pour cela, il nous faut les coordonnées x des points Xn1 et Xn2, ainsi que la position de P sur la distance de Xn1 à Xn2.

			//Afin d'éviter d'atteindre les bornes de srcWidth et srcHeight.
			int x1 = Mathf.FloorToInt( x );
			int y1 = Mathf.FloorToInt( y );
			int x2 = x1 + 1;
			int y2 = y1 + 1;
			// On the last column x2 is clamped onto x1, so the edge pixel blends with itself
			// instead of reading past the row.
			if( x2 >= srcWidth )
				x2 = srcWidth - 1;
			if( y2 >= srcHeight )
				y2 = srcHeight - 1;

			//Ratio de la position de x sur la distance de x1 à x2.
			float offX = x - x1;

			//On lerp les couleurs par rapport a la distance x.
			return srcColors[y1 * srcWidth + x1] * ( 1 - offX ) + srcColors[y1 * srcWidth + x2] * offX;
		}

		private static Color BilineareInterpolation( float x, float y, int srcWidth, int srcHeight, Color[] srcColors )
		{
			int x1 = Mathf.FloorToInt( x );
			int y1 = Mathf.FloorToInt( y );
			int x2 = x1 + 1;
			int y2 = y1 + 1;

			if( x2 >= srcWidth )
				x2 = srcWidth - 1;
			if( y2 >= srcHeight )
				y2 = srcHeight - 1;

			float offX = x - x1;
			float offY = y - y1;

			// The four weights always sum to 1. With offX 0.25 and offY 0.5 they are 0.375, 0.125,
			// 0.375 and 0.125.
			Color p1 = srcColors[y1 * srcWidth + x1] * ( 1 - offX ) * ( 1 - offY );
			Color p2 = srcColors[y1 * srcWidth + x2] * offX * ( 1 - offY );
			Color p3 = srcColors[y2 * srcWidth + x1] * ( 1 - offX ) * offY;
			Color p4 = srcColors[y2 * srcWidth + x2] * offX * offY;

			return p1 + p2 + p3 + p4;
		}

		/// <summary>
		/// Builds a width-by-height canvas with the texture centred on it and s_Padding everywhere
		/// else. width and height must be at least the texture's size, which BlendTextures ensures
		/// by taking the maximum.
		/// </summary>
		private static Color[] GetPixels( Texture2D texture, int width, int height )
		{
			//Output pixels.
			Color[] outputColors = new Color[width * height];

			if( texture != null )
			{
				//Input pixels.
				Color[] srcColors = texture.GetPixels();

				//On détermine comment sont centré les pixels du source dans la nouvelle image.
				int offH = ( height - texture.height ) / 2;
				// Integer division puts any odd leftover on the far side. A 5-row texture on 10
				// rows gets offH 2 and maxH 6, leaving 2 padding rows below and 3 above.
				int maxH = offH + texture.height - 1;

				int offW = ( width - texture.width ) / 2;
				int maxW = offW + texture.width - 1;

				//On previent le faite que on pourrais centrer la texture source.
				int k = 0;
				for( int j = 0; j < height; j++ )
				{
					for( int i = 0; i < width; i++ )
					{
						//Partie transparente si nous sommes en dehors du centre.
						if( j < offH || j > maxH || i < offW || i > maxW )
						{
							outputColors[j * width + i] = s_Padding;
							continue;
						}

						//Sinon on récupère la couleur.
						outputColors[j * width + i] = srcColors[k];

						// k advances only on copied pixels, so it walks the source array row by
						// row in step with the centred region.
						k++;
					}
				}
			}
			else
			{
				for( int j = 0; j < height; j++ )
				{
					for( int i = 0; i < width; i++ )
					{
						outputColors[j * width + i] = s_Padding;
					}
				}
			}

			return outputColors;
		}

		/// <summary>
		/// Returns input scaled by the chosen factor, where src and dst only supply that factor. A
		/// value not listed leaves input unchanged.
		/// </summary>
		private static Color ProcessColor( Color input, Color src, Color dst, EBlendFactor blend )
		{
			Color output = input;
			float tmp = 0f;

			switch( blend )
			{
				case EBlendFactor.Zero:
					output = s_Zero;
					break;

				case EBlendFactor.One:
					output = input;
					break;

				case EBlendFactor.SrcColor:
					output = input * src;
					break;

				case EBlendFactor.InvSrcColor:
					output = input * ( s_One - src );
					break;

				case EBlendFactor.SrcAlpha:
					output = input * src.a;
					break;

				case EBlendFactor.InvSrcAlpha:
					output = input * ( 1 - src.a );
					break;

				case EBlendFactor.DestAlpha:
					output = input * dst.a;
					break;

				case EBlendFactor.InvDestAlpha:
					output = input * ( 1 - dst.a );
					break;

				case EBlendFactor.DestColor:
					output = input * dst;
					break;

				case EBlendFactor.InvDestColor:
					output = input * ( s_One - dst );
					break;

				case EBlendFactor.SrcAlphaSat:
					// The colour channels are scaled by min(src.a, 1 - dst.a) and alpha keeps full
					// weight. For example, src.a 0.8 over dst.a 0.5 gives 0.5.
					tmp = Mathf.Min( src.a, 1 - dst.a );
					output = input * new Color( tmp, tmp, tmp, 1f );
					break;
			}

			return output;
		}
		#endregion

		#region Private Members

		private static readonly Color s_Zero = new Color( 0f, 0f, 0f, 0f );
		private static readonly Color s_One = new Color( 1f, 1f, 1f, 1f );
		/// <summary>
		/// Transparent white fills canvas areas that the texture does not cover.
		/// </summary>
		private static readonly Color s_Padding = new Color( 1f, 1f, 1f, 0f );

		/// <summary>
		/// One shared signature for the three samplers, so Resize can pick one before its loop.
		/// </summary>
		private delegate Color ColorInterpolation( float x, float y, int srcWitdh, int srcHeight, Color[] srcColors );

		public enum EBlendFactor
		{
			Zero,
			One,
			SrcColor,
			InvSrcColor,
			SrcAlpha,
			InvSrcAlpha,
			DestAlpha,
			InvDestAlpha,
			DestColor,
			InvDestColor,
			SrcAlphaSat,
		}

		public enum EInterpolation
		{
			None,
			Lineare,
			Bilineare,
		}

		#endregion
	}
}
