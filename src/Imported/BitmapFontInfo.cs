/*
 * Plain data records: one holds a file name with two integer coordinates, the other a glyph's
 * bitmap index, origin, size, advance and bearing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Imported
{
    internal struct BitmapInfo
    {
        public string strFilename;
        public int nX;
        public int nY;
    };

    internal struct GlyphInfo
    {
        public int nBitmapID;
        public int nOriginX, nOriginY;
        public int nWidth, nHeight;
        public int nAdvanceWidth;
        public int nLeftSideBearing;
    };
}
