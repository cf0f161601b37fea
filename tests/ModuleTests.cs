/*
 * xUnit tests that call Module directly; each test instance gets its own temp folder, made in the
 * constructor and deleted in Dispose, and MakeFile puts small files in it. Many tests write bytes
 * through pointers into the native layouts that Module reads (timestamps, records, string buffers,
 * offset tables) and compare what comes back. The dialog test instead runs a Windows Forms timer
 * that answers Module's modal file dialog while it blocks. Parallel runs are turned off for the
 * whole assembly.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Windows Forms controls and dialogs are made on one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class ModuleTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test, so every test gets a fresh folder with a
	/// 32-hex-digit name.
	/// </summary>
	readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

	public ModuleTests()
	{
		Directory.CreateDirectory(folder);
	}

	public void Dispose()
	{
		// Recursive, so the files and subfolders the test made go with it.
		Directory.Delete(folder, true);
	}

	string MakeFile(string name)
	{
		string path = Path.Combine(folder, name);
		// Each file holds the four ASCII bytes "data", so it exists and opens for reading.
		File.WriteAllText(path, "data");
		return path;
	}

	static byte[] Bytes(sbyte* buffer, int count)
	{
		byte[] bytes = new byte[count];
		// Copies from unmanaged memory into an array so Assert.Equal can compare it element by
		// element.
		Marshal.Copy(new IntPtr(buffer), bytes, 0, count);
		return bytes;
	}

	[Fact]
	public void NativeTimestampRoundTripsToTheCentisecond()
	{
		NativeTimestamp timestamp;
		DateTime utc = new DateTime(2024, 2, 29, 23, 58, 7, 456, DateTimeKind.Utc);
		Module.WriteNativeTimestamp(&timestamp, ref utc, true);
		// Only centiseconds are stored, so 456 ms is kept as 45 and reads back as 450 ms; the Kind
		// of the expected value does not matter because DateTime equality compares ticks only.
		Assert.Equal(new DateTime(2024, 2, 29, 23, 58, 7, 450), Module.ReadNativeTimestamp(&timestamp, true));

		DateTime local = new DateTime(2023, 7, 1, 12, 30, 0, DateTimeKind.Local);
		Module.WriteNativeTimestamp(&timestamp, ref local, false);
		// Written with false, the local time is still stored as UTC fields: byte 6, the hour,
		// holds the UTC hour, and reading with false turns it back into the same local time.
		Assert.Equal(local.ToUniversalTime().Hour, ((byte*)&timestamp)[6]);
		Assert.Equal(local, Module.ReadNativeTimestamp(&timestamp, false));

		NativeTimestamp* noMonth = &timestamp;
		((byte*)noMonth)[4] = 0;
		Assert.Throws<ArgumentOutOfRangeException>(() => Module.ReadNativeTimestamp(noMonth, true));
	}

	[Fact]
	public void FormatChecksAcceptOnlyTheirShape()
	{
		// Four capital letters, a dash and five digits pass; lower case, an underscore or only
		// four digits fail.
		Assert.True(Module.IsDashedLetterDigitCode("ABCD-12345"));
		Assert.False(Module.IsDashedLetterDigitCode("abcd-12345"));
		Assert.False(Module.IsDashedLetterDigitCode("ABCD_12345"));
		Assert.False(Module.IsDashedLetterDigitCode("ABCD-1234"));
		// Two digits, a dot and two digits pass; a comma or a single leading digit fails.
		Assert.True(Module.IsDecimalNumberText("01.23"));
		Assert.False(Module.IsDecimalNumberText("01,23"));
		Assert.False(Module.IsDecimalNumberText("1.23"));
		Assert.True(Module.IsThreeDigitCode("007"));
		Assert.False(Module.IsThreeDigitCode("07a"));
		Assert.False(Module.IsThreeDigitCode("0077"));
		// Only the shape is checked: month 99 passes, and the second argument decides whether a
		// space and a time must follow or must be absent.
		Assert.True(Module.IsDateStampText("2024-99-01", false));
		Assert.True(Module.IsDateStampText("2024-01-01 12:34:56", true));
		Assert.False(Module.IsDateStampText("2024-01-01 12:34:56", false));
		Assert.False(Module.IsDateStampText("2024-01-01T12:34:56", true));
		Assert.False(Module.IsDateStampText("2024/01/01", false));
		// Null is not treated as false; the call throws.
		Assert.Throws<NullReferenceException>(() => Module.IsThreeDigitCode(null));
	}

	[Fact]
	public void CopiesPadShortTextsAndTerminateOnlyWhereAsked()
	{
		// Ten bytes all set to 0x7F, so any byte a copy leaves alone shows as 0x7F; byte 8 stays
		// 0x7F throughout, which shows no call writes past the count of 8.
		sbyte* buffer = stackalloc sbyte[10];
		for (int i = 0; i < 10; i++)
		{
			buffer[i] = 0x7F;
		}
		Module.CopyStringToBuffer(buffer, "abc", 8);
		// "abc" fills three bytes and the other five up to the count are zeroed.
		Assert.Equal(new byte[] { 97, 98, 99, 0, 0, 0, 0, 0, 0x7F }, Bytes(buffer, 9));
		Module.CopyStringToBuffer(buffer, "ABCDEFGHIJ", 8);
		// Ten characters into a count of 8 are cut to eight with no terminator, overwriting the
		// earlier zeros.
		Assert.Equal(Encoding.ASCII.GetBytes("ABCDEFGH\x7F"), Bytes(buffer, 9));
		Module.CopyStringToBufferTerminated(buffer, "abcdefghij", 8, false);
		Assert.Equal(Encoding.ASCII.GetBytes("abcdefgh\x7F"), Bytes(buffer, 9));
		Module.CopyStringToBufferTerminated(buffer, "ABCDEFGHIJ", 8, true);
		// With true the last of the 8 bytes becomes the terminator, so only seven characters fit;
		// with false all eight are kept.
		Assert.Equal(Encoding.ASCII.GetBytes("ABCDEFG\0\x7F"), Bytes(buffer, 9));
		Module.CopyStringToBufferPadded(buffer, "0123456789", 8);
		// The padded copy always ends with a terminator: seven characters then 0.
		Assert.Equal(Encoding.ASCII.GetBytes("0123456\0\x7F"), Bytes(buffer, 9));
		Module.CopyStringToBufferPadded(buffer, null, 8);
		// Null writes only a terminator at byte 0; bytes 1 to 6 keep "123456" from the call
		// before.
		Assert.Equal(Encoding.ASCII.GetBytes("\0" + "123456\0\x7F"), Bytes(buffer, 9));
	}

	[Fact]
	public void FillComboBoxItemsGoesOnWhereItStopped()
	{
		// Three zero-terminated strings at offsets 0, 4 and 8; the table lists those offsets, each
		// relative to the block used as the context pointer.
		byte[] block = Encoding.ASCII.GetBytes("one\0two\0three\0");
		int[] offsets = { 0, 4, 8 };
		using (ComboBox comboBox = new ComboBox())
		{
			fixed (byte* context = block)
			fixed (int* table = offsets)
			{
				int* position = table;
				// The first call reads two entries, adding "one" and "two" and moving position
				// forward by two; the second call, with the default count, adds "three" and leaves
				// position one past the last entry.
				Module.FillComboBoxItems((NativeContext*)context, ref position, comboBox, 2u);
				Module.FillComboBoxItems((NativeContext*)context, ref position, comboBox);
				Assert.True(position == table + 3);
			}
			Assert.Equal(new[] { "one", "two", "three" }, comboBox.Items.Cast<string>());
			// Filling adds items without selecting any of them.
			Assert.Equal(-1, comboBox.SelectedIndex);
		}
	}

	[Fact]
	public void PathAccessibility()
	{
		// A file and a folder both count; a missing path, an empty string and null do not.
		Assert.True(Module.IsPathAccessible(MakeFile("a.txt")));
		Assert.True(Module.IsPathAccessible(folder));
		Assert.False(Module.IsPathAccessible(Path.Combine(folder, "missing.txt")));
		Assert.False(Module.IsPathAccessible(""));
		Assert.False(Module.IsPathAccessible(null));
		// A running program's own file opens for reading but not for writing, even for root.
		string running = Process.GetCurrentProcess().MainModule.FileName;
		Assert.False(Module.TestPathError(false, running));
		Assert.True(Module.TestPathError(true, running));
	}

	/// <summary>
	/// Runs show and answers its file dialog: types fileName and presses Open, or cancels when it is
	/// null. Any other window, or the dialog still open after the answer, is closed.
	/// </summary>
	static string Answer(string fileName, Func<string> show)
	{
		// Shared across ticks: the first dialog found gets the answer, and any modal form still
		// found on a later tick is closed so show cannot block forever.
		bool answered = false;
		// A Windows Forms timer ticks on the UI thread, through the message loop the modal dialog
		// runs while show is blocked, polling every 100 ms.
		using (Timer timer = new Timer { Interval = 100 })
		{
			timer.Tick += (sender, e) =>
			{
				// The last modal form is the one opened most recently.
				Form form = Application.OpenForms.Cast<Form>().LastOrDefault(open => open.Modal);
				if (form == null)
				{
					return;
				}
				Control[] controls = form.Controls.Cast<Control>().ToArray();
				// The "File name:" label marks the form as the file dialog; any other form is
				// closed.
				Label label = controls.OfType<Label>().FirstOrDefault(control => control.Text == "File name:");
				if (answered || label == null)
				{
					form.Close();
					return;
				}
				answered = true;
				if (fileName != null)
				{
					// The name goes into the combo box lying nearest in height to the label; the
					// exact type match skips subclasses of ComboBox.
					controls.Where(control => control.GetType() == typeof(ComboBox)).OrderBy(control => Math.Abs(control.Top - label.Top)).First().Text = fileName;
				}
				controls.OfType<Button>().First(button => button.Text == (fileName == null ? "Cancel" : "Open")).PerformClick();
			};
			timer.Start();
			// The timer is disposed only after show returns, so ticks run for the whole time the
			// dialog is open.
			return show();
		}
	}

	[Fact]
	public void OpenFileDialogRemembersTheFolder()
	{
		// The dialog starts in the remembered folder, so that must exist.
		PackageInfo settings = new PackageInfo();
		settings.Signature = folder;
		// Saved so the fresh PackageInfo instances below read the same value back.
		settings.Save();
		string chosen = Path.Combine(folder, "chosen");
		Directory.CreateDirectory(chosen);
		string file = MakeFile(Path.Combine("chosen", "a.txt"));
		Assert.Equal(file, Answer(file, () => Module.ShowOpenFileDialog(null, null)));
		// Picking a file updates the remembered folder to that file's folder.
		Assert.Equal(chosen, new PackageInfo().Signature);

		Assert.Null(Answer(null, () => Module.ShowOpenFileDialog(null, null)));
		string other = MakeFile("b.txt");
		// With a filter and a folder given, the file is still returned, but the remembered folder
		// stays the earlier one.
		Assert.Equal(other, Answer(other, () => Module.ShowOpenFileDialog("Text|*.txt", folder)));
		Assert.Equal(chosen, new PackageInfo().Signature);
	}

	[Fact]
	public void AesBlocksMatchRijndaelWithKeyFromTheKeyBuffer()
	{
		// Key bytes 1 to 16 and IV bytes 100 to 115.
		byte[] key = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
		byte[] iv = Enumerable.Range(100, 16).Select(i => (byte)i).ToArray();
		// 32 ASCII characters, exactly two 16-byte blocks, so no padding is needed.
		byte[] plain = Encoding.ASCII.GetBytes("two blocks of sixteen bytes each");
		// TransformAesBlock takes the key through the pointer it is passed; here that pointer is
		// Module's own key buffer, so the key is written there first.
		Marshal.Copy(key, 0, new IntPtr(Module.GetKeyBuffer()), 16);
		RijndaelManaged rijndael = new RijndaelManaged { Padding = PaddingMode.None };
		// RijndaelManaged uses CBC with 16-byte blocks by default; with no padding the output is
		// also 32 bytes, so equal bytes show the in-place result is AES-128 in CBC with this IV.
		byte[] expected = rijndael.CreateEncryptor(key, iv).TransformFinalBlock(plain, 0, 32);
		byte[] data = (byte[])plain.Clone();
		fixed (byte* ivPointer = iv)
		fixed (byte* dataPointer = data)
		{
			Module.TransformAesBlock(ivPointer, (byte*)Module.GetKeyBuffer(), dataPointer, 32, true);
			Assert.Equal(expected, data);
			Module.TransformAesBlock(ivPointer, (byte*)Module.GetKeyBuffer(), dataPointer, 32, false);
		}
		// Decrypting with the same IV array gives back the plain text.
		Assert.Equal(plain, data);
		Assert.Equal(19, Module.GetRecordSize());
	}

	[Fact]
	public void HasFileExtensionIgnoresCaseAndNeedsTheDot()
	{
		// The extension is compared ignoring case and must include its dot.
		Assert.True(Module.HasFileExtension(@"dir/name.TXT", ".txt"));
		Assert.False(Module.HasFileExtension(@"dir/name.txt", "txt"));
		Assert.False(Module.HasFileExtension(@"dir/name", ".txt"));
	}

	[Fact]
	public void BigEndianIntegersKeepTheHighBit()
	{
		byte* buffer = stackalloc byte[8];
		// 0x8234 has the high bit set, so a sign extension would show; the high byte 0x82 comes
		// first.
		Module.WriteUInt16BigEndian(buffer, 0x8234);
		Assert.Equal(0x82, buffer[0]);
		Assert.Equal((ushort)0x8234, Module.ReadUInt16BigEndian(buffer));
		Module.WriteUInt32BigEndian(buffer, 0x87654321u);
		Assert.Equal(0x87, buffer[0]);
		Assert.Equal(0x21, buffer[3]);
		Assert.Equal(0x87654321u, Module.ReadUInt32BigEndian(buffer));
		Module.WriteUInt64BigEndian(buffer, 0xF123456789ABCDEFul);
		Assert.Equal(0xF1, buffer[0]);
		Assert.Equal(0xEF, buffer[7]);
		Assert.Equal(0xF123456789ABCDEFul, Module.ReadUInt64BigEndian(buffer));
	}

	[Fact]
	public void TrimPrefixIfMatchedIgnoresCase()
	{
		// A case-insensitive match is removed only when the flag is true; a text shorter than the
		// prefix, or one not starting with it, comes back unchanged.
		Assert.Equal("Name", Module.TrimPrefixIfMatched("PREFIXName", true, "prefix"));
		Assert.Equal("PREFIXName", Module.TrimPrefixIfMatched("PREFIXName", false, "prefix"));
		Assert.Equal("pre", Module.TrimPrefixIfMatched("pre", true, "prefix"));
		Assert.Equal("OtherName", Module.TrimPrefixIfMatched("OtherName", true, "prefix"));
	}

	[Fact]
	public void GetChildAttributeValueTellsMissingChildFromMissingAttribute()
	{
		XmlDocument document = new XmlDocument();
		document.LoadXml("<root><item name=\"first\"/><item name=\"second\"/><bare/></root>");
		XmlElement root = document.DocumentElement;
		// The first matching child wins; a child without the attribute gives "", while no such
		// child gives null.
		Assert.Equal("first", Module.GetChildAttributeValue(root, "item", "name"));
		Assert.Equal("", Module.GetChildAttributeValue(root, "bare", "name"));
		Assert.Null(Module.GetChildAttributeValue(root, "none", "name"));
	}

	[Fact]
	public void AddLabelToPanelPlacesLabelsSideBySide()
	{
		using (Panel panel = new Panel())
		using (ToolTip toolTip = new ToolTip())
		{
			// left is moved past each label plus 2: 5 + 42 = 47 for the second label, then 47 + 32
			// = 79.
			int left = 5;
			Module.AddLabelToPanel(panel, toolTip, &left, 40, 20, Color.Black, Color.White, "A", "tip A");
			Module.AddLabelToPanel(panel, toolTip, &left, 30, 20, Color.Red, Color.Blue, "B", null);
			Assert.Equal(5 + 42 + 32, left);
			Label first = (Label)panel.Controls[0];
			Label second = (Label)panel.Controls[1];
			Assert.Equal(new Rectangle(5, 0, 40, 20), first.Bounds);
			Assert.Equal(new Rectangle(47, 0, 30, 20), second.Bounds);
			Assert.Equal("B", second.Text);
			Assert.Equal(Color.Blue, second.BackColor);
			Assert.Equal("tip A", toolTip.GetToolTip(first));
			// A null tip sets no tool tip, and GetToolTip then returns "".
			Assert.Equal("", toolTip.GetToolTip(second));
		}
	}

	[Fact]
	public void ReadRecordFromBufferUnpacksEveryField()
	{
		NativeRecord record;
		byte* data = (byte*)&record;
		for (int i = 0; i < sizeof(NativeRecord); i++)
		{
			// Every byte starts as 0xEE, so padding between fields stays 0xEE and any field read
			// from the wrong offset shows.
			data[i] = 0xEE;
		}
		data[0] = 3;
		*(uint*)(data + 4) = 0xA0000001u;
		*(int*)(data + 8) = -7;
		*(uint*)(data + 12) = 16;
		*(long*)(data + 16) = 1234567890123L;
		*(long*)(data + 24) = 1L << 40;
		// The three flag bytes are 1, 0 and 2; the asserts show any non-zero byte reads as true.
		data[32] = 1;
		data[33] = 0;
		data[34] = 2;
		*(long*)(data + 40) = 99;
		DateTime created = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
		DateTime modified = new DateTime(2021, 6, 7, 8, 9, 10, 120, DateTimeKind.Utc);
		// Both timestamps are written as UTC at offsets 48 and 58; the header hands them back in
		// local time.
		Module.WriteNativeTimestamp((NativeTimestamp*)(data + 48), ref created, true);
		Module.WriteNativeTimestamp((NativeTimestamp*)(data + 58), ref modified, true);
		*(int*)(data + 68) = 4;
		// Content at 72 and Title at 332 are 260 bytes each, so Title ends exactly at byte 592.
		Module.CopyStringToBufferPadded((sbyte*)(data + 72), "the content", 260);
		Module.CopyStringToBufferPadded((sbyte*)(data + 332), "the title", 260);

		BinaryHeader header = new BinaryHeader();
		Module.ReadRecordFromBuffer(header, &record);
		Assert.Equal(3, header.Version);
		Assert.Equal(0xA0000001u, header.Flags);
		Assert.Equal(-7, header.Position);
		Assert.Equal(16u, header.Alignment);
		Assert.Equal(1234567890123L, header.Timestamp);
		Assert.Equal(1L << 40, header.Size);
		Assert.True(header.IsReadOnly);
		Assert.False(header.IsHidden);
		Assert.True(header.IsArchived);
		Assert.Equal(99L, header.Offset);
		Assert.Equal(created.ToLocalTime(), header.CreatedAt);
		Assert.Equal(modified.ToLocalTime(), header.ModifiedAt);
		Assert.Equal(4, header.Skip);
		Assert.Equal("the content", header.Content);
		Assert.Equal("the title", header.Title);
	}

	[Fact]
	public void CallWithAnsiStringOpensAnExistingFileOnly()
	{
		StatusFlag status;
		// An existing file gives 0 and a status byte of 1.
		Assert.Equal(0u, Module.CallWithAnsiString(null, MakeFile("open.txt"), &status));
		Assert.Equal(1, *(byte*)&status);
		string missing = Path.Combine(folder, "missing.txt");
		// A missing file gives this nonzero code with a status byte of 0.
		Assert.Equal(0x80070002u, Module.CallWithAnsiString(null, missing, &status));
		Assert.Equal(0, *(byte*)&status);
		// The call does not create the file it could not find.
		Assert.False(File.Exists(missing));
	}
}
