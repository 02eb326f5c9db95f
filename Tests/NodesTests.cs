/*
 * Builds evidence folders whose storages are described by ".p2c" descriptor files, mounts them
 * into a case through the main model, and checks the node classes, properties, categories, icons,
 * grid columns, node-type attributes and sorting values that come out. Put, MakeEvidence, Mount
 * and Child are internal static helpers that SearchResultsControlTests reuses. Every test mounts
 * into dir/case, and Dispose disposes the case returned by OpenCase for that folder before
 * deleting the folder. A few tests exercise factories, sorting values and the attribute parser
 * directly, without mounting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using P2CModel.CounterLogic;
using P2CModel.NativeWrappers;
using P2CModel.Nodes.Smart_Analyser;
using P2CModel.Nodes.Smart_Analyser.AdvancedSaFactories;
using P2CModel.Nodes.Storage;
using P2CModel.Nodes.Storage.Archive;
using P2CModel.Nodes.Storage.Case;
using P2CModel.Nodes.Storage.Chat.Hello;
using P2CModel.Nodes.Storage.Chat.ICQ;
using P2CModel.Nodes.Storage.Chat.Skype;
using P2CModel.Nodes.Storage.Chat.Trillian;
using P2CModel.Nodes.Storage.Chrome;
using P2CModel.Nodes.Storage.EXT;
using P2CModel.Nodes.Storage.FAT;
using P2CModel.Nodes.Storage.Firefox;
using P2CModel.Nodes.Storage.HFS;
using P2CModel.Nodes.Storage.NEMX;
using P2CModel.Nodes.Storage.NFS;
using P2CModel.Nodes.Storage.NTFS;
using P2CModel.Nodes.Storage.Registry;
using P2CModel.NodesLogic;
using UtilsLib.Generic;
using UtilsLib.PropertyUtils;
using Xunit;

namespace Tests
{
	[Collection("Model")]
	public class NodesTests : IDisposable
	{
		/// <summary>
		/// Hex text passed as the binary value of the places record's icon line.
		/// </summary>
		internal const string Png = "89504e470d0a1a0a0000000d49484452000000010000000108000000003a7e9b550000000a49444154789c636000000002000148afa4710000000049454e44ae426082";
		private string dir = Path.Combine(Path.GetTempPath(), "nodes" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			// Mount opens dir/case through the same OpenCase call; the returned case is disposed
			// before the folder under it is deleted.
			P2CModel.Model.Model.MainModel.OpenCase(Path.Combine(dir, "case")).Dispose();
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// A storage made of a descriptor; a folder storage also gets its folder.
		/// </summary>
		internal static void Put(string path, bool folder, params string[] lines)
		{
			// A leaf storage needs only its parent folder, because only its descriptor is written.
			// For example, Put("ev/chat/hello1", false, ...) creates ev/chat and writes
			// ev/chat/hello1.p2c, with no hello1 entry of its own.
			Directory.CreateDirectory(folder ? path : Path.GetDirectoryName(path));
			// Each line is either "type=..." for the node type or name:type=value for a property,
			// e.g. "mft_zone_start:long=100". File.WriteAllLines writes one line each.
			File.WriteAllLines(path + ".p2c", lines);
		}

		/// <summary>
		/// An evidence folder holding every storage node type.
		/// </summary>
		internal static string MakeEvidence(string dir)
		{
			string ev = Path.Combine(dir, "evidence");
			string d1 = Path.Combine(ev, "disk1");
			Put(d1, true, "type=NTFS", "mft_zone_start:long=100", "volume_label:string=SYS");
			Put(Path.Combine(d1, "windows"), true, "type=NTFS/Folder");
			Put(Path.Combine(d1, "windows", "system32"), true, "type=NTFS/Folder");
			Put(Path.Combine(d1, "windows", "system32", "config"), true, "type=NTFS/Folder");
			// Three semicolon-separated entries. The smart analyser test expects the first to be
			// listed as available and the other two as not available.
			Put(Path.Combine(d1, "windows", "system32", "config", "system"), false,
				"detector.Browsers:string=windows;missing;d:\\apps");
			// A plain file with no descriptor. Reading disk1 lists it after all of the folders.
			File.WriteAllText(Path.Combine(d1, "a.txt"), "keyword text");
			Put(Path.Combine(d1, "$Free"), true, "type=NTFS/FreeSpaces");
			Put(Path.Combine(d1, "$Detected"), true, "type=NTFS/FreeSpacesDetected");
			Put(Path.Combine(d1, "$Detected", "hfs"), true, "type=HFS/FreeSpacesDetected");
			Put(Path.Combine(d1, "$Detected", "hfs", "chunk"), false, "type=HFS/FreeSpace", "block:int=7");
			Put(Path.Combine(d1, "$Detected", "ext"), true, "type=EXT/FreeSpaces");
			string d2 = Path.Combine(ev, "disk2");
			Put(d2, true, "type=FAT");
			Put(Path.Combine(d2, "$Free"), true, "type=FAT/FreeSpacesDetected");
			Put(Path.Combine(d2, "docs"), true, "type=FAT/Folder");
			// The bool and string attributes here land in different categories, "Attributes" and
			// "General".
			Put(Path.Combine(d2, "arc"), true, "type=Archive", "archive_atr_hidden:bool=true", "archive_comment:string=c");
			Put(Path.Combine(d2, "arc", "z.doc"), false, "type=Archive/File");
			Put(Path.Combine(d2, "arc", "a"), true, "type=Archive/Folder");
			string chat = Path.Combine(ev, "chat");
			// Property names may contain spaces. receiver_nick surfaces as the "Receiver"
			// property, and the date text is parsed into the node's TimeStamp.
			Put(Path.Combine(chat, "hello1"), false, "type=chat/hello/message", "message time:date=2020-05-01 10:00:00",
				"message text:string=hi there", "sender nick:string=bob", "receiver_nick:string=ann");
			// Numeric gender codes become text: 1 shows as "Female" here, and 2 on the miranda
			// profile shows as "Male". The message counter stays an int, 12.
			Put(Path.Combine(chat, "icq"), false, "type=chat/icq/profile", "ContactGender:int=1", "ContactMessagesCounter:int=12");
			Put(Path.Combine(chat, "miranda"), false, "type=chat/miranda/profile", "owner_icq_gender:int=2", "owner_icq_nick:string=al", "ContactAge:int=30", "owner_msn_nick:string=alan");
			Put(Path.Combine(chat, "transfer"), false, "type=chat/skype/transfer", "file_name:string=f.zip");
			Put(Path.Combine(chat, "trillian"), true, "type=chat/trillian/database");
			Put(Path.Combine(chat, "trillian", "m1"), false, "type=chat/trillian/message", "message text:string=yo");
			string web = Path.Combine(ev, "web");
			Put(Path.Combine(web, "chrome"), true, "type=Chrome/history");
			Put(Path.Combine(web, "chrome", "h1"), false, "type=Chrome/history/item", "URL:string=http://a.example/");
			// visit_type 2 is expected to show as "Typed".
			Put(Path.Combine(web, "places1"), false, "type=Firefox/Places/record", "visit_type:int=2", "icon:binary=" + Png);
			Put(Path.Combine(web, "attach"), true, "type=NEMX/attachments");
			Put(Path.Combine(web, "plugin"), true, "type=NFS/plugin");
			// Of these three lines, the node is expected to expose a single property, the SID,
			// with empty Permissions.
			Put(Path.Combine(web, "ace"), false, "type=Registry/ACE", "ace_sid:string=S-1-5-18", "ace_flags:string=inherit", "owner:string=root");
			return ev;
		}

		internal static MountPointNode Mount(string caseFolder, string source)
		{
			P2CModel.Model.Case activeCase = P2CModel.Model.Model.MainModel.OpenCase(caseFolder);
			// CreateMountPoint hands its result back through this holder, not through a return
			// value.
			ObjectRef<MountPointNode> mountPoint = new ObjectRef<MountPointNode>(null);
			activeCase.CaseNode.CreateMountPoint(source, null, MountSourceType.Folder, Connection.Local.IpAddress,
				Connection.Local.Port, null, mountPoint);
			return mountPoint.Value;
		}

		internal static INode Child(INode node, string path)
		{
			// The path is slash-separated and relative to node, e.g. "disk1/$Detected/hfs".
			return SARootNode.OpenNodeByPath(node, path, null);
		}

		/// <summary>
		/// Finds a property by its display name; it returns null when no property has that name, so
		/// a missing one shows up as an unequal value.
		/// </summary>
		private static object Property(INode node, string header)
		{
			foreach (PropertySpec spec in node.PropertyBag.Properties)
			{
				if (spec.Name == header)
				{
					return spec.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Unlike Property, this throws when the header is missing, so a misnamed header fails
		/// loudly instead of comparing against null.
		/// </summary>
		private static string Category(INode node, string header)
		{
			foreach (PropertySpec spec in node.PropertyBag.Properties)
			{
				if (spec.Name == header)
				{
					return spec.Category;
				}
			}
			throw new KeyNotFoundException(header);
		}

		[Fact]
		public void MountedEvidenceGivesEachStorageItsNodeType()
		{
			MountPointNode mountPoint = Mount(Path.Combine(dir, "case"), MakeEvidence(dir));
			// The evidence folder itself has no descriptor and mounts as a plain NFS folder.
			INode root = mountPoint.Nodes[0];
			Assert.IsType<NFSFolderNode>(root);
			Dictionary<string, Type> types = new Dictionary<string, Type>();
			types.Add("disk1", typeof(NTFSRootNode));
			types.Add("disk1/windows", typeof(NTFSFolderNode));
			types.Add("disk1/$Free", typeof(NTFSFreeSpacesFolderNode));
			types.Add("disk1/$Detected/hfs", typeof(HFSFreeSpacesFolderNode));
			types.Add("disk1/$Detected/hfs/chunk", typeof(HFSFreeSpaceNode));
			types.Add("disk1/$Detected/ext", typeof(EXTFreeSpacesFolderNode));
			types.Add("disk2", typeof(FATRootNode));
			types.Add("disk2/$Free", typeof(FATFreeSpacesFolderNode));
			types.Add("disk2/arc", typeof(ArchiveRootNode));
			types.Add("chat/hello1", typeof(Hello_MessageNode));
			types.Add("chat/icq", typeof(ICQ_ProfileNode));
			types.Add("chat/transfer", typeof(Skype_TransferNode));
			types.Add("chat/trillian", typeof(Trillian_DatabaseNode));
			types.Add("web/chrome", typeof(ChromeHistoryRootNode));
			types.Add("web/places1", typeof(FirefoxPlacesRecordNode));
			types.Add("web/attach", typeof(NEMX_AttachmentsNode));
			types.Add("web/plugin", typeof(NFSPluginRootNode));
			types.Add("web/ace", typeof(RegistryACESecurityNode));
			foreach (KeyValuePair<string, Type> pair in types)
			{
				// IsType requires exactly the listed class, so a subclass would also fail here.
				Assert.IsType(pair.Value, Child(root, pair.Key));
			}
			// A node URL extends the mount point URL with "/" and the path from the mounted
			// folder; the +1 skips that slash.
			Assert.Equal("evidence/disk1/windows", Child(root, "disk1/windows").URL.Substring(mountPoint.URL.Length + 1));
			Assert.Equal("filesystem", Child(root, "disk1").IconName);
			Assert.Equal("chat_message", Child(root, "chat/hello1").IconName);
		}

		[Fact]
		public void ReadingSortsFoldersFirstAndReportsProgress()
		{
			INode root = Mount(Path.Combine(dir, "case"), MakeEvidence(dir)).Nodes[0];
			NTFSRootNode disk1 = (NTFSRootNode)Child(root, "disk1");
			List<string[]> progress = new List<string[]>();
			disk1.Progress += delegate(INode node, string[] values) { progress.Add(values); };
			disk1.Read();
			List<string> names = new List<string>();
			foreach (INode n in disk1.Nodes)
			{
				names.Add(n.Name);
			}
			// Folders come first, ordered by name ($Detected, $Free, windows), then a.txt. Only
			// the first four are compared because disk1 has more children after them, such as the
			// smart analyser node.
			Assert.Equal(new string[] { "$Detected", "$Free", "windows", "a.txt" }, names.GetRange(0, 4).ToArray());
			Assert.NotEmpty(progress);
			ArchiveRootNode arc = (ArchiveRootNode)Child(root, "disk2/arc");
			arc.Read();
			// The folder "a" precedes the file z.doc.
			Assert.IsType<ArchiveFolderNode>(arc.Nodes[0]);
			Assert.IsType<ArchiveFileNode>(arc.Nodes[1]);
		}

		[Fact]
		public void PropertiesTakeTheTextAndCategoriesTheNodesCompute()
		{
			INode root = Mount(Path.Combine(dir, "case"), MakeEvidence(dir)).Nodes[0];
			Hello_MessageNode hello = (Hello_MessageNode)Child(root, "chat/hello1");
			Assert.Equal("hi there", hello.MessageText);
			Assert.Equal("bob", hello.NickName);
			Assert.Equal(new DateTime(2020, 5, 1, 10, 0, 0), hello.TimeStamp);
			Assert.Equal("ann", Property(hello, "Receiver"));

			INode icq = Child(root, "chat/icq");
			Assert.Equal("Female", Property(icq, "Gender"));
			Assert.Equal(12, Property(icq, "Messages"));
			Assert.Equal("General", Category(icq, "Gender"));
			INode miranda = Child(root, "chat/miranda");
			Assert.Equal("Male", Property(miranda, "Gender"));
			Assert.Equal("ICQ", Category(miranda, "Nick name"));
			Assert.Equal("General", Category(miranda, "Age"));
			// The bag also resolves a property by its raw descriptor key through TypeDescriptor,
			// here owner_msn_nick.
			Assert.Equal("alan", TypeDescriptor.GetProperties(miranda.PropertyBag)["owner_msn_nick"].GetValue(null));
			// A miranda profile offers an E-mail column that an ICQ profile does not.
			Assert.Contains("E-mail", ((IGridNode)miranda).PropertiesColumnsNames);
			Assert.DoesNotContain("E-mail", ((IGridNode)icq).PropertiesColumnsNames);

			FirefoxPlacesRecordNode places = (FirefoxPlacesRecordNode)Child(root, "web/places1");
			Assert.Equal("Typed", Property(places, "Visit type"));
			Assert.StartsWith("native_", places.IconName);

			INode disk1 = Child(root, "disk1");
			// Display names differ from descriptor keys: mft_zone_start shows as "MFT zone start"
			// in the "MFT zone" category, and volume_label shows as "Volume label" in "NTFS".
			Assert.Equal("MFT zone", Category(disk1, "MFT zone start"));
			Assert.Equal("NTFS", Category(disk1, "Volume label"));
			INode arc = Child(root, "disk2/arc");
			Assert.Equal("Attributes", Category(arc, "Hidden"));
			Assert.Equal("General", Category(arc, "Comment"));

			RegistryACESecurityNode ace = (RegistryACESecurityNode)Child(root, "web/ace");
			Assert.Equal("S-1-5-18", ace.SID);
			Assert.Equal("", ace.Permissions);
			Assert.Single(ace.PropertyBag.Properties);
		}

		[Fact]
		public void FreeSpaceFoldersShowColumnsOnlyForDetectedItems()
		{
			INode root = Mount(Path.Combine(dir, "case"), MakeEvidence(dir)).Nodes[0];
			IGridNode free = (IGridNode)Child(root, "disk1/$Free");
			IGridNode detected = (IGridNode)Child(root, "disk2/$Free");
			// Only the "detected" free-space types get grid columns. NTFS/FreeSpaces and
			// EXT/FreeSpaces give null, while FAT and HFS detected folders list their own columns.
			Assert.Null(free.PropertiesColumnsNames);
			Assert.Equal("filesystem_free", ((INode)free).IconName);
			Assert.Equal(new string[] { "Size", "Cluster", "Sector" }, detected.PropertiesColumnsNames);
			Assert.Equal("types", ((INode)detected).IconName);
			Assert.Equal(new string[] { "File size", "Block", "Sector" }, ((IGridNode)Child(root, "disk1/$Detected/hfs")).PropertiesColumnsNames);
			Assert.Null(((IGridNode)Child(root, "disk1/$Detected/ext")).PropertiesColumnsNames);
			Assert.Equal("file", Child(root, "disk1/$Detected/hfs/chunk").IconName);
		}

		[Fact]
		public void SmartAnalyserListsWhatTheSystemHiveNames()
		{
			INode root = Mount(Path.Combine(dir, "case"), MakeEvidence(dir)).Nodes[0];
			NTFSRootNode disk1 = (NTFSRootNode)Child(root, "disk1");
			FATRootNode disk2 = (FATRootNode)Child(root, "disk2");
			// disk1 holds a system hive with detector entries and gets an analyser; disk2 does
			// not.
			Assert.True(disk1.HasSmartAnalyzer);
			Assert.False(disk2.HasSmartAnalyzer);
			Assert.DoesNotContain(disk2.Nodes, n => n is AdvancedSaRootNode);
			// The analyser node appears among disk1's children; its first child is the registry
			// category that holds the system hive.
			AdvancedSaRootNode sa = (AdvancedSaRootNode)disk1.Nodes.Find(n => n is AdvancedSaRootNode);
			AdvancedSaRegCategoryNode registry = (AdvancedSaRegCategoryNode)sa.Nodes[0];
			registry.Read();
			SARootNode system = (SARootNode)Assert.Single(registry.Nodes);
			system.Read();
			// One node for each of the hive's three browser entries, in the order they were
			// written.
			Assert.Equal(3, system.Nodes.Count);
			Assert.IsType<AdvancedSaAvailableNode>(system.Nodes[0]);
			Assert.IsType<AdvancedSaNotAvailableNode>(system.Nodes[1]);
			Assert.IsType<AdvancedSaNotAvailableNode>(system.Nodes[2]);
			// The third node's data keeps the NotAvailable status.
			Assert.Equal(ExistStatus.NotAvailable, ((AdvancedSaBaseDetectedNode)system.Nodes[2]).Data.ExistStatus);
		}

		[Fact]
		public void DetectedNodeFactoryMakesTheTypeOfEachStatus()
		{
			DetectorsDataFound found = new DetectorsDataFound("d");
			// Exist gives an available node, NotExist a not-available node, and Unknown falls back
			// to the base detected node.
			Assert.IsType<AdvancedSaAvailableNode>(MainAdvancedSaDetectedNodeFactory.CreateAdvancedSaDetectedNode(null, found, new DetectedData("u", ExistStatus.Exist), 0));
			Assert.IsType<AdvancedSaNotAvailableNode>(MainAdvancedSaDetectedNodeFactory.CreateAdvancedSaDetectedNode(null, found, new DetectedData("u", ExistStatus.NotExist), 0));
			Assert.IsType<AdvancedSaBaseDetectedNode>(MainAdvancedSaDetectedNodeFactory.CreateAdvancedSaDetectedNode(null, found, new DetectedData("u", ExistStatus.Unknown), 0));
		}

		[Fact]
		public void NodeTypeQueriesReadTheClassOwnAttributes()
		{
			INode root = Mount(Path.Combine(dir, "case"), MakeEvidence(dir)).Nodes[0];
			INode trillian = Child(root, "chat/trillian");
			// The Trillian database class carries three node types, including "CHAT".
			// FindNodeTypeData still returns null for CHAT, and an empty list of wanted types
			// never matches.
			Assert.Equal(3, NodeTypeAttribute.GetNodeTypes(trillian).Count);
			Assert.True(NodeTypeAttribute.ContainsNodeType(trillian, "CHAT"));
			Assert.False(NodeTypeAttribute.ContainsNodeType(Child(root, "disk1/windows"), "FreeSpace"));
			Assert.True(NodeTypeAttribute.ContainsNodeTypes(Child(root, "disk1/$Free"), new string[] { "x", "FreeSpace" }));
			Assert.False(NodeTypeAttribute.ContainsNodeTypes(trillian, new string[0]));
			Assert.Null(NodeTypeAttribute.FindNodeTypeData(trillian, "CHAT"));
		}

		[Fact]
		public void ArchiveSortingValuesPutFoldersFirstAndDatesByDay()
		{
			ArchiveSortingValueCreator folders = new ArchiveSortingValueCreator(typeof(ArchiveFolderNode));
			ArchiveSortingValueCreator files = new ArchiveSortingValueCreator(typeof(ArchiveFileNode));
			// The folder kind outranks the value, so a folder with "z" sorts before a file with
			// "a", in either direction of comparison.
			Assert.True(folders.CreateSortingValue("z").CompareTo(files.CreateSortingValue("a")) < 0);
			Assert.True(files.CreateSortingValue("a").CompareTo(folders.CreateSortingValue("z")) > 0);
			Assert.True(files.CreateSortingValue(10).CompareTo(files.CreateSortingValue(9)) > 0);
			// The test expects the number 10 to sort before the string "9".
			Assert.True(files.CreateSortingValue(10).CompareTo(files.CreateSortingValue("9")) < 0);
			// null and the empty string compare as equal.
			Assert.Equal(0, files.CreateSortingValue(null).CompareTo(files.CreateSortingValue("")));
			// Dates compare by day only: 10:00 and 23:59 on the same day are equal, while
			// consecutive days are not.
			Assert.True(files.CreateSortingValue(new DateTime(2020, 1, 1, 10, 0, 0)).Equals(files.CreateSortingValue(new DateTime(2020, 1, 1, 23, 59, 0))));
			Assert.False(files.CreateSortingValue(new DateTime(2020, 1, 1)).Equals(files.CreateSortingValue(new DateTime(2020, 1, 2))));
			// Comparing a sorting value with a raw int throws ArgumentException, so both sides
			// must come from CreateSortingValue.
			Assert.Throws<ArgumentException>(() => files.CreateSortingValue(1).CompareTo(1));
			Put(Path.Combine(dir, "zip", "old"), false, "type=Archive/File", "archive_modified:date=2018-12-31 10:00:00");
			Put(Path.Combine(dir, "zip", "new"), false, "type=Archive/File", "archive_modified:date=2020-01-01 10:00:00");
			// A second mount into the same case folder. The two dates come from descriptors via
			// the "Modified" property, and 2018-12-31 must sort before 2020-01-01.
			INode zip = Mount(Path.Combine(dir, "case"), Path.Combine(dir, "zip")).Nodes[0];
			Assert.True(files.CreateSortingValue(Property(Child(zip, "old"), "Modified")).CompareTo(files.CreateSortingValue(Property(Child(zip, "new"), "Modified"))) < 0);
		}

		[Fact]
		public void ExtAttributesBecomePermissionsAndTypeFlags()
		{
			PropertyBag bag = new PropertyBag();
			// 0x41ED is octal 040755: the directory type bit 0x4000 plus permissions 0755. The
			// asserts match this: Directory true, user write true, other write false.
			AttributesParser.AddToPropertyBag(0x41ED, bag);
			Dictionary<string, PropertySpec> specs = new Dictionary<string, PropertySpec>();
			foreach (PropertySpec spec in bag.Properties)
			{
				specs.Add(spec.Name, spec);
			}
			// The test expects 19 entries, each a bool, split between the "File permissions" and
			// "File attributes" categories.
			Assert.Equal(19, specs.Count);
			Assert.True((bool)specs["Directory"].Value);
			Assert.False((bool)specs["Regular file"].Value);
			Assert.True((bool)specs["User write"].Value);
			Assert.False((bool)specs["Other write"].Value);
			Assert.Equal("File permissions", specs["User read"].Category);
			Assert.Equal("File attributes", specs["FIFO"].Category);
			// The entries come out read-only.
			Assert.True(bag.GetProperties()["Directory"].IsReadOnly);
		}
	}
}
