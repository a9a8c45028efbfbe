/*
 * Handles the packed point packet: a 4-byte point count, then all x values, all y values and all z
 * values as 16-bit entries, then per-channel color bytes. Helpers build web and local cache paths
 * for a node, and gunzip a file or a byte range into a buffer sized for the largest allowed
 * packet. Two decoders read the deinterleaved layout, one into 8-byte interleaved points with
 * RGB565 color and one into a positions block followed by a color block. Each decoder rejects
 * counts outside 0 to MAX_NUM_POINTS_PER_NODE with InvalidDataException, and buffers passed by ref
 * are replaced only when too small.
 */
using System;
using System.IO;
using System.IO.Compression;
using RalsaRo.Util;

namespace BimServer.Rendering.PointClouds.Loading
{
  public static class PointCloudPacketUtilities
  {
		//Asset package format
		// Points packed in the following format:
		// x1 x2 ... xn y1 y2 ... yn z1 z2 .. zn
		public static readonly int MAX_NUM_POINTS_PER_NODE = 65536; //Should never be hit unless stuff is corrupt

		public static readonly int BYTES_PER_COORDINATE_AXIS = 2; //lossy 16 bit
		public static readonly int NUMBER_OF_COORDINATE_AXES = 3; //xyz

		public static readonly int BYTES_PER_COLOR_CHANNEL_IN = 1; //lossy 8 bit

		public static readonly int NUMBER_OF_COLOR_CHANNELS_IN = 3; //rgb

		public static readonly int SIZE_OF_INT = 4; //size of an independent int

		/// <summary>
		/// Each point takes 2 * 3 coordinate bytes plus 1 * 3 color bytes, 9 in all, so the bound
		/// is 4 + 65536 * 9 = 589828 bytes.
		/// </summary>
		public static int MaxDecompressedFileSize
		{
			get {
				var numBytesPerPoint = BYTES_PER_COORDINATE_AXIS * NUMBER_OF_COORDINATE_AXES + BYTES_PER_COLOR_CHANNEL_IN * NUMBER_OF_COLOR_CHANNELS_IN;
				return (SIZE_OF_INT + MAX_NUM_POINTS_PER_NODE * (numBytesPerPoint));
			}
		}

		/// <summary>
		/// Matches DecodePointsByteArray's signature.
		/// </summary>
		public delegate int DecoderFunction(byte[] rawInputBytes, ref byte[] destBuffer, int colorMode);

		// Cache path of a node
		public static string WebCacheFilePath(PointRenderNode node)
		{
		  // A node at level 3 with key "1_2_0" gives CachePath + "3/1_2_0.gzip"; no separator is
		  // added before the level, so CachePath must end in one.
		  return node.PointGroup.CachePath + node.Level + "/" + node.Key + ".gzip";
		}


		public static string LocalCacheFilePath(PointRenderNode node, string cacheDir)
		{
		  if (cacheDir == null)
		  {
			return null;
		  }
		  // The web path is passed through MD5Tool.UrlSafe and the result is used as the file name
		  // inside cacheDir, so every node cached at a level sits directly in that level's folder.
		  return Path.Combine(cacheDir, MD5Tool.UrlSafe(WebCacheFilePath(node)));
		}

		//
		// local processed/packed cache file
		//
		public static int ReadPointsFileIntoByteArray(string sourceDirectory, int layer, string key, ref byte[] destbuffer, bool decompress = true)
		{
			var filesize = MaxDecompressedFileSize;
			if (destbuffer.Length < filesize)
			{
				destbuffer = new byte[filesize];
			}

			// The MemoryStream wraps destbuffer without growing, so content larger than the buffer
			// makes the copy throw instead of reallocating.
			using (var destination = new MemoryStream(destbuffer))
			{
				// Opens sourceDirectory/layer/key with ".gzip" when decompress is set, otherwise
				// ".bin", which is copied as is.
				using (var fileStream = new FileStream(sourceDirectory + "/" + layer + "/" + key + (decompress ? ".gzip" : ".bin"), FileMode.Open))
				{
					if (decompress)
					{
						using (GZipStream stream = new GZipStream(fileStream, CompressionMode.Decompress))
						{
							stream.CopyTo(destination);
						}
					} else {
						fileStream.CopyTo(destination);
					}
				}
			}
			// Returns the bound MaxDecompressedFileSize, not the number of bytes copied.
			return filesize;
		}

		public static int DecompressRawByteArray(byte[] srcbuffer, int length, ref byte[] destbuffer)
		{
			var filesize = MaxDecompressedFileSize;
			if (destbuffer.Length < filesize)
			{
				destbuffer = new byte[filesize];
			}

			// Uses the same fixed-size wrapping; the returned length is the stream position after
			// the copy, which is the real decompressed size.
			using (var destination = new MemoryStream(destbuffer))
			{
			    using (var mem = new MemoryStream(srcbuffer, 0, length))
				{
					using (GZipStream stream = new GZipStream(mem, CompressionMode.Decompress))
					{
						stream.CopyTo(destination);
						filesize = (int)destination.Position;
					}
				}
			}
			return filesize;
		}

