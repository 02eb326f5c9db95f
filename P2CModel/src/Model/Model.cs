/*
 * Keeps process-wide state behind a single instance made on first use: localized text, the storage
 * node factory filled at construction, a task pool, the active case and a cache of images read
 * from evidence. Errors go through OnProcessException to whoever subscribed to ProcessException.
 * Newly decoded evidence images are announced through NativeImageAdded. OpenCase replaces the
 * active case, disposing the previous one first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using P2CModel.NodesLogic;
using P2CModel.Resources;
using P2CModel.Nodes.Storage.Archive;
using P2CModel.Nodes.Storage.Chat.Hello;
using P2CModel.Nodes.Storage.Chat.ICQ;
using P2CModel.Nodes.Storage.Chat.ICQold;
using P2CModel.Nodes.Storage.Chat.Skype;
using P2CModel.Nodes.Storage.Chat.Trillian;
using P2CModel.Nodes.Storage.Chat.Yahoo;
using P2CModel.Nodes.Storage.Chrome;
using P2CModel.Nodes.Storage.EXT;
using P2CModel.Nodes.Storage.FAT;
using P2CModel.Nodes.Storage.Firefox;
using P2CModel.Nodes.Storage.FS;
using P2CModel.Nodes.Storage.HFS;
using P2CModel.Nodes.Storage.IECache;
using P2CModel.Nodes.Storage.NEMX;
using P2CModel.Nodes.Storage.NFS;
using P2CModel.Nodes.Storage.NTFS;
using P2CModel.Nodes.Storage.Registry;
using P2CModel.Tasks;

namespace P2CModel.Model
{
	/// <summary>
	/// Signature of ProcessException handlers, which get the exception as caught.
	/// </summary>
	public delegate void ProcessExceptionDelegate(Exception ex);
	/// <summary>
	/// Signature of NativeImageAdded handlers, which get the cache key and the decoded image.
	/// </summary>
	public delegate void NativeImageAddedDelegate(string virtualName, Image image);

	/// <summary>
	/// The one model of the program: its text, its node factory, the active case and the events
	/// that the window handles.
	/// </summary>
	public class Model
	{
		/// <summary>
		/// The single instance, created by MainModel.
		/// </summary>
		private static Model mainModel;

		private ResourceManager resourceManager = new ResourceManager();
		private StorageNodeFactory storageNodeFactory = new StorageNodeFactory();
		private TaskPool taskPool = new TaskPool();
		private Case activeCase;
		/// <summary>
		/// Decoded images keyed by virtual name, guarded by locking this dictionary. Entries are
		/// only ever added here.
		/// </summary>
		private Dictionary<string, Image> nativeImages = new Dictionary<string, Image>();

		public event ProcessExceptionDelegate ProcessException;
		public event NativeImageAddedDelegate NativeImageAdded;

		/// <summary>
		/// Made on first use, so the nodes' static text can be read before a case is open.
		/// </summary>
		public static Model MainModel
		{
			get
			{
				// The lock makes concurrent first calls share one instance. Later calls still take
				// the lock.
				lock (typeof(Model))
				{
					if (mainModel == null)
					{
						mainModel = new Model();
					}
					return mainModel;
				}
			}
		}

		/// <summary>
		/// Private, so MainModel is the only way to get a Model.
		/// </summary>
		private Model()
		{
			// Generators are registered before MainModel hands the instance out, so every caller
			// finds the factory filled.
			RegisterGenerators();
		}

		public ResourceManager ResourceManager
		{
			get { return resourceManager; }
		}

		public StorageNodeFactory StorageNodeFactory
		{
			get { return storageNodeFactory; }
		}

		public TaskPool TaskPool
		{
			get { return taskPool; }
		}

		public Case ActiveCase
		{
			// Null until OpenCase has been called.
			get { return activeCase; }
		}

		/// <summary>
		/// Opens the case kept in a folder, made if it does not exist, as the active case, and mounts
		/// its evidence again.
		/// </summary>
		public Case OpenCase(string folder)
		{
			if (activeCase != null)
			{
				// The previous case is disposed before the new one is built, even when the same
				// folder is opened again.
				activeCase.Dispose();
			}
			activeCase = new Case(folder);
			// Called after construction. While it runs, Case raises a flag so that the mount
			// points it recreates are not noted in the case data a second time.
			activeCase.MountSavedEvidence();
			return activeCase;
		}

		public void OnProcessException(Exception ex)
		{
			// Traced even when no handler is subscribed.
			System.Diagnostics.Trace.WriteLine(ex);
			// Copied to a local so an unsubscribe between the check and the call cannot leave a
			// null to invoke.
			ProcessExceptionDelegate handler = ProcessException;
			if (handler != null)
			{
				handler(ex);
			}
		}

		/// <summary>
		/// Keeps an image that came from evidence under a name made from its content; the image
		/// is cached once it could be decoded, and cachedAlready tells whether it is.
		/// </summary>
		public void OnAddNativeImage(byte[] bytes, string name, out string virtualName, out bool cachedAlready)
		{
			using (MD5 md5 = MD5.Create())
			{
				// A given name is used as is. With null, the 16-byte MD5 prints as "0A-1B-…", and
				// dropping the dashes gives "native_" plus 32 hex digits. The same bytes always
				// give the same name, so repeated images hit the cache.
				virtualName = name != null ? name : "native_" + BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "");
			}
			// The lock makes the check and the add one step across threads. The event is also
			// raised inside the lock.
			lock (nativeImages)
			{
				if (!nativeImages.ContainsKey(virtualName))
				{
					Image image;
					try
					{
						// Image.FromStream throws ArgumentException for data it cannot decode. The
						// stream stays open because the image needs it for its lifetime.
						image = Image.FromStream(new MemoryStream(bytes));
					}
					catch (ArgumentException)
					{
						// Undecodable data is not cached, though virtualName is already set for
						// the caller.
						cachedAlready = false;
						return;
					}
					nativeImages.Add(virtualName, image);
					NativeImageAddedDelegate handler = NativeImageAdded;
					if (handler != null)
					{
						handler(virtualName, image);
					}
				}
				// True both when the image was just added and when the name was already present.
				cachedAlready = true;
			}
		}

		/// <summary>
		/// Every generator under the storage types that the engine gives its storages.
		/// </summary>
		private void RegisterGenerators()
		{
			// Each call binds one generator to one or more storage type names.
			StorageNodeFactory f = storageNodeFactory;
			f.Register(new NFSFolderNode.NFSFolderNodeGenerator(), "Folder");
			f.Register(new NFSFileNode.NFSFileNodeGenerator(), "File");
			f.Register(new NFSPluginRootNode.NFSPluginRootNodeGenerator(), "NFS/plugin");
			f.Register(new FS_DriveNode.FS_DriveNodeGenerator(), "FS/drive");
			f.Register(new FS_PartitionNode.FS_PartitionNodeGenerator(), "FS/partition");
			f.Register(new NTFSRootNode.NTFSRootNodeGenerator(), "NTFS");
			f.Register(new NTFSFolderNode.NTFSFolderNodeGenerator(), "NTFS/Folder");
			// Each file system's free-space generator serves both the plain type name and the
			// "Detected" one.
			f.Register(new NTFSFreeSpacesFolderNode.NTFSFreeSpacesFolderNodeGenerator(), "NTFS/FreeSpaces", "NTFS/FreeSpacesDetected");
			f.Register(new FATRootNode.FATRootNodeGenerator(), "FAT");
			f.Register(new FATFolderNode.FATFolderNodeGenerator(), "FAT/Folder");
			f.Register(new FATFreeSpacesFolderNode.FATFreeSpacesFolderNodeGenerator(), "FAT/FreeSpaces", "FAT/FreeSpacesDetected");
			f.Register(new EXTFreeSpacesFolderNode.EXTFreeSpacesFolderNodeGenerator(), "EXT/FreeSpaces", "EXT/FreeSpacesDetected");
			f.Register(new HFSFreeSpacesFolderNode.HFSFreeSpacesFolderNodeGenerator(), "HFS/FreeSpaces", "HFS/FreeSpacesDetected");
			f.Register(new HFSFreeSpaceNode.HFSFreeSpaceNodeGenerator(), "HFS/FreeSpace");
			f.Register(new ArchiveRootNode.ArchiveRootNodeGenerator(), "Archive");
			f.Register(new ArchiveFolderNode.ArchiveFolderNodeGenerator(), "Archive/Folder");
			f.Register(new ArchiveFileNode.ArchiveFileNodeGenerator(), "Archive/File");
			f.Register(new Hello_MessageNode.Hello_MessageNodeGenerator(), "chat/hello/message");
			f.Register(new Hello_ThumbnailNode.Hello_ThumbnailNodeGenerator(), "chat/hello/thumbnail");
			// The ICQ generators also serve the chat/miranda type names.
			f.Register(new ICQ_ProfileNode.ICQ_ProfileNodeGenerator(), "chat/icq/profile", "chat/miranda/profile");
			f.Register(new ICQ_MessageNode.ICQ_MessageNodeGenerator(), "chat/icq/message", "chat/miranda/message");
			f.Register(new ICQold_MessageNode.ICQold_MessageNodeGenerator(), "chat/icqold/message");
			f.Register(new Skype_TransferNode.Skype_TransferNodeGenerator(), "chat/skype/transfer");
			f.Register(new Skype_MessageNode.Skype_MessageNodeGenerator(), "chat/skype/message");
			f.Register(new Trillian_DatabaseNode.Trillian_DatabaseNodeGenerator(), "chat/trillian/database");
			f.Register(new Trillian_MessageNode.Trillian_MessageNodeGenerator(), "chat/trillian/message");
			f.Register(new Yahoo_MessageNode.Yahoo_MessageNodeGenerator(), "chat/yahoo/message");
			f.Register(new ChromeHistoryRootNode.ChromeHistoryRootNodeGenerator(), "Chrome/history");
			f.Register(new ChromeHistoryItemNode.ChromeHistoryItemNodeGenerator(), "Chrome/history/item");
			f.Register(new ChromeKeywordsItemNode.ChromeKeywordsItemNodeGenerator(), "Chrome/keywords/item");
			f.Register(new ChromeAutofillItemsItemNode.ChromeAutofillItemsItemNodeGenerator(), "Chrome/autofill/item");
			f.Register(new FirefoxPlacesRecordNode.FirefoxPlacesRecordNodeGenerator(), "Firefox/Places/record");
			f.Register(new IECacheRootNode.IECacheRootNodeGenerator(), "IECache");
			f.Register(new IECacheRecordNode.IECacheRecordNodeGenerator(), "IECache/record");
			f.Register(new NEMX_AttachmentsNode.NEMX_AttachmentsNodeGenerator(), "NEMX/attachments");
			// One generator covers "NEMX/Database" and nine mail type names.
			f.Register(new NEMX_DatabaseNode.NEMX_DatabaseNodeGenerator(), "NEMX/Database", "mail/aol", "mail/edb",
				"mail/groupwise", "mail/nsf", "mail/pst", "mail/eml", "mail/emlx", "mail/maildir", "mail/windows_mail");
			f.Register(new NEMX_ContainerNode.NEMX_ContainerNodeGenerator(), "NEMX/Container");
			f.Register(new NEMX_MessageNode.NEMX_MessageNodeGenerator(), "NEMX/Message");
			f.Register(new RegistryACESecurityNode.RegACESecurityNodeGenerator(), "Registry/ACE");
			f.Register(new RegistryValueNode.RegistryValueNodeGenerator(), "Registry/value");
		}
	}
}
