/*
 * Blends two textures pixel by pixel with blend factors like those of fixed-function graphics: the
 * result is t1 weighted by SrcFactor plus t2 weighted by DstFactor. The defaults give ordinary
 * alpha blending. Both inputs are first centered on a canvas of the larger width and height,
 * padded with transparent white, and the result is a new ARGB32 texture. BlendAndSaveTextures
 * stores that result and then writes it as PNG through SaveFile. BlendTextures on its own does not
 * store it, so SaveFile only has something to write after BlendAndSaveTextures has run.
 */
namespace JalbeVio.Graphics
{
    using System.IO;
    using UnityEngine;

    public class TextureBlender : TalreVia
    {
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

        public EBlendFactor SrcFactor
        {
            get { return m_SrcFactor; }
            set { m_SrcFactor = value; }
        }

        public EBlendFactor DstFactor
        {
            get { return m_DstFactor; }
            set { m_DstFactor = value; }
        }

        public void BlendAndSaveTextures(Texture2D t1, Texture2D t2, string path, string fileName)
        {
            m_OutputTexture = BlendTextures(t1, t2);
            SaveFile(path, fileName);
        }
        public Texture2D BlendTextures(Texture2D t1, Texture2D t2)
        {
            int i;
            // The canvas takes the larger size on each axis: a 64x32 and a 32x64 texture blend on
            // a 64x64 canvas.
            int w = Mathf.Max(t1.width, t2.width);
            int h = Mathf.Max(t1.height, t2.height);
            int s = w * h;
            
            Color[] c1 = GetPixels(t1, w, h);
            Color[] c2 = GetPixels(t2, w, h);
            Color[] c3 = new Color[s];

            Color p1, p2;
            Texture2D output = new Texture2D(w, h, TextureFormat.ARGB32, false);
            // t1 is always the source and t2 the destination. With the default factors and a
            // source alpha of 0.25, each pixel is c1 * 0.25 + c2 * 0.75.
            for (i = 0; i < s; i++)
            {
                p1 = ProcessColor(c1[i], c1[i], c2[i], m_SrcFactor);
                p2 = ProcessColor(c2[i], c1[i], c2[i], m_DstFactor);
                c3[i] = p1 + p2;
            }
            output.SetPixels(c3);
            output.Apply(false);

            return output;
        }
        public void SaveFile(string path, string fileName)
        {
            if (m_OutputTexture == null)
            {
                Logger.Log("Error", "TextureBlender.SaveFile - OutputTexture is still null");
                return;
            }

            byte[] png = m_OutputTexture.EncodeToPNG();

            DirectoryInfo directory = new DirectoryInfo(path);

            if (!directory.Exists)
            {
                directory.Create();
            }

            // Joins directory and file name with exactly one slash: "out" and "a.png" give
            // "out/a.png", and "out/" gives the same.
            if (path[path.Length-1] != '/')
            {
                path += '/' + fileName;
            }
            else
            {
                path = path + fileName;
            }

            // FileMode.Create overwrites any existing file, and the finally block closes the
            // stream even if Write throws.
            var stream = new FileStream(path, FileMode.Create, FileAccess.Write);
            try
            {
                stream.Write(png, 0, png.Length);
            }
            finally
            {
                stream.Close();
            }
        }

        /// <summary>
        /// Weights input, which is the source or the destination pixel, by a factor built from src
        /// and dest. Output starts as input, so a value outside the enum returns the pixel
        /// unchanged.
        /// </summary>
        private Color ProcessColor(Color input, Color src, Color dest, EBlendFactor blend)
        {
            Color output = input;
            float tmp;
            switch (blend)
            {
                case EBlendFactor.Zero:
                    output = m_Zero;
                    break;
                case EBlendFactor.One:
                    output = input;
                    break;
                case EBlendFactor.SrcColor:
                    output = input * src;
                    break;
                case EBlendFactor.InvSrcColor:
                    output = input * (m_One - src);
                    break;
                case EBlendFactor.SrcAlpha:
                    output = input * src.a;
                    break;
                case EBlendFactor.InvSrcAlpha:
                    output = input * (1 - src.a);
                    break;
                case EBlendFactor.DestAlpha:
                    output = input * dest.a;
                    break;
                case EBlendFactor.InvDestAlpha:
                    output = input * (1 - dest.a);
                    break;
                case EBlendFactor.DestColor:
                    output = input * dest;
                    break;
                case EBlendFactor.InvDestColor:
                    output = input * (m_One - dest);
                    break;
                case EBlendFactor.SrcAlphaSat:
                    // Only the color channels are scaled, and alpha is multiplied by 1: with src.a
                    // 0.8 and dest.a 0.6 the factor is min(0.8, 0.4) = 0.4.
                    tmp = Mathf.Min(src.a, 1 - dest.a);
                    output = input * new Color(tmp, tmp, tmp, 1);
                    break;
            }
            return output;
        }
        /// <summary>
        /// Centers the texture on a width by height canvas. For a canvas 64 wide and a texture 33
        /// wide, left is (64 - 33) / 2 = 15 and right is 47, so the odd padding column falls on the
        /// right. Pixels inside the box are visited in the same row order as texture.GetPixels
        /// returns them, so reading input sequentially places each one correctly.
        /// </summary>
        private Color[] GetPixels(Texture2D texture, int width, int height)
        {
            int i,j;
            int top = (height - texture.height) / 2;
            int bottom = top + texture.height -1;
            int left = (width - texture.width) / 2;
            int right = left + texture.width - 1;

            Color[] output = new Color[width * height];
            Color[] input = texture.GetPixels();
            int count = 0;

            for (j = 0; j < height; j++)
            {
                for (i = 0; i < width; i++)
                {
                    if (j < top || j > bottom || i < left || i > right)
                    {
                        output[j * width + i] = m_Padding;
                    }
                    else
                    {
                        output[j * width + i] = input[count++];
                    }
                }
            }
            return output;
        }

        private Texture2D m_OutputTexture;
        /// <summary>
        /// Source weighted by its alpha and destination by one minus that alpha, which is ordinary
        /// alpha blending.
        /// </summary>
        private EBlendFactor m_SrcFactor = EBlendFactor.SrcAlpha;
        private EBlendFactor m_DstFactor = EBlendFactor.InvSrcAlpha;
        private Color m_Zero = new Color(0, 0, 0, 0);
        private Color m_One = new Color(1, 1, 1, 1);
        /// <summary>
        /// Padding is white with zero alpha, so under the default factors it adds nothing where
        /// only one texture has pixels.
        /// </summary>
        private Color m_Padding = new Color(1, 1, 1, 0);
    }
}
