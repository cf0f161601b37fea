/*
 * Property bag that Module.ReadRecordFromBuffer fills from one 592-byte NativeRecord; CreatedAt
 * and ModifiedAt come back as local times, and Title and Content come from 260-byte text fields.
 */
using System;

/// <summary>
/// A native file record unpacked by Module.ReadRecordFromBuffer.
/// </summary>
internal class BinaryHeader
{
	public byte Version { get; set; }

	public uint Flags { get; set; }

	public int Position { get; set; }

	public uint Alignment { get; set; }

	public long Timestamp { get; set; }

	public long Size { get; set; }

	public bool IsReadOnly { get; set; }

	public bool IsHidden { get; set; }

	public bool IsArchived { get; set; }

	public long Offset { get; set; }

	public DateTime CreatedAt { get; set; }

	public DateTime ModifiedAt { get; set; }

	public int Skip { get; set; }

	public string Title { get; set; }

	public string Content { get; set; }
}
