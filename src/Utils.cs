/*
 * Writes one text line to a StreamWriter; F3DXChunk.write sends every tag line through it.
 */
using System.IO;

public static class Utils {
	public static void writeLineToStream(string line, StreamWriter stream) {
		stream.WriteLine(line);
	}
}
