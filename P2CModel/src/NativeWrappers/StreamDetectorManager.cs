/*
 * Wraps a native stream-detectors manager handle. Each call hands the handle and a managed
 * callback to a P2CNative export, lets native code fill a buffer or string through that callback,
 * and then parses the result with a BinaryReader. The constructor loads the plugin map once and
 * indexes it by type in typeMap and by name in loadedPlugins, so TryGet and LoadedPlugins only
 * read that cached data. DetectStream and DetectEncoding go back to native code on every call.
 * Native return values pass through BaseNativeException.Dispatch before any result is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UtilsLib.Native;
using P2CTypes;
using UtilsLib.Utills;

namespace P2CModel.NativeWrappers
{
    public class StreamDetectorManager
    {
        /// <summary>
        /// Native manager handle passed as the first argument of every P2CNative call; it is set
        /// once in the constructor.
        /// </summary>
        private IntPtr self = IntPtr.Zero;
        Dictionary<int, MountPluginInfo> typeMap = new Dictionary<int, MountPluginInfo>();
        List<string> loadedPlugins = new List<string>();

        #region ----------------------- Native calls --------------------

        [DllImport("P2CNative")]
        static extern IntPtr DetectStream_IStreamDetectorsManager(IntPtr detectorsManager, IntPtr stream,
            AllocHandler allocHandler);

        [DllImport("P2CNative")]
        static extern IntPtr DetectEncoding_IStreamDetectorsManager(IntPtr detectorsManager, IntPtr stream,
            StringReceiverHandler stringReceiverCallback);

        [DllImport("P2CNative")]
        static extern IntPtr GetPluginMapData_IStreamDetectorsManager(IntPtr detectorsManager,
             AllocHandler allocHandler);
        #endregion
        public StreamDetectorManager(IntPtr self)
        {
            this.self = self;
            // The plugin map buffer starts with an int32 entry count. Each entry then holds an
            // int32 type, a wide string name, an int32 mount level and a bool dual-mount flag,
            // read here in that order.
            using (MemoryStream ms = new MemoryStream(GetPluginMapData()))
            {
                using (BinaryReader br = new BinaryReader(ms))
                {
                    int itemsCount = br.ReadInt32();
                    for (int j = 0; j < itemsCount; j++)
                    {
                        MountPluginInfo info = new MountPluginInfo();
                        info.Type = br.ReadInt32();
                        info.PluginName = (string)ParseHelper.ReadWString(br);
                        info.MountLevel = br.ReadInt32();
                        info.DualMount = br.ReadBoolean();
                        // On a repeated type the first entry wins. A plugin with several types is
                        // listed only once in loadedPlugins, in first-seen order.
                        if (!typeMap.ContainsKey(info.Type))
                        {
                            typeMap.Add(info.Type, info);
                        }

                        if (!loadedPlugins.Contains(info.PluginName))
                        {
                            loadedPlugins.Add(info.PluginName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks for types only; with null categories the category section of the result buffer is
        /// not read.
        /// </summary>
        public int[] DetectStream(RandomStreamWrapper stream)
        {
            List<int> types = new List<int>();
            DetectStream(stream, types, null);

            return types.ToArray();
        }

        /// <summary>
        /// Appends to the caller's lists without clearing them. The result buffer holds an int32
        /// type count and that many int32 types, then an int32 category count and that many
        /// single-byte categories. For example, a count of 2 with types 5 and 9, then a count of 1
        /// with category 3, adds {5, 9} and {(DetectCategoryType)3}.
        /// </summary>
        public void DetectStream(RandomStreamWrapper stream, List<int> types, List<DetectCategoryType> categories)
        {
            Allocator<byte> allocator = null;
            using (allocator = new Allocator<byte>())
            {
                BaseNativeException.Dispatch(DetectStream_IStreamDetectorsManager(self, stream.Self,
                    allocator.AllocMethod));
            }
            // AllocArray is read after the allocator is disposed, so the array must stay reachable
            // past Dispose. A null or empty buffer leaves both lists unchanged.
            if (allocator.AllocArray != null && allocator.AllocArray.Length > 0)
            {
                using (MemoryStream ms = new MemoryStream(allocator.AllocArray))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        int itemsCount = br.ReadInt32();
                        for (int j = 0; j < itemsCount; j++)
                        {
                            types.Add(br.ReadInt32());
                        }
                        if (categories != null)
                        {
                            itemsCount = br.ReadInt32();
                            for (int j = 0; j < itemsCount; j++)
                            {
                                categories.Add((DetectCategoryType)br.ReadByte());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The encoding name arrives through the receiver's callback during the native call, so
        /// receiver.String is only read after the call returns.
        /// </summary>
        public string DetectEncoding(RandomStreamWrapper stream)
        {
            UniStringReceiver receiver = new UniStringReceiver();
            BaseNativeException.Dispatch(DetectEncoding_IStreamDetectorsManager(self, stream.Self, receiver.ReceiveHandler));

            return receiver.String;
        }

        byte[] GetPluginMapData()
        {
            Allocator<byte> allocator = null;
            using (allocator = new Allocator<byte>())
            {
                BaseNativeException.Dispatch(GetPluginMapData_IStreamDetectorsManager(self, allocator.AllocMethod));
            }

            return allocator.AllocArray;
        }

        /// <summary>
        /// Returns null for a type not present in the plugin map.
        /// </summary>
        public MountPluginInfo TryGet(int type)
        {
            MountPluginInfo result = null;
            typeMap.TryGetValue(type, out result);
            return result;
        }

        /// <summary>
        /// Returns the cached list itself, so changes made by a caller are seen by every later
        /// reader.
        /// </summary>
        public List<string> LoadedPlugins
        {
            get { return loadedPlugins; }
        }

        public class MountPluginInfo
        {
            public int Type;
            public string PluginName;
            public int MountLevel;
            public bool DualMount;
        }
    }
}
