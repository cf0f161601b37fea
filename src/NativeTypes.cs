using System.Runtime.InteropServices;

// The native types that Module's declarations name. Module.cs reads them only through pointers,
// so each is an opaque struct; the sizes given are the layouts that Module's own code reads.

internal struct AltPointerTable
{
}

internal struct BlockTable
{
}

internal struct BufferTable
{
}

internal struct CallbackInfo
{
}

internal struct ChildList
{
}

internal struct DataEntry
{
}

internal struct EntryRef
{
}

internal struct FetchRequest
{
}

internal struct FieldTable
{
}

internal struct IndexTable
{
}

internal struct ItemCursor
{
}

internal struct ItemInfo
{
	internal struct Handle
	{
	}
}

internal struct ItemList
{
}

internal struct LinkedNode
{
}

internal struct ListLink
{
}

internal struct NameList
{
}

internal struct NamedCollection
{
}

internal struct NamedStore
{
}

internal struct NativeContext
{
}

internal struct NativeHandle
{
}

internal struct NativeList
{
}

/// <summary>
/// A file record as ReadRecordFromBuffer unpacks it: Content at 72 and Title at 332, 260 bytes each.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 592)]
internal struct NativeRecord
{
}

/// <summary>
/// Offset, year, then month, day, hour, minute, second and centisecond: 10 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 10)]
internal struct NativeTimestamp
{
}

internal struct NestedContainer
{
	internal struct Node
	{
	}
}

internal struct OffsetTable
{
}

internal struct PointerTable
{
}

/// <summary>
/// One status byte: 1 when the call succeeded, 0 when it failed.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct StatusFlag
{
}

internal struct StatusInfo
{
}

internal struct StoreItem
{
}

internal struct ValidationRecord
{
}
