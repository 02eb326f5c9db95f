/*
 * Registry node holding one access-control entry. It picks the ACE's type, SID, permissions,
 * numeric permissions and flags out of the streams it processes and exposes them as strings,
 * leaving other streams to the base node. It is excluded from indexing and uses the Registry
 * property prefix.
 */
using System;
using Nodes = P2CModel.NodesLogic;
using Native = P2CModel.NativeWrappers;
using P2CModel.NodesLogic;
using P2CModel.NativeWrappers;

namespace P2CModel.Nodes.Storage.Registry
{
    /// <summary>
    /// Defines Registry ACE security info. 
    /// </summary>
	[NodeType("Registry")]
	public class RegistryACESecurityNode : StorageNode
	{
		public class RegACESecurityNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, Native.StorageWrapper storage)
			{
				return new RegistryACESecurityNode(parent, storage);
			}
		}

		// non static members
		private string type = "";
		/// <summary>
		/// Fields start empty, so each property returns an empty string until the matching stream
		/// has been processed.
		/// </summary>
		private string permissions = "";
		private string sid = "";
		private string dwpermissions = "";
		private string flags = "";

		public RegistryACESecurityNode(INode parent, Native.StorageWrapper storage)
			:
			base(parent, storage)
		{
		}

		public override bool CanBeIndexed
		{
			get { return false; }
		}

		internal override string PropertyResourcePrefics
		{
			get
			{
				return "Properties.Registry.";
			}
		}

		/// <summary>
		/// Each recognized stream value is cast to string, so a non-string value throws
		/// InvalidCastException. A repeated stream name overwrites the earlier value.
		/// </summary>
		protected override void ProcessStream(IStreamValue stream)
		{
			switch (stream.Name)
			{
				case "ace_type":
					type = (string)stream.Value;
					break;
				case "ace_sid":
					sid = (string)stream.Value;
					break;
				case "ace_permissions":
					permissions = (string)stream.Value;
					break;
				case "ace_flags":
					flags = (string)stream.Value;
					break;
				case "ace_dwpermissions":
					dwpermissions = (string)stream.Value;
					break;
				default:
					base.ProcessStream(stream);
					break;
			}
		}

		public string Type
		{
			get
			{
				return type;
			}
		}

		public string SID
		{
			get
			{
				return sid;
			}
		}

		public string Permissions
		{
			get
			{
				return permissions;
			}
		}

		public string DWPermissions
		{
			get
			{
				return dwpermissions;
			}
		}

		public string Flags
		{
			get
			{
				return flags;
			}
		}
	}
}
