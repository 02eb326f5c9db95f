using System;
using System.ComponentModel;
using P2CModel.Resources;
using UtilsLib.PropertyUtils;

namespace P2CModel.NodesLogic
{
	public delegate void NodesAddedDelegate(INode node, INodeCollection childs);
	public delegate void NodeInsertedDelegate(INode node, INode child);
	public delegate void NodeProgressDelegate(INode node, string[] progress);

	/// <summary>
	/// A node whose children are read once, by the reader that CreateReader makes, and kept in
	/// Nodes. Readers report through OnAddedChilds, OnInsert and OnProgress.
	/// </summary>
	public abstract class BaseContainerNode : INode
	{
		internal static ResourceManager resourceManager = Model.Model.MainModel.ResourceManager;

		private INode parent;
		private INodeCollection nodes = new INodeCollection();
		protected IReader reader;
		protected object synchNodesReaded = new object();
		private bool disposed;

		public event NodesAddedDelegate AddedChilds;
		public event NodeInsertedDelegate Inserted;
		public event NodeProgressDelegate Progress;

		protected BaseContainerNode(INode parent)
		{
			this.parent = parent;
		}

		protected abstract IReader CreateReader();

		#region INode Members

		public abstract string Name { get; }

		public virtual string URLName
		{
			get { return Name; }
		}

		public virtual string URL
		{
			get
			{
				if (parent == null)
				{
					return URLName;
				}
				return parent.URL + "/" + URLName;
			}
		}

		public virtual string IconName
		{
			get { return "folder"; }
		}

		public INode Parent
		{
			get { return parent; }
		}

		public INodeCollection Nodes
		{
			get { return nodes; }
		}

		public virtual NodeCategory Category
		{
			get { return NodeCategory.Storage; }
		}

		public virtual PropertyBag PropertyBag
		{
			get { return new PropertyBag(); }
		}

		/// <summary>
		/// Only a CheckableNode can be checked; any other node stays unchecked.
		/// </summary>
		public virtual bool IsChecked
		{
			get { return false; }
			set { }
		}

		/// <summary>
		/// The reader is kept before it reads, so a read that the reading itself asks for again
		/// returns at once.
		/// </summary>
		public virtual void Read()
		{
			lock (synchNodesReaded)
			{
				if (reader == null)
				{
					reader = CreateReader();
					reader.Read();
				}
			}
		}

		#endregion

		/// <summary>
		/// A read-only property headed by the resource header; a null value is shown as a string.
		/// </summary>
		internal static PropertySpec CreateReadOnlyProperty(string header, string category, object val)
		{
			PropertySpec propSpec = new PropertySpec(resourceManager.GetHeader(header),
				val == null ? typeof(string) : val.GetType(), category, "", val);
			propSpec.Attributes = new Attribute[] { new ReadOnlyAttribute(true) };
			return propSpec;
		}

		public bool IsDisposed
		{
			get { return disposed; }
		}

		internal void OnAddedChilds(INodeCollection childs)
		{
			NodesAddedDelegate handler = AddedChilds;
			if (handler != null)
			{
				handler(this, childs);
			}
		}

		internal void OnInsert(INode child)
		{
			NodeInsertedDelegate handler = Inserted;
			if (handler != null)
			{
				handler(this, child);
			}
		}

		internal void OnProgress(string[] progress)
		{
			NodeProgressDelegate handler = Progress;
			if (handler != null)
			{
				handler(this, progress);
			}
		}

		/// <summary>
		/// Drops the children read so far; the next Read reads them again.
		/// </summary>
		protected void DisposeChilds()
		{
			lock (nodes)
			{
				foreach (INode node in nodes)
				{
					node.Dispose();
				}
				nodes.Clear();
			}
			reader = null;
		}

		/// <summary>
		/// A read under way sees the node disposed, stops and ends before the children go.
		/// </summary>
		public virtual void Dispose()
		{
			disposed = true;
			lock (synchNodesReaded)
			{
				DisposeChilds();
			}
		}
	}

	/// <summary>
	/// Reads the children of a BaseContainerNode.
	/// </summary>
	public abstract class BaseContainerNodeReader : IReader
	{
		protected BaseContainerNode node;

		public BaseContainerNodeReader(BaseContainerNode node)
		{
			this.node = node;
		}

		public void Read()
		{
			ReadNodes();
		}

		protected abstract void ReadNodes();
	}
}
