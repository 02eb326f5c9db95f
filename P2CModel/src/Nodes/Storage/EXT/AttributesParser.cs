/*
 * Turns a Unix-style file mode value into read-only boolean properties in a PropertyBag.
 * Permission and special bits are tested one by one against the mode. The file type is read from
 * the bits from 0x2000 up and mapped to at most one of six type flags, and all six flags are added
 * even when false. Property names come from resource headers keyed by the enum member name.
 */
using System;
using UtilsLib.PropertyUtils;
using P2CModel.Resources;
using System.ComponentModel;
using P2CModel.Model;

namespace P2CModel.Nodes.Storage.EXT
{
	public class AttributesParser
	{
		/// <summary>
		/// Values follow the Unix st_mode layout; BlockDevice, SymbolicLink and UnixSocket combine
		/// several bits, so those members are type codes rather than single flags.
		/// </summary>
		public enum FileAttributes
		{
			OtherExecute = 0x0001,
			OtherWrite = 0x0002,
			OtherRead = 0x0004,
			GroupExecute = 0x0008,
			GroupWrite = 0x0010,
			GroupRead = 0x0020,
			UserExecute = 0x0040,
			UserWrite = 0x0080,
			UserRead = 0x0100,
			StickyBit = 0x0200,
			SGID = 0x0400,
			SUID = 0x0800,
			FIFO = 0x1000,
			CharacterDevice = 0x2000,
			Directory = 0x4000,
			BlockDevice = 0x6000,
			RegularFile = 0x8000,
			SymbolicLink = 0xA000,
			UnixSocket = 0xC000
		}

		/// <summary>
		/// Kept in ascending value order, which AddToPropertyBag relies on when it stops at
		/// CharacterDevice.
		/// </summary>
		public static FileAttributes[] ExtAttributes = new FileAttributes[]
		{
			FileAttributes.OtherExecute,
			FileAttributes.OtherWrite,
			FileAttributes.OtherRead,
			FileAttributes.GroupExecute,
			FileAttributes.GroupWrite,
			FileAttributes.GroupRead,
			FileAttributes.UserExecute,
			FileAttributes.UserWrite,
			FileAttributes.UserRead,
			FileAttributes.StickyBit,
			FileAttributes.SGID,
			FileAttributes.SUID,
			FileAttributes.FIFO,
			FileAttributes.CharacterDevice,
			FileAttributes.Directory,
			FileAttributes.BlockDevice,
			FileAttributes.RegularFile,
			FileAttributes.SymbolicLink,
			FileAttributes.UnixSocket,
		};

		private static ResourceManager resourceManager = Model.Model.MainModel.ResourceManager;

		public static void AddToPropertyBag(uint fileAttributes, PropertyBag propertyBag)
		{
			PropertySpec propSpec = null;

			string attributesCategory = resourceManager.GetHeader("Nodes.Properties.Category.FileAttributes");
			string permissionsCategory = resourceManager.GetHeader("Nodes.Properties.Category.FilePermissions");

			foreach (FileAttributes attribute in ExtAttributes)
			{
				// Only members below CharacterDevice are tested bit by bit, because the higher
				// ones are type codes handled by the switch below; FIFO (0x1000) is still tested
				// as a single bit here.
				if (attribute >= FileAttributes.CharacterDevice)
					break;

				// A boxed bool, so value.GetType() gives System.Boolean as the property type.
				object value = ((fileAttributes & (uint)attribute) != 0);

				// The nine rwx bits below StickyBit go under permissions; StickyBit, SGID, SUID
				// and FIFO go under attributes. For mode 0x41ED the true permission entries are
				// UserRead, UserWrite, UserExecute, GroupRead, GroupExecute, OtherRead and
				// OtherExecute.
				if (attribute < FileAttributes.StickyBit)
					propSpec = new PropertySpec(
						resourceManager.GetHeader("Nodes.Properties.FileAttributes." + attribute),
						value.GetType(),
						permissionsCategory, "", value);
				else
					propSpec = new PropertySpec(
						resourceManager.GetHeader("Nodes.Properties.FileAttributes." + attribute),
						value.GetType(),
						attributesCategory, "", value);

				propSpec.Attributes = new Attribute[] { (new System.ComponentModel.ReadOnlyAttribute(true)) };

				propertyBag.Properties.Add(propSpec);
			}

			// Shifting by 13 keeps the bits from 0x2000 up, so 0x2000 gives 1, 0x4000 gives 2 and
			// 0xC000 gives 6; 0x41ED gives 2, a directory. Any other result, such as 0 for a mode
			// of 0x1000, sets none of the type flags.
			uint filetype = fileAttributes >> 13;
			bool chardev = false;
			bool directory = false;
			bool blockdev = false;
			bool regularfile = false;
			bool symblink = false;
			bool unixSocket = false;

			switch (filetype)
			{
				case 1: // Char Device
					chardev = true;
					break;
				case 2:	// Directory
					directory = true;
					break;
				case 3:	// Block Device
					blockdev = true;
					break;
				case 4: // Regular file
					regularfile = true;
					break;
				case 5: // SymLink
					symblink = true;
					break;
				case 6: // UNIX Socket
					unixSocket = true;
					break;
			}

			// All six type entries are added whatever the switch chose, so every bag gets the same
			// set of type properties.
			propSpec = new PropertySpec(
				resourceManager.GetHeader("Nodes.Properties.FileAttributes." + FileAttributes.CharacterDevice),
				chardev.GetType(), attributesCategory, "", chardev);
			propSpec.Attributes = new Attribute[] { (new System.ComponentModel.ReadOnlyAttribute(true)) };
			propertyBag.Properties.Add(propSpec);
			propSpec = new PropertySpec(
				resourceManager.GetHeader("Nodes.Properties.FileAttributes." + FileAttributes.Directory),
				directory.GetType(), attributesCategory, "", directory);
			propSpec.Attributes = new Attribute[] { (new System.ComponentModel.ReadOnlyAttribute(true)) };
			propertyBag.Properties.Add(propSpec);
			propSpec = new PropertySpec(
				resourceManager.GetHeader("Nodes.Properties.FileAttributes." + FileAttributes.BlockDevice),
				blockdev.GetType(), attributesCategory, "", blockdev);
			propSpec.Attributes = new Attribute[] { (new System.ComponentModel.ReadOnlyAttribute(true)) };
			propertyBag.Properties.Add(propSpec);
			propSpec = new PropertySpec(
				resourceManager.GetHeader("Nodes.Properties.FileAttributes." + FileAttributes.RegularFile),
				regularfile.GetType(), attributesCategory, "", regularfile);
			propSpec.Attributes = new Attribute[] { (new System.ComponentModel.ReadOnlyAttribute(true)) };
			propertyBag.Properties.Add(propSpec);
			propSpec = new PropertySpec(
				resourceManager.GetHeader("Nodes.Properties.FileAttributes." + FileAttributes.SymbolicLink),
				symblink.GetType(), attributesCategory, "", symblink);
			propSpec.Attributes = new Attribute[] { (new System.ComponentModel.ReadOnlyAttribute(true)) };
			propertyBag.Properties.Add(propSpec);
			propSpec = new PropertySpec(
				resourceManager.GetHeader("Nodes.Properties.FileAttributes." + FileAttributes.UnixSocket),
				unixSocket.GetType(), attributesCategory, "", unixSocket);

			propSpec.Attributes = new Attribute[] { (new System.ComponentModel.ReadOnlyAttribute(true)) };
			propertyBag.Properties.Add(propSpec);
		}
	}
}
