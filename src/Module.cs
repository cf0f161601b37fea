/*
 * Bridges managed code to a native layer: most members are extern entry points with native bodies,
 * and the rest are managed helpers that pack and unpack raw memory, convert text, and drive
 * Windows Forms controls. NativeSetDateParts, WriteNativeTimestamp and ReadNativeTimestamp share
 * one 10-byte timestamp layout, and ReadRecordFromBuffer reads two such timestamps out of a larger
 * record at fixed byte offsets. The string helpers marshal .NET strings to ANSI in unmanaged
 * memory, copy them into caller buffers through NativeCopyNameBytes, and then free the temporary
 * copy. TransformAesBlock runs AES-128 in place on a native buffer. keyBuffer is a 16-byte block
 * allocated once by the static constructor and handed to every caller of GetKeyBuffer. The dialog
 * helpers remember the last folder through PackageInfo.Signature when the caller gives no starting
 * folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;

internal partial class Module
{
	/// <summary>
	/// Every extern in this class carries the same attributes. Unmanaged marks the body as native
	/// code. PreserveSig keeps the signature exactly as declared, so a returned status comes back
	/// as a plain value. SuppressUnmanagedCodeSecurity skips the runtime's security stack walk on
	/// each call. Where a bool is returned, MarshalAs U1 reads it as a single byte.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool NativeTimestampIsValid(NativeTimestamp* timestamp);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* NativeFormatText(sbyte* text, int start, int length, bool flag);

	/// <summary>
	/// NativeFlagIsSet and NativeFlagIsClear take the same StatusFlag type that NativeOpenWithFlags
	/// fills with a single byte: 1 after a successful open and 0 after a failure.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool NativeFlagIsSet(StatusFlag* flag);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool NativeFlagIsClear(StatusFlag* flag);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe NameList* NativeGetHandle(NameList* list);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeReleaseHandle(NameList* list);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeSetName(NameList* list, sbyte* name, int length);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeCloseHandle(NameList* list);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeFreeMemory(void* memory);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeCompareBytes(sbyte* first, sbyte* second, uint count);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeCompareStrings(sbyte* first, sbyte* second);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeAssignName(NameList* list, sbyte* name);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeGetNameAt(NameList* list, int index, sbyte** name);

	/// <summary>
	/// Writes the layout that ReadNativeTimestamp reads: offset at byte 0, year at byte 2, then one
	/// byte each for month, day, hour, minute, second and centisecond.
	/// </summary>
	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	public static unsafe NativeTimestamp* NativeSetDateParts(NativeTimestamp* timestamp, short offset, ushort year, byte month, byte day, byte hour, byte minute, byte second, byte centisecond)
	{
		// The struct is reinterpreted as raw bytes, so the short and the ushort are stored in the
		// machine's byte order, not big-endian like the WriteUInt16BigEndian family.
		// WriteNativeTimestamp passes 0 for offset because its parts are already UTC.
		byte* data = (byte*)timestamp;
		*(short*)data = offset;
		*(ushort*)(data + 2) = year;
		data[4] = month;
		data[5] = day;
		data[6] = hour;
		data[7] = minute;
		data[8] = second;
		// centisecond holds hundredths of a second. ReadNativeTimestamp multiplies it by 10 to get
		// milliseconds, so a value above 99 makes the read side's DateTime constructor throw.
		data[9] = centisecond;
		return timestamp;
	}

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe FetchRequest* NativeGetLinkedItem(FetchRequest* request);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe ValidationRecord* NativeOffsetPointer(ValidationRecord* record, uint offset);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeGetUInt32(ValidationRecord* record);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe ushort NativeGetUInt16(ValidationRecord* record);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe ushort NativeGetUInt16Alt(ValidationRecord* record);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool NativeIsPositive(ValidationRecord* record);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeWriteFlagged(sbyte* text, uint value, bool flag);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeGetUInt32Alt(sbyte* text);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe ItemCursor* NativeGetNextItem(ItemCursor* cursor);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe ValidationRecord* NativeFindByName(ValidationRecord* record, sbyte* name);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* NativeFindText(ValidationRecord* record, sbyte* text);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeWriteBytes(EntryRef* entry, byte* data);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* NativeGetStringAt(EntryRef* entry, int index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte NativeGetByteAt(EntryRef* entry, int index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeGetLength(EntryRef* entry);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe EntryRef* NativeGetNextNode(EntryRef* entry);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe EntryRef* NativeGetChildNode(EntryRef* entry, byte* data);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeClearList(ItemList* list);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* NativeGetItemByName(ItemList* list, sbyte* name);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool NativeIsNamedItem(ItemList* list, sbyte* name);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeInsertBytes(ItemList* list, byte* data, int length);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe ItemList* NativeInitItemList(ItemList* list);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* NativeAllocate(uint size);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeReleaseNode(EntryRef* entry);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeQueryInterface(NativeList* list, void** result);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe NativeList* NativeGetIndexed(NativeList* list, int index, int* result);

	/// <summary>
	/// Copies like strncpy: source up to and including its zero, count bytes at most, and zeros to
	/// fill the rest. A source of count bytes or more gets no terminator.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	public static unsafe sbyte* NativeCopyNameBytes(sbyte* destination, sbyte* source, uint count)
	{
		// i is shared by both loops, so the padding loop starts where the copy stopped. With
		// source "AB" and count 5, the result is 'A','B',0,0,0. With source "ABCDEF" and count 4,
		// the result is 'A','B','C','D' and no zero byte.
		uint i = 0;
		for (; i < count && source[i] != 0; i++)
		{
			destination[i] = source[i];
		}
		for (; i < count; i++)
		{
			destination[i] = 0;
		}
		return destination;
	}

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeEndSession(NativeHandle* handle);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeBeginSession(NativeHandle* handle);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe NativeHandle* NativeGetSession(NativeHandle* handle);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeGetCount(NameList* list);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeGetIndexCount(NameList* list);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeGetStatus(StatusInfo* status);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeSetCallback(void* target, CallbackInfo* callback);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeDisposeContext(NativeContext* context);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeProcessBuffers(NativeContext* context, int index, int length, byte* input, byte* output);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeProcessCounts(NativeContext* context, int index, int* first, int* second, int* third);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeProcessStatus(NativeContext* context, int index, StatusInfo* status);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeGetContextSize(NativeContext* context);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeResetContext(NativeContext* context);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe NativeContext* NativeGetContextNext(NativeContext* context);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeCompareRange(sbyte* first, sbyte* second, uint count);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeGetHashCode(sbyte* text);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeSetRange(NativeContext* context, int start, int end);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeGetRange(NativeContext* context, int start, int end);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeGetRangeAt(NativeContext* context, sbyte* name, int* result);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeInvokeWithOptions(int* result, int index, FetchRequest* request, uint options, sbyte* name, bool first, bool second, uint timeout);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeInvokeWithFlags(ItemList* list, int* result, int index, FetchRequest* request, byte flags);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte NativeGetFirstNode(ItemList* list);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeFillMemory(void* memory, int value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeCompareMemory(void* first, void* second);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeGetChecksum(sbyte* text);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int NativeGetVersion();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeGetSize(void* memory);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeCopyMemoryBlock(void* destination, void* source, int count, void* state);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe NestedContainer.Node* NativeGetNestedNext(NestedContainer.Node* node);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* NativeGetOffsetString(sbyte* text, int offset);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe ValidationRecord* NativeSetRect(ValidationRecord* record, ushort width, ushort height);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeGetRecordCount(NameList* list);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe ListLink* NativeGetPrevious(ListLink* link);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* NativeConcatStrings(sbyte* destination, sbyte* source);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeGetLinkedLength(NativeList* list, ListLink* link);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe NativeRecord* NativeInitRecord(NativeRecord* record);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeGetPosition(NativeHandle* handle);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeGetCapacity(NativeHandle* handle);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeSetValue(NamedStore* store, sbyte* name);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeGetValue(NamedStore* store, sbyte* name);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeSetPair(NamedStore* store, int first, int second);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeSetItem(NamedStore* store, StoreItem* item);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeGetItemAt(StoreItem* item, uint index, int flags);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeSetRecord(NamedStore* store, NativeRecord* record);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeSetRecordAt(NamedStore* store, int index, NativeRecord* record);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeSetNamedRecord(NamedStore* store, sbyte* name, NativeRecord* record);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeSetIndexed(NamedStore* store, int* value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeGetRecordAt(NamedStore* store, int index, NativeRecord* record);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeGetIndexedValue(NamedStore* store, int* value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeSetList(NamedStore* store, FetchRequest* request);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeSetTwoNames(NamedStore* store, sbyte* firstName, sbyte* secondName);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeSetNamedFlag(NamedStore* store, sbyte* name, bool flag);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeSetFlag(NamedStore* store, sbyte* name, bool flag);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeSetCount(NamedStore* store, sbyte* name, uint count);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeSetLongValue(NamedStore* store, sbyte* name, long value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeSetOnlyName(NamedStore* store, sbyte* name);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeSetIntPair(NamedStore* store, int first, int second);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeSetIntFlag(NamedStore* store, int value, bool flag);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeSetIntFlagAlt(NamedStore* store, int value, bool flag);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeSetUIntFlag(NamedStore* store, int index, uint value, bool flag);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeSetIntLong(NamedStore* store, int index, long value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeSetIntValue(NamedStore* store, int value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeGetOnlyValue(NamedStore* store);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeGetOnlyValueAlt(NamedStore* store);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeClearName(NamedStore* store, sbyte* name);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeSetFullRecord(NamedStore* store, sbyte* firstName, sbyte* secondName, sbyte* thirdName, byte* data, uint first, uint second, uint third, long fourth, long fifth, long sixth, long seventh);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeGetRecordSizeAt(NamedStore* store, sbyte* name, uint* size);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeWriteNamedBytes(NamedStore* store, sbyte* name, byte* data, uint length);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeWriteNamedBlock(NamedStore* store, sbyte* name, byte* data, uint length);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeCompareNamed(NamedStore* store, sbyte* firstName, sbyte* secondName);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeProcessNamed(NamedStore* store, int* first, int* second, sbyte* name, int index, FetchRequest* request);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeDisposeNamed(NamedStore* store);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeCloseNamed(NamedStore* store);

	/// <summary>
	/// Opens the file named by the ANSI text name, for reading and writing when write is true, and
	/// closes it again. mustExist false creates the file when missing. Returns 0 with status 1, or
	/// the error's HResult with status 0.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	public static unsafe uint NativeOpenWithFlags(bool write, bool mustExist, sbyte* name, StatusFlag* status)
	{
		try
		{
			// new string(sbyte*) decodes the zero-terminated bytes with the system ANSI code page.
			// The stream is closed at once, so only the outcome of opening is kept, and no handle
			// stays open after the call.
			new FileStream(new string(name), mustExist ? FileMode.Open : FileMode.OpenOrCreate, write ? FileAccess.ReadWrite : FileAccess.Read).Close();
			*(byte*)status = 1;
			return 0;
		}
		catch (Exception exception)
		{
			*(byte*)status = 0;
			// The failure path writes the status byte too, so status is set on both paths and
			// callers can test it instead of the return value. The cast to uint turns a negative
			// HResult, as failure codes usually are, into a value of 2^31 or more.
			return (uint)exception.HResult;
		}
	}

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeOpenNamed(NamedStore* store, sbyte* name);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe NamedCollection* NativeGetNamedNext(NamedCollection* collection);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* NativeGetNamedAt(NamedCollection* collection, uint index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeCloseNamedAlt(NamedCollection* collection);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* NativeGetNamedBuffer(NamedStore* store, uint index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeCopyBlockReverse(byte* destination, int length, byte* source, byte* state);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeCopyBlock(byte* destination, int length, byte* source, byte* state);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeCopyString(sbyte* destination, sbyte* source);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeWriteItemBytes(ItemList* list, byte* data, int length);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeSetItemName(ItemList* list, sbyte* name, int index, sbyte* value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeHasItemName(ItemList* list, sbyte* name);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte* NativeGetBufferAt(sbyte* name, int* length, byte* buffer, int size);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern uint NativeGetUnsignedFromInt(int value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool NativeTryReadBlock(sbyte* name, uint* length, byte* buffer);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeGetLengthAlt(sbyte* text);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool NativeTryReadCounts(sbyte* name, uint* first, uint* second, uint* third);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeSetByteName(EntryRef* entry, byte value, sbyte* name);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeWriteBuffer(EntryRef* entry, byte* data);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeCompareBlocks(void* first, void* second, uint count);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeWriteMixedBlock(byte* destination, int length, byte* source, sbyte* name, uint count);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeGetIntValue(sbyte* text);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe ushort NativeGetUInt16FromName(sbyte* text);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeResetItem(ItemList* list);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeGetCountAt(byte* data, int index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern uint NativeGetCurrentId();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeDisposeEntry(DataEntry* entry);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeGetEntryLength(DataEntry* entry);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeWriteEntry(DataEntry* entry, byte* data, int length);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeWriteEntryNamed(DataEntry* entry, sbyte* name, int length, byte* data);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe DataEntry* NativeGetEntryNext(DataEntry* entry);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte NativeGetByteFromName(sbyte* text);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool NativeIsEmpty(EntryRef* entry);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe LinkedNode* NativeGetLinkedNodeNext(LinkedNode* node);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe ItemInfo.Handle* NativeGetItemHandle(int index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe ItemInfo.Handle* NativeGetItemParent(ItemInfo* item);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool NativeIsItemValid(ItemInfo* item);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool NativeIsItemLocked(ItemInfo* item);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool NativeIsItemHidden(ItemInfo* item);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* NativeGetItemName(ItemInfo* item);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool NativeIsItemReadOnly(ItemInfo* item);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool NativeIsItemEnabled(ItemInfo* item);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool NativeIsItemVisible(ItemInfo* item);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool NativeIsItemSelected(ItemInfo* item);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool NativeIsItemDirty(ItemInfo* item);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe ItemInfo* NativeGetItemNext(ItemInfo* item);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NativeSetItemAt(NativeContext* context, int index, ItemInfo* item);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int NativeGetLastError();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SpecialName]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe ChildList* NativeGetChildAt(ChildList* list, int index, int* result);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeReleaseChild(ChildList* list);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void NativeFreeList(NativeList* list);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* NativeGetPointerAt(PointerTable* table, uint index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* NativeGetPointerAlt(AltPointerTable* table, uint index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* NativeGetOffsetPointer(OffsetTable* table, uint index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* NativeGetIndexedPointer(IndexTable* table, uint index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* NativeGetBufferPointer(BufferTable* table, uint index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* NativeGetBlockPointer(BlockTable* table, uint index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* NativeGetFieldPointer(FieldTable* table, uint index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint NativeGetListCount(NativeList* list);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* NativeGetCharPointer(ushort value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* NativeGetCharPointerAlt(ushort value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* NativeGetChildPointer(ChildList* list, uint index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* NativeGetListPointer(NativeList* list, uint index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern uint NativeGetDefaultValue();

	public unsafe static void AddLabelToPanel(Panel panel, ToolTip toolTip, int* left, int width, int height, Color foreColor, Color backColor, string text, string toolTipText)
	{
		// left is an in/out cursor. The label goes at *left on the top row (y = 0), and then the
		// cursor moves past the label plus a 2-pixel gap. With left 10 and width 50, the label
		// sits at x 10 and left ends at 62, so the next call places its label right after this
		// one.
		Label label = new Label();
		label.Location = new Point(*left, 0);
		label.Size = new Size(width, height);
		label.Text = text;
		label.TextAlign = ContentAlignment.MiddleCenter;
		label.ForeColor = foreColor;
		label.BackColor = backColor;
		// A tooltip is attached only when both the ToolTip and its text are non-null; either one
		// being null skips it, and the label is still added.
		if (toolTip != null && toolTipText != null)
		{
			toolTip.SetToolTip(label, toolTipText);
		}
		panel.Controls.Add(label);
		*left = *left + (width + 2);
	}

	public unsafe static void ReadRecordFromBuffer(BinaryHeader header, NativeRecord* record)
	{
		// Fields are read at fixed byte offsets in machine byte order: a one-byte Version at 0,
		// 32-bit values at 4, 8 and 12, 64-bit values at 16 and 24, three flag bytes at 32 to 34,
		// a 64-bit Offset at 40, two 10-byte timestamps at 48 and 58, an int at 68, then two
		// zero-terminated ANSI strings. Bytes 1 to 3 and 35 to 39 are not read.
		byte* data = (byte*)record;
		header.Version = *data;
		header.Flags = *(uint*)(data + 4);
		header.Position = *(int*)(data + 8);
		header.Alignment = *(uint*)(data + 12);
		header.Timestamp = *(long*)(data + 16);
		header.Size = *(long*)(data + 24);
		// Any nonzero flag byte reads as true, not just 1.
		header.IsReadOnly = data[32] != 0;
		header.IsHidden = data[33] != 0;
		header.IsArchived = data[34] != 0;
		header.Offset = *(long*)(data + 40);
		// Passing false asks ReadNativeTimestamp for local time, so CreatedAt and ModifiedAt are
		// converted from the stored UTC-plus-offset form to the machine's time zone. The two
		// timestamps sit back to back, 48 to 57 and 58 to 67.
		header.CreatedAt = ReadNativeTimestamp((NativeTimestamp*)(data + 48), false);
		header.ModifiedAt = ReadNativeTimestamp((NativeTimestamp*)(data + 58), false);
		header.Skip = *(int*)(data + 68);
		// Content starts at byte 72 and Title at byte 332, so Content's area is 260 bytes. Each
		// string is read up to its first zero byte.
		header.Title = new string((sbyte*)(data + 332));
		header.Content = new string((sbyte*)(data + 72));
	}

	public unsafe static uint CallWithAnsiString(NativeHandle* handle, string text, StatusFlag* status)
	{
		// StringToHGlobalAnsi copies text into unmanaged memory as zero-terminated ANSI bytes, the
		// form NativeOpenWithFlags reads its name in.
		IntPtr textPtr = Marshal.StringToHGlobalAnsi(text);
		// Passing write false and mustExist true only tests whether an existing file opens for
		// reading. The status byte and the return value come straight from NativeOpenWithFlags.
		uint result = NativeOpenWithFlags(false, true, (sbyte*)textPtr.ToPointer(), status);
		// NativeOpenWithFlags catches its own exceptions, so control reaches this free after
		// either outcome and the ANSI copy is released.
		Marshal.FreeHGlobal(textPtr);
		return result;
	}

	public unsafe static void TransformAesBlock(byte* iv, byte* key, byte* data, int length, [MarshalAs(UnmanagedType.U1)] bool encrypt)
	{
		// buffer is 16 bytes longer than the data. The decrypt path feeds those trailing zero
		// bytes to the decryptor, while the encrypt path uses only the first length bytes.
		byte[] buffer = new byte[length + 16];
		byte[] keyBytes = new byte[16];
		byte[] ivBytes = new byte[16];
		// Exactly 16 bytes are read from key and from iv, so both pointers must cover at least
		// that much. A 16-byte key with RijndaelManaged's default 128-bit block makes this
		// AES-128, in the default CBC mode with PKCS7 padding.
		Marshal.Copy(new IntPtr(key), keyBytes, 0, 16);
		Marshal.Copy(new IntPtr(iv), ivBytes, 0, 16);
		Marshal.Copy(new IntPtr(data), buffer, 0, length);
		RijndaelManaged rijndaelManaged = new RijndaelManaged();
		if (encrypt)
		{
			MemoryStream memoryStream = new MemoryStream();
			CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateEncryptor(keyBytes, ivBytes), CryptoStreamMode.Write);
			cryptoStream.Write(buffer, 0, length);
			// FlushFinalBlock adds PKCS7 padding, so the output is longer than the input: 32 bytes
			// in give 48 out, and 20 bytes in give 32 out.
			cryptoStream.FlushFinalBlock();
			cryptoStream.Close();
			byte[] encrypted = memoryStream.ToArray();
			memoryStream.Close();
			// Only the first length bytes are written back, so data keeps its size and the padding
			// tail is dropped. In CBC each ciphertext block depends only on the blocks before it,
			// so these bytes match what an unpadded encryption of the same whole blocks would
			// give.
			Marshal.Copy(encrypted, 0, new IntPtr(data), length);
		}
		else
		{
			MemoryStream memoryStream = new MemoryStream();
			CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateDecryptor(keyBytes, ivBytes), CryptoStreamMode.Write);
			try
			{
				// The 16 extra bytes are the zero tail of the buffer, so the decryptor sees one
				// trailing block after the real data. CryptoStream holds back the last block it is
				// given, waiting for padding, and passes the earlier blocks through. That means
				// all length bytes reach memoryStream before the final step. This relies on
				// length being a whole number of 16-byte blocks.
				cryptoStream.Write(buffer, 0, length + 16);
				// Closing runs the final step on the held-back zero block. Its padding check can
				// throw CryptographicException, which the empty catch absorbs, and the bytes
				// already passed through stay in memoryStream.
				cryptoStream.Close();
			}
			catch (CryptographicException)
			{
			}
			// With length 32, 48 bytes are written, the first 32 pass through to memoryStream
			// before the final step, and those 32 are then copied back over data.
			byte[] decrypted = memoryStream.ToArray();
			memoryStream.Close();
			Marshal.Copy(decrypted, 0, new IntPtr(data), length);
		}
	}

	public unsafe static DateTime ReadNativeTimestamp(NativeTimestamp* timestamp, [MarshalAs(UnmanagedType.U1)] bool keepUtc)
	{
		byte* data = (byte*)timestamp;
		// The stored short counts minutes and is subtracted from the stored clock time. Parts
		// reading 12:00 with offset 60 give 11:00, and with offset -90 they give 13:30.
		TimeSpan offset = new TimeSpan(0, -*(short*)data, 0);
		// data[9] is hundredths of a second and is scaled by 10 to milliseconds. The DateTime
		// constructor throws ArgumentOutOfRangeException for any part out of range, such as month
		// 0, hour 24 or a last byte above 99.
		DateTime value = new DateTime(*(ushort*)(data + 2), data[4], data[5], data[6], data[7], data[8], data[9] * 10).Add(offset);
		if (keepUtc)
		{
			return value;
		}
		// The constructed value has Kind Unspecified, which ToLocalTime treats as UTC. With
		// keepUtc false the result is converted to the machine's zone; with keepUtc true the UTC
		// value is returned unconverted, still marked Unspecified.
		return value.ToLocalTime();
	}

	public unsafe static NativeTimestamp* WriteNativeTimestamp(NativeTimestamp* timestamp, ref DateTime value, [MarshalAs(UnmanagedType.U1)] bool isUtc)
	{
		DateTime dateTime = value;
		if (!isUtc)
		{
			// ToUniversalTime treats both Local and Unspecified values as local time. When isUtc
			// is true the value is used as given, whatever its Kind.
			dateTime = dateTime.ToUniversalTime();
		}
		// Offset 0 is written because the parts are already UTC, so ReadNativeTimestamp gets the
		// same clock time back. Milliseconds are truncated to hundredths: 987 ms is stored as 98
		// and reads back as 980. Any DateTime year, 1 to 9999, fits the ushort.
		NativeSetDateParts(timestamp, 0, (ushort)dateTime.Year, (byte)dateTime.Month, (byte)dateTime.Day, (byte)dateTime.Hour, (byte)dateTime.Minute, (byte)dateTime.Second, (byte)(dateTime.Millisecond / 10));
		return timestamp;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static bool IsDashedLetterDigitCode(string text)
	{
		// Length is read before any other check, so a null text throws NullReferenceException. The
		// accepted shape is four uppercase ASCII letters, a dash and five ASCII digits: ABCD-12345
		// passes, while abcd-12345 and ABCD12345 fail.
		if (text.Length != 10)
		{
			return false;
		}
		for (int i = 0; i < 4; i++)
		{
			if (text[i] < 'A' || text[i] > 'Z')
			{
				return false;
			}
		}
		if (text[4] != '-')
		{
			return false;
		}
		for (int i = 5; i < 10; i++)
		{
			if (text[i] < '0' || text[i] > '9')
			{
				return false;
			}
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static bool IsDecimalNumberText(string text)
	{
		// The shape must be exactly two digits, a dot and two digits: 12.34 and 05.00 pass, while
		// 1.234, 12,34 and -1.00 fail. Only ASCII 0 to 9 count as digits, so signs and spaces
		// never pass.
		if (text.Length != 5)
		{
			return false;
		}
		for (int i = 0; i < 2; i++)
		{
			if (text[i] < '0' || text[i] > '9')
			{
				return false;
			}
		}
		if (text[2] != '.')
		{
			return false;
		}
		for (int i = 3; i < 5; i++)
		{
			if (text[i] < '0' || text[i] > '9')
			{
				return false;
			}
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static bool IsThreeDigitCode(string text)
	{
		// Three ASCII digits with leading zeros allowed: 007 passes, while 7 and 0x7 fail.
		if (text.Length != 3)
		{
			return false;
		}
		for (int i = 0; i < 3; i++)
		{
			if (text[i] < '0' || text[i] > '9')
			{
				return false;
			}
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static bool IsDateStampText(string text, [MarshalAs(UnmanagedType.U1)] bool withTime)
	{
		// The length is 19 with the time part and 10 without it. The layout is four digits, a
		// dash, two digits, a dash and two digits, optionally followed by a space and three
		// two-digit groups split by colons. Only the shape is tested, so any digit is accepted in
		// any position.
		if (text.Length != (withTime ? 19 : 10))
		{
			return false;
		}
		for (int i = 0; i < 4; i++)
		{
			if (text[i] < '0' || text[i] > '9')
			{
				return false;
			}
		}
		if (text[4] != '-')
		{
			return false;
		}
		for (int i = 5; i < 7; i++)
		{
			if (text[i] < '0' || text[i] > '9')
			{
				return false;
			}
		}
		if (text[7] != '-')
		{
			return false;
		}
		for (int i = 8; i < 10; i++)
		{
			if (text[i] < '0' || text[i] > '9')
			{
				return false;
			}
		}
		// The length check has already ruled out extra characters, so in the date-only form
		// passing the date positions is enough.
		if (!withTime)
		{
			return true;
		}
		// The separator must be a single space; a 'T' or any other character fails.
		if (text[10] != ' ')
		{
			return false;
		}
		for (int i = 11; i < 13; i++)
		{
			if (text[i] < '0' || text[i] > '9')
			{
				return false;
			}
		}
		if (text[13] != ':')
		{
			return false;
		}
		for (int i = 14; i < 16; i++)
		{
			if (text[i] < '0' || text[i] > '9')
			{
				return false;
			}
		}
		if (text[16] != ':')
		{
			return false;
		}
		for (int i = 17; i < 19; i++)
		{
			if (text[i] < '0' || text[i] > '9')
			{
				return false;
			}
		}
		return true;
	}

	public unsafe static void CopyStringToBufferTerminated(sbyte* buffer, string text, int size, [MarshalAs(UnmanagedType.U1)] bool terminate)
	{
		// A null text yields an empty string: only buffer[0] is written, and size plays no part.
		if (text == null)
		{
			*buffer = 0;
			return;
		}
		// The text is converted to the system ANSI code page in unmanaged memory, and that copy is
		// freed once the bytes are in buffer.
		IntPtr textPtr = Marshal.StringToHGlobalAnsi(text);
		// NativeCopyNameBytes writes all size bytes. It zero-pads a short text and leaves no
		// terminator when the text has size bytes or more.
		NativeCopyNameBytes(buffer, (sbyte*)textPtr.ToPointer(), (uint)size);
		if (terminate)
		{
			// Forcing the last byte to zero keeps the result terminated at the cost of one
			// character: size 4 with text ABCDEF gives ABC and a zero. This write needs size to be
			// at least 1.
			buffer[size - 1] = 0;
		}
		Marshal.FreeHGlobal(textPtr);
	}

	public unsafe static void CopyStringToBufferPadded(sbyte* buffer, string text, int size)
	{
		if (text == null)
		{
			*buffer = 0;
			return;
		}
		IntPtr textPtr = Marshal.StringToHGlobalAnsi(text);
		NativeCopyNameBytes(buffer, (sbyte*)textPtr.ToPointer(), (uint)size);
		// Behaves like CopyStringToBufferTerminated with terminate true: the last byte is always
		// zeroed, so at most size - 1 characters survive.
		buffer[size - 1] = 0;
		Marshal.FreeHGlobal(textPtr);
	}

	public unsafe static void CopyStringToBuffer(sbyte* buffer, string text, int size)
	{
		if (text == null)
		{
			*buffer = 0;
			return;
		}
		IntPtr textPtr = Marshal.StringToHGlobalAnsi(text);
		// No terminator is forced. A text of size bytes or more fills the buffer with no zero
		// byte, so readers must bound their reads by size. A shorter text is zero-padded to size.
		NativeCopyNameBytes(buffer, (sbyte*)textPtr.ToPointer(), (uint)size);
		Marshal.FreeHGlobal(textPtr);
	}

	public unsafe static void FillComboBoxItems(NativeContext* context, ref int* position, ComboBox comboBox)
	{
		// Adds a single string and moves position by one entry, as the counted overload describes.
		FillComboBoxItems(context, ref position, comboBox, 1u);
	}

	/// <summary>
	/// Adds count strings to comboBox. position walks a table of byte offsets into context, each to
	/// a zero-terminated ANSI string, and is left past the last entry read.
	/// </summary>
	public unsafe static void FillComboBoxItems(NativeContext* context, ref int* position, ComboBox comboBox, uint count)
	{
		for (uint i = 0; i < count; i++)
		{
			// Each int at position is a byte offset from the start of context, and the string
			// there is read as zero-terminated ANSI. With count 2 and table entries 0 and 16, the
			// strings at context+0 and context+16 are added. A count of 0 adds nothing and leaves
			// position where it was.
			comboBox.Items.Add(new string((sbyte*)context + *position));
			// Incrementing an int pointer advances it by four bytes. Because position is passed by
			// ref, the caller's pointer ends just past the last entry read, ready for the next
			// call.
			position++;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static bool IsPathAccessible(string path)
	{
		// The result is true when the path is an existing folder or a file that opens for reading.
		return !TestPathError(false, path);
	}

	/// <summary>
	/// False when path names an existing folder, or a file that opens for reading (for reading and
	/// writing when write is true); true otherwise, a null or malformed path included.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool TestPathError([MarshalAs(UnmanagedType.U1)] bool write, string path)
	{
		// Directory.Exists returns false for null, empty or malformed paths instead of throwing.
		// Such paths fall through to FileStream, whose exception is caught and yields true.
		if (Directory.Exists(path))
		{
			return false;
		}
		try
		{
			// FileShare.ReadWrite lets the open succeed while other handles have the file open for
			// reading or writing. The stream is closed at once, so only the open is tested, and
			// any exception, from a missing file to denied access, counts as an error.
			new FileStream(path, FileMode.Open, write ? FileAccess.ReadWrite : FileAccess.Read, FileShare.ReadWrite).Close();
			return false;
		}
		catch (Exception)
		{
			return true;
		}
	}

	public static string ShowOpenFileDialog(string filter, string initialDirectory)
	{
		// A PackageInfo is created only when no starting folder is given. It then supplies the
		// start folder through Signature and records the chosen folder afterwards. With a
		// caller-given folder, nothing is read or stored.
		PackageInfo settings = ((initialDirectory == null) ? new PackageInfo() : null);
		OpenFileDialog openFileDialog = new OpenFileDialog();
		if (filter != null)
		{
			openFileDialog.Filter = filter;
		}
		openFileDialog.InitialDirectory = initialDirectory ?? settings.Signature;
		// Cancel, or any result other than OK, returns null and leaves Signature untouched.
		if (DialogResult.OK != openFileDialog.ShowDialog())
		{
			return null;
		}
		if (settings != null)
		{
			// The folder of the picked file is stored, not the file itself, followed by Save. A
			// later call with a null folder builds a new PackageInfo and reads Signature from it.
			settings.Signature = Path.GetDirectoryName(openFileDialog.FileName);
			settings.Save();
		}
		return openFileDialog.FileName;
	}

	public static string ShowSaveFileDialog(string filter, string initialDirectory, string fileName)
	{
		// The settings object is created only when initialDirectory is null, exactly as in
		// ShowOpenFileDialog.
		PackageInfo settings = ((initialDirectory == null) ? new PackageInfo() : null);
		SaveFileDialog saveFileDialog = new SaveFileDialog();
		if (filter != null)
		{
			saveFileDialog.Filter = filter;
		}
		saveFileDialog.InitialDirectory = initialDirectory ?? settings.Signature;
		if (fileName != null)
		{
			// fileName pre-fills the name box; when it is null, the dialog's own default is kept.
			saveFileDialog.FileName = fileName;
		}
		// With OverwritePrompt on, the dialog asks for confirmation before returning a file that
		// already exists.
		saveFileDialog.OverwritePrompt = true;
		if (DialogResult.OK != saveFileDialog.ShowDialog())
		{
			return null;
		}
		if (settings != null)
		{
			// As with the open dialog, the folder of the chosen file is stored and Save is called
			// on the settings object.
			settings.Signature = Path.GetDirectoryName(saveFileDialog.FileName);
			settings.Save();
		}
		return saveFileDialog.FileName;
	}

	public static string ShowFolderBrowserDialog(string description, string selectedPath)
	{
		// The settings object exists only when selectedPath is null. Its Signature then serves as
		// the preselected folder.
		PackageInfo settings = ((selectedPath == null) ? new PackageInfo() : null);
		FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
		folderBrowserDialog.Description = description;
		folderBrowserDialog.SelectedPath = selectedPath ?? settings.Signature;
		if (DialogResult.OK != folderBrowserDialog.ShowDialog())
		{
			return null;
		}
		if (settings != null)
		{
			// The selected folder itself is stored here, whereas the file dialogs store the folder
			// that contains the chosen file.
			settings.Signature = folderBrowserDialog.SelectedPath;
			settings.Save();
		}
		return folderBrowserDialog.SelectedPath;
	}

	/// <summary>
	/// The shared AES-128 key: 16 zeroed bytes of native memory, kept for the life of the program.
	/// </summary>
	private unsafe static sbyte* keyBuffer;

	unsafe static Module()
	{
		// AllocHGlobal does not clear the memory it returns, so the 16 bytes are overwritten right
		// after with a new byte[16], which the runtime zero-initialises. The static constructor
		// runs once, before the first use of any static member, so GetKeyBuffer always returns an
		// allocated block.
		keyBuffer = (sbyte*)Marshal.AllocHGlobal(16).ToPointer();
		Marshal.Copy(new byte[16], 0, new IntPtr(keyBuffer), 16);
	}

	public unsafe static sbyte* GetKeyBuffer()
	{
		// Every caller gets the same pointer, so a write through it is seen by all later readers.
		return keyBuffer;
	}

	public static int GetRecordSize()
	{
		return 19;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static bool HasFileExtension(string path, string extension)
	{
		// Path.GetExtension keeps the dot, so extension must include it: a.TXT with .txt gives
		// true, but with txt gives false. Case is ignored. A path with no extension yields an
		// empty string, which matches only an empty extension.
		return 0 == string.Compare(Path.GetExtension(path), extension, true);
	}

	public unsafe static void WriteUInt16BigEndian(byte* buffer, ushort value)
	{
		// The most significant byte goes first: 0x1234 is stored as 0x12 then 0x34.
		buffer[0] = (byte)(value >> 8);
		buffer[1] = (byte)value;
	}

	public unsafe static void WriteUInt32BigEndian(byte* buffer, uint value)
	{
		// The high half goes first, each half in big-endian order: 0x12345678 becomes 12 34 56 78.
		WriteUInt16BigEndian(buffer, (ushort)(value >> 16));
		WriteUInt16BigEndian(buffer + 2, (ushort)value);
	}

	public unsafe static void WriteUInt64BigEndian(byte* buffer, ulong value)
	{
		// The same split again: the high 32 bits fill bytes 0 to 3 and the low 32 bits fill bytes
		// 4 to 7.
		WriteUInt32BigEndian(buffer, (uint)(value >> 32));
		WriteUInt32BigEndian(buffer + 4, (uint)value);
	}

	public unsafe static ushort ReadUInt16BigEndian(byte* buffer)
	{
		// This is the inverse of WriteUInt16BigEndian: bytes 0x12 0x34 read back as 0x1234.
		return (ushort)(buffer[0] << 8 | buffer[1]);
	}

	public unsafe static uint ReadUInt32BigEndian(byte* buffer)
	{
		// The cast to uint before the shift keeps the arithmetic unsigned. The first two bytes
		// form the high half: 12 34 56 78 reads as 0x12345678.
		return (uint)ReadUInt16BigEndian(buffer) << 16 | ReadUInt16BigEndian(buffer + 2);
	}

	public unsafe static ulong ReadUInt64BigEndian(byte* buffer)
	{
		// The cast to ulong must come before the shift. C# masks a 32-bit shift count to five
		// bits, so shifting a uint by 32 would leave it unchanged and the high half would be lost.
		return (ulong)ReadUInt32BigEndian(buffer) << 32 | ReadUInt32BigEndian(buffer + 4);
	}

	public static string TrimPrefixIfMatched(string text, [MarshalAs(UnmanagedType.U1)] bool trim, string prefix)
	{
		// With a length, string.Compare compares at most prefix.Length characters from the start
		// of each string, ignoring case. ABCdef with prefix abc gives def, while ab with prefix
		// abc stays as it is because the shorter text does not match. An empty prefix matches any
		// text. When trim is true, prefix must not be null, because its Length is read.
		if (trim && 0 == string.Compare(prefix, 0, text, 0, prefix.Length, true))
		{
			return text.Substring(prefix.Length);
		}
		return text;
	}

	public static string GetChildAttributeValue(XmlElement element, string childName, string attributeName)
	{
		// The XmlElement indexer returns the first child element with that name, or null when
		// there is none.
		XmlElement child = element[childName];
		if (child == null)
		{
			return null;
		}
		// GetAttribute returns an empty string when the attribute is absent. So a null result
		// means there is no child element, and an empty string means the attribute is missing or
		// empty.
		return child.GetAttribute(attributeName);
	}
}
