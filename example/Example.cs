using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>
/// Calls the library on one file: whether the path can be used, its last write time through the
/// native timestamp layout, and its first 16 bytes through AES-128 with the shared key.
/// </summary>
internal static class Example
{
	private unsafe static int Main(string[] args)
	{
		string path = args[0];
		bool accessible = Module.IsPathAccessible(path);
		Console.WriteLine("accessible: " + accessible);
		if (!accessible)
		{
			return 1;
		}

		NativeTimestamp timestamp;
		DateTime lastWrite = File.GetLastWriteTimeUtc(path);
		Module.WriteNativeTimestamp(&timestamp, ref lastWrite, true);
		Console.WriteLine("last write (UTC): " + Module.ReadNativeTimestamp(&timestamp, true).ToString("yyyy-MM-dd HH:mm:ss.ff"));

		byte[] block = new byte[16];
		using (FileStream stream = File.OpenRead(path))
		{
			stream.Read(block, 0, 16);
		}
		byte[] data = (byte[])block.Clone();
		byte[] iv = new byte[16];
		fixed (byte* ivPointer = iv)
		fixed (byte* dataPointer = data)
		{
			Module.TransformAesBlock(ivPointer, (byte*)Module.GetKeyBuffer(), dataPointer, 16, true);
			Console.WriteLine("encrypted: " + BitConverter.ToString(data).Replace("-", ""));
			Module.TransformAesBlock(ivPointer, (byte*)Module.GetKeyBuffer(), dataPointer, 16, false);
		}
		Console.WriteLine("decrypts back: " + data.SequenceEqual(block));
		return 0;
	}
}
