// Stand-in for the ZK SDK's image helper BitmapFormat: writes a sensor's raw grey pixels as a BMP file.
using System;
using System.IO;

namespace libzkfpcsharp
{
    public static class BitmapFormat
    {
        /// <summary>
        /// Writes an 8-bit grey BMP (rows bottom-up, padded to 4 bytes) of the pixels to stream.
        /// </summary>
        public static void GetBitmap(byte[] buffer, int width, int height, ref MemoryStream stream)
        {
            var rowSize = (width + 3) / 4 * 4;
            var offset = 14 + 40 + 256 * 4;
            var writer = new BinaryWriter(stream);
            writer.Write((byte)'B');
            writer.Write((byte)'M');
            writer.Write(offset + rowSize * height);
            writer.Write(0);
            writer.Write(offset);
            writer.Write(40);
            writer.Write(width);
            writer.Write(height);
            writer.Write((short)1);
            writer.Write((short)8);
            writer.Write(0);
            writer.Write(rowSize * height);
            writer.Write(0);
            writer.Write(0);
            writer.Write(256);
            writer.Write(0);
            for (int i = 0; i < 256; i++)
                writer.Write(new[] { (byte)i, (byte)i, (byte)i, (byte)0 });
            var padding = new byte[rowSize - width];
            for (int y = height - 1; y >= 0; y--)
            {
                writer.Write(buffer, y * width, width);
                writer.Write(padding);
            }
            writer.Flush();
            stream.Position = 0;
        }
    }
}
