/*
 * Tests the native wrapper layer over the local connection: stream-type and text-encoding
 * detection, the loaded plugin map, exporting mounted evidence in three ways, how native failures
 * map to exception types, the leak checker and the memory report. Each test writes its inputs
 * under a fresh temp folder, and Dispose deletes that folder. Detection opens a written file as a
 * folder storage and reads its "binary_file" stream. Export mounts a small evidence tree, opens
 * two of its storages and hands them, paired with target subpaths, to the export processor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using P2CModel.NativeWrappers;
using P2CModel.PluginContexts;
using P2CModel.Sessions;
using P2CTypes;
using Xunit;

namespace Tests
{
	// RefCounterChecker is process-wide, so these tests run alone.
	[CollectionDefinition("Native", DisableParallelization = true)]
	public class NativeCollection
	{
	}

	[Collection("Native")]
	public class NativeWrappersTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own folder name.
		/// Nothing exists there until Make writes into it, which is why Dispose first checks for
		/// the folder.
		/// </summary>
		private string dir = Path.Combine(Path.GetTempPath(), "nw-" + Guid.NewGuid().ToString("N"));
		private Connection conn = Connection.Local;

		public void Dispose()
		{
			if (Directory.Exists(dir))
				Directory.Delete(dir, true);
		}

		/// <summary>
		/// Writes the content at dir/relative, creating any missing parent folders. It returns the
		/// full path so a test can pass it straight to detection, mounting or a deliberately bad
		/// target.
		/// </summary>
		private string Make(string relative, byte[] content)
		{
			string path = Path.Combine(dir, relative);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, content);
			return path;
		}

		private string Make(string relative, string content)
		{
			return Make(relative, Encoding.UTF8.GetBytes(content));
		}

		/// <summary>
		/// Opens the file as a folder storage with no user context, then runs type detection and
		/// encoding detection on its one "binary_file" stream. Plugin ids go into a new list.
		/// Detected categories are appended to the caller's list, so callers clear it between
		/// calls; it may be null. The using blocks dispose the stream before the storage.
		/// </summary>
		private List<int> Detect(string file, List<DetectCategoryType> categories, out string encoding)
		{
			List<int> types = new List<int>();
			using (StorageWrapper storage = StorageWrapper.GetFolderStorage(file, null))
			using (RandomStreamWrapper stream = (RandomStreamWrapper)storage.OpenStream("binary_file"))
			{
				conn.StreamDetectorManager.DetectStream(stream, types, categories);
				encoding = conn.StreamDetectorManager.DetectEncoding(stream);
			}
			return types;
		}

		[Fact]
		public void DetectStreamGivesThePluginsThatAcceptTheStream()
		{
			List<DetectCategoryType> categories = new List<DetectCategoryType>();
			string encoding;
			// A SQLite header under skype/ must be claimed by exactly one plugin, skype_import, in
			// the Chat category. Assert.Single fails if any other plugin also accepts it.
			List<int> types = Detect(Make("skype/main.db", "SQLite format 3\0data"), categories, out encoding);
			Assert.Equal("skype_import", conn.StreamDetectorManager.TryGet(Assert.Single(types)).PluginName);
			Assert.Equal(DetectCategoryType.Chat, Assert.Single(categories));

			categories.Clear();
			types = Detect(Make("in/msg.eml", "From: a@b.org\r\nSubject: x\r\n\r\nbody"), categories, out encoding);
			Assert.Equal("eml_plugin", conn.StreamDetectorManager.TryGet(Assert.Single(types)).PluginName);
			Assert.Equal(DetectCategoryType.Mail, Assert.Single(categories));

			categories.Clear();
			// No plugin accepts this text, so both the id list and the category list stay empty.
			Assert.Empty(Detect(Make("notes.txt", "From: nobody"), categories, out encoding));
			Assert.Empty(categories);
		}

		[Fact]
		public void DetectEncodingReadsTheBytes()
		{
			string encoding;
			Detect(Make("a.txt", "h\u00e9llo"), null, out encoding);
			Assert.Equal("utf-8", encoding);
			// Only the UTF-16LE preamble, with no text after it.
			Detect(Make("b.txt", Encoding.Unicode.GetPreamble()), null, out encoding);
			Assert.Equal("utf-16le", encoding);
			// FE FF is the big-endian byte order mark.
			Detect(Make("c.txt", new byte[] { 0xFE, 0xFF, 0, 0x41 }), null, out encoding);
			Assert.Equal("utf-16be", encoding);
			// GetBytes writes no preamble, so in these two cases the byte order has to be judged
			// from the content alone.
			Detect(Make("e.txt", Encoding.Unicode.GetBytes("hello")), null, out encoding);
			Assert.Equal("utf-16le", encoding);
			Detect(Make("f.txt", Encoding.BigEndianUnicode.GetBytes("hello")), null, out encoding);
			Assert.Equal("utf-16be", encoding);
			// 0xE9 followed by 0x6C is not valid UTF-8, so this input is expected to fall back to
			// windows-1252.
			Detect(Make("d.txt", new byte[] { 0x68, 0xE9, 0x6C }), null, out encoding);
			Assert.Equal("windows-1252", encoding);
		}

		[Fact]
		public void PluginMapNamesEachPluginOnce()
		{
			StreamDetectorManager manager = conn.StreamDetectorManager;
			string encoding;
			int type = Detect(Make("p.dat", "Miranda ICQ DB\0"), null, out encoding)[0];
			Assert.Equal("miranda_import", manager.TryGet(type).PluginName);
			// An id that no plugin has gives null instead of throwing.
			Assert.Null(manager.TryGet(-1));
			// The set and the list both count 19, so no plugin name appears twice in
			// LoadedPlugins.
			Assert.Equal(19, new HashSet<string>(manager.LoadedPlugins).Count);
			Assert.Equal(19, manager.LoadedPlugins.Count);
			Assert.Contains("windows_mail_plugin", manager.LoadedPlugins);
		}

		// Evidence: disk (typed by a descriptor) holding a.txt, and mail/m.eml.
		private StorageWrapper MakeEvidence(UserContext ctx)
		{
			Make("ev/disk/a.txt", "alpha");
			// The descriptor next to the disk folder types that storage as NTFS. The export theory
			// expects it copied beside the exported disk folder, as one/disk.p2c.
			Make("ev/disk.p2c", "type=NTFS\n");
			Make("ev/mail/m.eml", "From: x\r\n\r\nhi");
			return conn.StorageProcessor.MountSource(ctx, Path.Combine(dir, "ev"), 0, null);
		}

		private void Export(string how, string target)
		{
			using (UserContext ctx = new UserContext(conn))
			using (StorageWrapper root = MakeEvidence(ctx))
			using (StorageWrapper disk = root.OpenStorage("disk"))
			using (StorageWrapper mail = root.OpenStorage("MAIL"))
			using (StorageContainer options = new StorageContainer())
			using (ExportSession session = new ExportSession("test"))
			using (EnumObserver observer = new EnumObserver())
			{
				// Storages and paths pair up by index: disk goes under "one" and mail under "two",
				// which is where the theory data looks for them.
				List<StorageWrapper> storages = new List<StorageWrapper>(new StorageWrapper[] { disk, mail });
				List<string> paths = new List<string>(new string[] { "one", "two" });
				List<NativeStatus> finished = new List<NativeStatus>();
				// A run uses only one of these two observers: the session for the path and URL
				// exports, the EnumObserver for the direct one. The closing assertion needs
				// exactly one Ok across both, so the export must finish once and succeed.
				session.SessionObserver.Finished += delegate(NativeStatus status) { finished.Add(status); };
				observer.Finished += delegate(NativeStatus status) { finished.Add(status); };
				if (how == "path")
					conn.ExportProcessor.ExportByPath(ctx, session, null, storages, paths, options, target, new List<string>());
				else if (how == "direct")
					conn.ExportProcessor.ExportByPathDirect(ctx, null, storages, paths, options, target, observer, new List<string>());
				else
					conn.ExportProcessor.ExportByURL(ctx, session, null, new List<string>(new string[] { "disk", "mail\\m.eml" }),
						root, paths, options, target);
				Assert.Equal(new NativeStatus[] { NativeStatus.Ok }, finished.ToArray());
			}
		}

		[Theory]
		[InlineData("path", "one/disk/a.txt", "two/mail/m.eml")]
		[InlineData("direct", "one/disk/a.txt", "two/mail/m.eml")]
		[InlineData("url", "one/disk/a.txt", "two/m.eml")]
		public void ExportWritesTheStoragesUnderTheTarget(string how, string first, string second)
		{
			string target = Path.Combine(dir, "out");
			Export(how, target);
			Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, first)));
			Assert.Equal("From: x\r\n\r\nhi", File.ReadAllText(Path.Combine(target, second)));
			Assert.Equal("type=NTFS\n", File.ReadAllText(Path.Combine(target, "one/disk.p2c")));
		}

		[Fact]
		public void ExportToATargetThatCannotBeWrittenThrows()
		{
			// The target lies under a regular file, so no folder can be made there. The native
			// failure surfaces as Win32FailNativeException carrying the system's "Not a directory"
			// text, before Export's own assertion is reached.
			string target = Path.Combine(Make("file", "x"), "out");
			Exception ex = Assert.Throws<Win32FailNativeException>(delegate { Export("path", target); });
			Assert.Contains("Not a directory", ex.Message);
		}

		[Fact]
		public void MountErrorsComeBackAsTheirExceptions()
		{
			using (UserContext ctx = new UserContext(conn))
			{
				string mail = Make("m/m.eml", "From: x\r\n\r\n");
				// A path that does not exist fails to open. Forcing the pst_import plugin on a
				// mail file and asking for a plugin id of the plain temp folder are both reported
				// as not supported.
				Assert.Throws<OpenFailedException>(delegate { StorageWrapper.GetFolderStorage(mail + "x", ctx); });
				Assert.Throws<NotSupportedNativeException>(delegate { conn.StorageProcessor.MountSource(ctx, mail, 0, "pst_import"); });
				Assert.Throws<NotSupportedNativeException>(delegate { conn.StorageProcessor.GetPluginIdSource(ctx, dir, 0); });
			}
			// Passes only if none of the failed calls above left a counted wrapper alive.
			RefCounterChecker.CheckObjects();
		}

		[Fact]
		public void CheckObjectsNamesAndDisposesLeaks()
		{
			// Clears any leaks left by earlier tests in the process, so that the count checked
			// below is exactly one.
			try { RefCounterChecker.CheckObjects(); } catch (RefCounterCheckerException) { }
			StorageWrapper leaked;
			using (UserContext ctx = new UserContext(conn))
			{
				leaked = StorageWrapper.GetFolderStorage(Make("l/leak.bin", "x"), ctx);
			}
			// The context was disposed but the storage opened in it was not; that storage is the
			// leak the checker must name.
			RefCounterCheckerException ex = Assert.Throws<RefCounterCheckerException>(delegate { RefCounterChecker.CheckObjects(); });
			Assert.Contains("Resources licks (1):", ex.ToString());
			Assert.Contains("\t" + leaked.ToString() + "\tcounter = 1", ex.ToString());
			Assert.StartsWith("StorageWrapper 0x", leaked.ToString());
			// Once it has reported, the checker has released the leaked wrapper (its counter is
			// back to 0) and dropped it. The next check therefore passes.
			Assert.Equal(0, leaked.RefCounter);
			RefCounterChecker.CheckObjects();
		}

		[Fact]
		public void MemoryInfoHasTheRealFigures()
		{
			string memTotal = null;
			// Builds the expected figure from the MemTotal line. For example, "MemTotal:  16303480
			// kB" splits to "16303480", which "{0:#,#}" formats as "16,303,480" under a culture
			// that uses commas.
			foreach (string line in File.ReadAllLines("/proc/meminfo"))
				if (line.StartsWith("MemTotal:"))
					memTotal = string.Format("{0:#,#}", long.Parse(line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]));
			string info = RefCounterChecker.GetProcessMemoryInfo(conn);
			Assert.Contains("Total Kb of physical memory - " + memTotal + "\r\n", info);
			Assert.Matches(@"p2c Native - [\d,]+ \(", info);
			Assert.Matches(@"\r\n\tskype_import - [\d,]* \([\d,]*\) - heap 0x[0-9A-F]+", info);
			// Without a connection the report has no plugin lines.
			Assert.DoesNotContain("skype_import", RefCounterChecker.GetProcessMemoryInfo(null));
		}
	}
}
