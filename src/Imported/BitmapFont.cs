using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Imported
{
    /// <summary>
    /// A font drawn from bitmaps. The font's XML names its bitmaps and gives each glyph's place in a
    /// bitmap and its metrics; text is drawn glyph by glyph from those bitmaps.
    /// </summary>
    internal class BitmapFont
    {
        string strFolder;                                   //Folder of the font file, for its bitmaps
        BitmapInfo[] Bitmaps;                               //Bitmaps by id
        Dictionary<char, GlyphInfo> Glyphs;                 //Glyphs by character
        Texture2D[] Textures;                               //Bitmaps as textures, by id
        SpriteBatch spriteBatch;                            //Sprite batch to draw with
        int nLineHeight;                                    //Line spacing in pixels

        /// <summary>
        /// Reads the font's XML: its line height, its bitmaps and its glyphs.
        /// </summary>
        /// <param name="strFilename">The font file, relative to the program</param>
        public BitmapFont(string strFilename)
        {
            strFolder = strFilename.Substring(0, strFilename.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            XmlDocument doc = new XmlDocument();
            using (Stream stream = TitleContainer.OpenStream(strFilename))
                doc.Load(stream);

            nLineHeight = GetInt(doc.DocumentElement, "lineheight");
            XmlNodeList bitmaps = doc.GetElementsByTagName("bitmap");
            Bitmaps = new BitmapInfo[bitmaps.Count];
            foreach (XmlElement node in bitmaps)
            {
                BitmapInfo bitmap;
                bitmap.strFilename = node.GetAttribute("name");
                bitmap.nX = GetInt(node, "width");
                bitmap.nY = GetInt(node, "height");
                Bitmaps[GetInt(node, "id")] = bitmap;
            }

            Glyphs = new Dictionary<char, GlyphInfo>();
            foreach (XmlElement node in doc.GetElementsByTagName("glyph"))
            {
                GlyphInfo glyph;
                glyph.nBitmapID = GetInt(node, "bm");
                glyph.nOriginX = GetInt(node, "x");
                glyph.nOriginY = GetInt(node, "y");
                glyph.nWidth = GetInt(node, "w");
                glyph.nHeight = GetInt(node, "h");
                glyph.nAdvanceWidth = GetInt(node, "aw");
                glyph.nLeftSideBearing = GetInt(node, "lsb");
                Glyphs[(char)GetInt(node, "c")] = glyph;
            }
        }

        static int GetInt(XmlElement node, string name)
        {
            return int.Parse(node.GetAttribute(name));
        }

        /// <summary>
        /// Line spacing in pixels
        /// </summary>
        public int LineHeight
        {
            get { return nLineHeight; }
        }

        /// <summary>
        /// Makes what needs the device: the bitmaps as textures and the sprite batch.
        /// </summary>
        public void Reset(GraphicsDevice graphicsDevice)
        {
            Textures = new Texture2D[Bitmaps.Length];
            for (int i = 0; i < Bitmaps.Length; i++)
                using (Stream stream = TitleContainer.OpenStream(strFolder + Bitmaps[i].strFilename))
                    Textures[i] = Texture2D.FromStream(graphicsDevice, stream);
            spriteBatch = new SpriteBatch(graphicsDevice);
        }

        /// <summary>
        /// Draws text with its top left at (x, y) in the given colour.
        /// </summary>
        public void DrawString(int x, int y, Color color, string text)
        {
            // The glyphs are white with alpha, not premultiplied, so the colour tints them.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            foreach (char c in text)
            {
                GlyphInfo glyph = Glyphs[c];
                spriteBatch.Draw(Textures[glyph.nBitmapID], new Vector2(x + glyph.nLeftSideBearing, y), new Rectangle(glyph.nOriginX, glyph.nOriginY, glyph.nWidth, glyph.nHeight), color);
                x += glyph.nAdvanceWidth;
            }
            spriteBatch.End();
        }

        /// <summary>
        /// The width of text in pixels
        /// </summary>
        public int MeasureString(string text)
        {
            int width = 0;
            foreach (char c in text)
                width += Glyphs[c].nAdvanceWidth;
            return width;
        }
    }
}