		//Deinterleaved input and interleaved output with RGB565 color
		public static int DecodePointsByteArray(byte[] rawInputBytes, ref byte[] destBuffer, int colorMode)
		{
			using (var input = new MemoryStream(rawInputBytes))
			{
				input.Seek(0, SeekOrigin.Begin);
				var countBytes = new byte[SIZE_OF_INT]; //8 for Double
				input.Read(countBytes, 0, SIZE_OF_INT);
				int numPoints = BitConverter.ToInt32(countBytes, 0);
				if (numPoints < 0 || numPoints > MAX_NUM_POINTS_PER_NODE)
				{
					throw new InvalidDataException("Point count out of range: " + numPoints);
				}

				// Each point takes 8 output bytes: 6 for x, y and z and 2 for the RGB565 color.
				var bufferLength = numPoints * 8;
				if (destBuffer.Length < bufferLength)
				{
					destBuffer = new byte[bufferLength];
				}

				var colorByte = new byte[BYTES_PER_COLOR_CHANNEL_IN];
				var coordinateBytes = new byte[BYTES_PER_COORDINATE_AXIS];
				var axisBlockLength = numPoints * BYTES_PER_COORDINATE_AXIS;
				// With 1000 points, y starts at 4 + 2000, z at 4 + 4000, and color at 4 + 6000 =
				// 6004, with the green block 1000 bytes after red.
				var colorOffset = SIZE_OF_INT + axisBlockLength * NUMBER_OF_COORDINATE_AXES;

				using (var destination = new MemoryStream(destBuffer))
				{
					destination.Seek(0, SeekOrigin.Begin);

					for (int i = 0; i < numPoints; i++)
					{
						// x
						input.Seek(SIZE_OF_INT + i * BYTES_PER_COORDINATE_AXIS, SeekOrigin.Begin);
						input.Read(coordinateBytes, 0, BYTES_PER_COORDINATE_AXIS);
						destination.Write(coordinateBytes, 0, BYTES_PER_COORDINATE_AXIS); //16-bit to XYZ

						// y
						input.Seek(SIZE_OF_INT + i * BYTES_PER_COORDINATE_AXIS + axisBlockLength, SeekOrigin.Begin);
						input.Read(coordinateBytes, 0, BYTES_PER_COORDINATE_AXIS);
						destination.Write(coordinateBytes, 0, BYTES_PER_COORDINATE_AXIS); //16-bit to XYZ

						// z
						input.Seek(SIZE_OF_INT + i * BYTES_PER_COORDINATE_AXIS + axisBlockLength * 2, SeekOrigin.Begin);
						input.Read(coordinateBytes, 0, BYTES_PER_COORDINATE_AXIS);
						destination.Write(coordinateBytes, 0, BYTES_PER_COORDINATE_AXIS); //16-bit to XYZ

						// RGB
						ushort shortColor = 0;

						// Mode 3 packs the channels into RGB565: R=255, G=128, B=64 give 0xF800 +
						// (0x80 << 3 = 0x400) + (0x40 >> 3 = 0x08) = 0xFC08, written low byte
						// first as 0x08, 0xFC.
						if (colorMode == 3)
						{
							// R to RGB565
							input.Seek(colorOffset + i, SeekOrigin.Begin);
							input.Read(colorByte, 0, BYTES_PER_COLOR_CHANNEL_IN);
							shortColor += (ushort)((colorByte[0] & 0xf8) << 8);

							// G to RGB565
							input.Seek(colorOffset + numPoints * BYTES_PER_COLOR_CHANNEL_IN + i, SeekOrigin.Begin);
							input.Read(colorByte, 0, BYTES_PER_COLOR_CHANNEL_IN);
							shortColor += (ushort)((colorByte[0] & 0xfc) << 3);

							// B to RGB565
							input.Seek(colorOffset + numPoints * BYTES_PER_COLOR_CHANNEL_IN * 2 + i, SeekOrigin.Begin);
							input.Read(colorByte, 0, BYTES_PER_COLOR_CHANNEL_IN);
							shortColor += (ushort)((colorByte[0] & 0xf8) >> 3);
						}
						else if (colorMode == 1)
						{
							// Constant color
							input.Seek(colorOffset + i, SeekOrigin.Begin);
							input.Read(colorByte, 0, BYTES_PER_COLOR_CHANNEL_IN);
							// In mode 1 the single byte becomes the whole 16-bit value, so its
							// high byte is 0; any other mode writes color 0.
							shortColor += (ushort)(colorByte[0]);
						}

						destination.WriteByte((byte)(shortColor & 0xff));
						destination.WriteByte((byte)(shortColor >> 8));
					}
				}

				return bufferLength;
			}
		}

