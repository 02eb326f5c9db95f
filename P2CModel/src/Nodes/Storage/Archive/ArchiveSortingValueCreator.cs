/*
 * Supplies sort keys for archive grid rows. The creator wraps each cell value together with the
 * row's node type. CompareTo orders first by node type, putting folder nodes ahead of other types,
 * and then by value within one type. Equals and GetHashCode treat two date values as equal when
 * they fall on the same day.
 */
using System;

using P2CModel.Nodes.Storage.NTFS;
using UtilsLib;
using UtilsLib.Generic;
using Native = P2CModel.NativeWrappers;
using Model = P2CModel.Model;
using Nodes = P2CModel.NodesLogic;

using P2CModel.NodesLogic;
using P2CModel.Tasks;

namespace P2CModel.Nodes.Storage.Archive
{
	public class ArchiveSortingValueCreator : ISortingValueCreator
	{
		private Type nodeType;

		public ArchiveSortingValueCreator(Type nodeType)
		{
			this.nodeType = nodeType;
		}

		public IComparable CreateSortingValue(object data)
		{
			return new ArchiveSortingValue(nodeType, data);
		}
	}

	public class ArchiveSortingValue : IComparable, IValueKeeper
	{
		/// <summary>
		/// A null value is stored as an empty string, so later members can call methods on the
		/// value without a null check.
		/// </summary>
		internal ArchiveSortingValue(Type nodeType, object value)
		{
			this.nodeType = nodeType;
			this.value = value;
			if (this.value == null)
			{
				this.value = "";
			}
		}

		/// <summary>
		/// An argument that is not an ArchiveSortingValue throws. Within one node type, values are
		/// compared natively only when the first is IComparable and both have the same runtime
		/// type. Otherwise their strings are compared, so an int 10 against a long 9 compares "10"
		/// with "9" and sorts first.
		/// </summary>
		public int CompareTo(object obj)
		{
			ArchiveSortingValue sortValObj = obj as ArchiveSortingValue;
			if (sortValObj == null)
			{
				throw new ArgumentException();
			}
			if (this.nodeType == sortValObj.NodeType)
			{
				if (this.value == null || sortValObj.value == null)
				{
					throw new ArgumentException();
				}
				IComparable comObj = this.value as IComparable;
				if (comObj != null && comObj.GetType() == sortValObj.value.GetType())
				{
					return comObj.CompareTo(sortValObj.value);
				}
				return this.value.ToString().CompareTo(sortValObj.value.ToString());
			}
			else
			{
				// For differing node types, a folder value returns -1. Any other value returns 0
				// against an ArchiveFileNode value and 1 against everything else, folders
				// included.
				if (this.nodeType == typeof(ArchiveFolderNode))
				{
					if (sortValObj.NodeType == typeof(ArchiveFolderNode))
					{
						return 0;
					}
					return -1;
				}
				else
				{
					if (sortValObj.NodeType == typeof(ArchiveFileNode))
					{
						return 0;
					}
					return 1;
				}
			}
		}

		/// <summary>
		/// A non-null argument of another type throws rather than returning false. DateTime and
		/// DateTimeCaster values compare only their Date parts, so two times on the same day are
		/// equal; other values use their own Equals.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			ArchiveSortingValue sortValObj = obj as ArchiveSortingValue;
			if (sortValObj == null)
			{
				throw new ArgumentException();
			}
			if (this.value is DateTime && sortValObj.value is DateTime)
			{
				DateTime date1 = (DateTime)this.value;
				date1 = date1.Date;
				DateTime date2 = (DateTime)sortValObj.value;
				return date1.Equals(date2.Date);
			}
			if (this.value is Native.DateTimeCaster && sortValObj.value is Native.DateTimeCaster)
			{
				DateTime date1 = ((Native.DateTimeCaster)this.value).Value;
				date1 = date1.Date;
				return date1.Equals(((Native.DateTimeCaster)sortValObj.value).Value.Date);
			}
			return this.value.Equals(sortValObj.value);
		}

		/// <summary>
		/// Dates hash by their day, as Equals compares them.
		/// </summary>
		public override int GetHashCode()
		{
			if (this.value is DateTime)
			{
				return ((DateTime)this.value).Date.GetHashCode();
			}
			if (this.value is Native.DateTimeCaster)
			{
				return ((Native.DateTimeCaster)this.value).Value.Date.GetHashCode();
			}
			return this.value.GetHashCode();
		}

		public override string ToString()
		{
			return this.value.ToString();
		}

		public Type NodeType
		{
			get
			{
				return this.nodeType;
			}
		}

		public object Value
		{
			get
			{
				return this.value;
			}
		}

		private Type nodeType;
		private object value;
	}
}
