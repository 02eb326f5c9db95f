/*
 * Wraps one native storage handle and lets a caller read its strings, variant type, child
 * storages, named streams and typed stream values. Each native call returns a status that goes
 * through BaseNativeException.Dispatch before any out value is used. Each child storage or stream
 * comes back as a new ResourceWrapper, which the caller owns and must dispose so that its native
 * object is released. Results of variable size come back through an Allocator buffer that is then
 * parsed with a BinaryReader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UtilsLib.Native;
using UtilsLib.Utills;

namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// Wraps a native storage: one entry of an evidence source (folder, file or descriptor leaf).
	/// </summary>
	public class StorageWrapper : ResourceWrapper
	{
		#region ----------------------- Native calls --------------------

		[DllImport("P2CNative")]
		static extern IntPtr GetFolderStorage_IStorage(IntPtr ctx, [MarshalAs(UnmanagedType.LPWStr)] string path,
			out IntPtr storage);

		[DllImport("P2CNative")]
		static extern IntPtr GetString_IStorage(IntPtr self, int which, StringReceiverHandler receiver);

		[DllImport("P2CNative")]
		static extern IntPtr GetInfo_IStorage(IntPtr self, out int variantType);

		[DllImport("P2CNative")]
		static extern IntPtr EnumStorages_IStorage(IntPtr self, IntPtr observer);

		[DllImport("P2CNative")]
		static extern IntPtr OpenStorage_IStorage(IntPtr self, [MarshalAs(UnmanagedType.LPWStr)] string name,
			out IntPtr storage);

		[DllImport("P2CNative")]
		static extern IntPtr Clone_IStorage(IntPtr self, out IntPtr storage);

		[DllImport("P2CNative")]
		static extern IntPtr GetStreamValues_IStorage(IntPtr self, AllocHandler allocHandler);

		[DllImport("P2CNative")]
		static extern IntPtr GetStreamNames_IStorage(IntPtr self, AllocHandler allocHandler);

		[DllImport("P2CNative")]
		static extern IntPtr OpenStream_IStorage(IntPtr self, [MarshalAs(UnmanagedType.LPWStr)] string name,
			out IntPtr stream);

		#endregion

		// Value type tags of the stream values buffer.
		private const byte StringValue = 0;
		private const byte IntValue = 1;
		private const byte LongValue = 2;
		private const byte UIntValue = 3;
		private const byte BoolValue = 4;
		private const byte DoubleValue = 5;
		private const byte DateValue = 6;
		private const byte BinaryValue = 7;

		internal StorageWrapper(IntPtr self)
			: base(self)
		{
		}

		/// <summary>
		/// Opens a host folder or file as a storage; ctx may be null.
		/// </summary>
		public static StorageWrapper GetFolderStorage(string path, P2CModel.PluginContexts.UserContext ctx)
		{
			IntPtr storage;
			// A null context is passed as IntPtr.Zero, so the native side opens the path with no
			// user context.
			BaseNativeException.Dispatch(GetFolderStorage_IStorage(ctx == null ? IntPtr.Zero : ctx.Self, path,
				out storage));
			return new StorageWrapper(storage);
		}

		#region Properties

		public string Name
		{
			// Name, StorageType and Path each ask the native side for one string, chosen by the
			// selectors 0, 1 and 2.
			get { return GetString(0); }
		}

		public string StorageType
		{
			get { return GetString(1); }
		}

		public string Path
		{
			get { return GetString(2); }
		}

		public StorageVariantType VariantType
		{
			get
			{
				int variantType;
				BaseNativeException.Dispatch(GetInfo_IStorage(Self, out variantType));
				// The native int is cast as it is; a value with no StorageVariantType member keeps
				// its number.
				return (StorageVariantType)variantType;
			}
		}

		#endregion

		private string GetString(int which)
		{
			// The receiver collects the string through its callback during the native call, so it
			// is read only after Dispatch returns.
			UniStringReceiver receiver = new UniStringReceiver();
			BaseNativeException.Dispatch(GetString_IStorage(Self, which, receiver.ReceiveHandler));
			return receiver.String;
		}

		/// <summary>
		/// Synchronous: the observer's events fire for each child before this returns. An exception
		/// thrown by a handler stops the enumeration and is rethrown here.
		/// </summary>
		public void EnumStorages(EnumObserver observer)
		{
			// Clearing the field first keeps an exception left over from an earlier enumeration
			// from being rethrown.
			observer.CallbackException = null;
			BaseNativeException.Dispatch(EnumStorages_IStorage(Self, observer.Self));
			// A handler's exception is raised only after the native enumeration has returned, so
			// it never crosses the native frames.
			observer.RethrowCallbackException();
		}

		/// <summary>
		/// The child with this name (case-insensitive), or null.
		/// </summary>
		public StorageWrapper OpenStorage(string name)
		{
			IntPtr storage;
			BaseNativeException.Dispatch(OpenStorage_IStorage(Self, name, out storage));
			// A zero handle means there is no child of that name, and it gives null rather than a
			// wrapper.
			return storage == IntPtr.Zero ? null : new StorageWrapper(storage);
		}

		public StorageWrapper Clone()
		{
			IntPtr storage;
			BaseNativeException.Dispatch(Clone_IStorage(Self, out storage));
			return new StorageWrapper(storage);
		}

		/// <summary>
		/// Buffer: Int32 count, then per value a wide string name, a type byte and the value.
		/// </summary>
		public List<StreamValue> GetStreamValues()
		{
			List<StreamValue> values = new List<StreamValue>();
			Allocator<byte> allocator = null;
			// The native call fills the allocator through AllocMethod; the buffer is parsed only
			// after the call and the using block have ended.
			using (allocator = new Allocator<byte>())
			{
				BaseNativeException.Dispatch(GetStreamValues_IStorage(Self, allocator.AllocMethod));
			}

			using (BinaryReader br = new BinaryReader(new MemoryStream(allocator.AllocArray)))
			{
				int count = br.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					string name = (string)ParseHelper.ReadWString(br);
					values.Add(new StreamValue(name, ReadValue(br)));
				}
			}
			return values;
		}

		private static object ReadValue(BinaryReader br)
		{
			// The tag byte sets how many bytes follow. For example, tag 1 reads 4 bytes as an
			// Int32, and tag 7 reads an Int32 length and then that many bytes. An unknown tag
			// throws, which ends the whole GetStreamValues call, since the position of the next
			// value can't be known.
			byte type = br.ReadByte();
			switch (type)
			{
				case StringValue:
					return ParseHelper.ReadWString(br);
				case IntValue:
					return br.ReadInt32();
				case LongValue:
					return br.ReadInt64();
				case UIntValue:
					return br.ReadUInt32();
				case BoolValue:
					return br.ReadBoolean();
				case DoubleValue:
					return br.ReadDouble();
				case DateValue:
					// The Int64 is a Windows FILETIME, turned into a UTC DateTime.
					return new DateTimeCaster(DateTime.FromFileTimeUtc(br.ReadInt64()));
				case BinaryValue:
					// The false makes the returned MemoryStream read-only.
					return new MemoryStream(br.ReadBytes(br.ReadInt32()), false);
				default:
					throw new InvalidDataException("Unknown stream value type " + type);
			}
		}

		/// <summary>
		/// Buffer: Int32 count, then the wide string names.
		/// </summary>
		public string[] GetStreamNames()
		{
			Allocator<byte> allocator = null;
			using (allocator = new Allocator<byte>())
			{
				BaseNativeException.Dispatch(GetStreamNames_IStorage(Self, allocator.AllocMethod));
			}

			using (BinaryReader br = new BinaryReader(new MemoryStream(allocator.AllocArray)))
			{
				// The leading Int32 count sets the array size, so a count of 0 gives an empty
				// array and reads nothing more.
				string[] names = new string[br.ReadInt32()];
				for (int i = 0; i < names.Length; i++)
					names[i] = (string)ParseHelper.ReadWString(br);
				return names;
			}
		}

		public StreamWrapper OpenStream(string name)
		{
			// The default is random access, so this overload gives a RandomStreamWrapper whose
			// Position can be set.
			return OpenStream(name, true);
		}

		/// <summary>
		/// Null when the storage has no such stream.
		/// </summary>
		public StreamWrapper OpenStream(string name, bool randomAccess)
		{
			IntPtr stream;
			BaseNativeException.Dispatch(OpenStream_IStorage(Self, name, out stream));
			if (stream == IntPtr.Zero)
				return null;
			if (randomAccess)
				return new RandomStreamWrapper(stream);
			return new StreamWrapper(stream);
		}
	}
}