		/// <summary>
		/// Pairs the valid byte count with the point count so the GPU loader receives both.
		/// </summary>
		public class BufferLengthAndPointCount
		{
			public int BufferLength { get; set; }
			public int PointCount { get; set; }
		}

		public static BufferLengthAndPointCount DecodePointsByteArrayDeinterleavedColors(byte[] rawInputBytes, ref byte[] destBuffer, int colorMode)
		{
			using (var input = new MemoryStream(rawInputBytes))
			{
				input.Seek(0, SeekOrigin.Begin);
				var countBytes = new byte[SIZE_OF_INT]; //8 for Double
				input.Read(countBytes, 0, SIZE_OF_INT);
				int numPoints = BitConverter.ToInt32(countBytes, 0);
				if (numPoints < 0 || numPoints > MAX_NUM_POINTS_PER_NODE)
				{
					throw new InvalidDataException("Point count out of range: " + numPoints);
				}

				// Output holds every point's 6 position bytes first, then colorMode color bytes
				// per point: 1000 points in mode 3 give 9000 bytes with colors starting at 6000,
				// and mode 0 gives positions only.
				var bufferLength = numPoints * (BYTES_PER_COORDINATE_AXIS * NUMBER_OF_COORDINATE_AXES + BYTES_PER_COLOR_CHANNEL_IN * colorMode);
				if (destBuffer.Length < bufferLength)
				{
					destBuffer = new byte[bufferLength];
				}

				var colorByte = new byte[BYTES_PER_COLOR_CHANNEL_IN];
				var coordinateBytes = new byte[BYTES_PER_COORDINATE_AXIS];
				var axisBlockLength = numPoints * BYTES_PER_COORDINATE_AXIS;
				var colorOffset = SIZE_OF_INT + axisBlockLength * NUMBER_OF_COORDINATE_AXES;

				using (var destination = new MemoryStream(destBuffer))
				{
					destination.Seek(0, SeekOrigin.Begin);

					for (int i = 0; i < numPoints; i++)
					{
						// Explicit seeks are needed because the loop alternates between the
						// position block and the color block; point i's colors go to numPoints * 6
						// + i * colorMode, so point 10 of 1000 lands at 6030.
						destination.Seek(i * 6, SeekOrigin.Begin);
 
						// x
						input.Seek(SIZE_OF_INT + i * BYTES_PER_COORDINATE_AXIS, SeekOrigin.Begin);
						input.Read(coordinateBytes, 0, BYTES_PER_COORDINATE_AXIS);
						destination.Write(coordinateBytes, 0, BYTES_PER_COORDINATE_AXIS); //16-bit to XYZ

						// y
						input.Seek(SIZE_OF_INT + i * BYTES_PER_COORDINATE_AXIS + axisBlockLength, SeekOrigin.Begin);
						input.Read(coordinateBytes, 0, BYTES_PER_COORDINATE_AXIS);
						destination.Write(coordinateBytes, 0, BYTES_PER_COORDINATE_AXIS); //16-bit to XYZ

						// z
						input.Seek(SIZE_OF_INT + i * BYTES_PER_COORDINATE_AXIS + axisBlockLength * 2, SeekOrigin.Begin);
						input.Read(coordinateBytes, 0, BYTES_PER_COORDINATE_AXIS);
						destination.Write(coordinateBytes, 0, BYTES_PER_COORDINATE_AXIS); //16-bit to XYZ

						if (colorMode > 0)
						{
							destination.Seek(numPoints * 6 + i * colorMode, SeekOrigin.Begin);
						}

						if (colorMode == 3)
						{
							// R
							input.Seek(colorOffset + i, SeekOrigin.Begin);
							input.Read(colorByte, 0, BYTES_PER_COLOR_CHANNEL_IN);
							destination.WriteByte(colorByte[0]);

							// G
							input.Seek(colorOffset + numPoints + i, SeekOrigin.Begin);
							input.Read(colorByte, 0, BYTES_PER_COLOR_CHANNEL_IN);
							destination.WriteByte(colorByte[0]);

							// B
							input.Seek(colorOffset + numPoints*2 + i, SeekOrigin.Begin);
							input.Read(colorByte, 0, BYTES_PER_COLOR_CHANNEL_IN);
							destination.WriteByte(colorByte[0]);
						}
						else if (colorMode == 1)
						{
							// Constant color
							input.Seek(colorOffset + i, SeekOrigin.Begin);
							input.Read(colorByte, 0, BYTES_PER_COLOR_CHANNEL_IN);
							destination.WriteByte(colorByte[0]);
						}
					}
				}

				// BufferLength can be shorter than destBuffer, which may be larger from earlier
				// use, so callers must use it rather than the array length.
				return new BufferLengthAndPointCount { BufferLength = bufferLength, PointCount = numPoints };
			}
		}
	}
}
