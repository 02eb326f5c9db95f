/*
 * Leaf node for a Firefox places or history record. ProcessStream intercepts the "icon" stream and
 * hands its bytes to the main model as a native image. When the model reports an already cached
 * image with a non-empty virtual name, that name replaces the default icon. Every other stream
 * goes to the base class. CreatePropertySpec turns the raw visit type into a localised header
 * before the base builds the property.
 */
using System;
using P2CModel.NodesLogic;
using P2CModel.NativeWrappers;
using cmn.Interfaces;
using P2CTypes;
using UtilsLib.PropertyUtils;

namespace P2CModel.Nodes.Storage.Firefox
{
	[NodeType("Firefox")]
	[NodeType("FirefoxHistory")]
	public class FirefoxPlacesRecordNode : StorageNode
	{
		public class FirefoxPlacesRecordNodeGenerator : IStorageNodeGenerator
		{
			#region IStorageNodeGenerator Members

			public StorageNode CreateNode( INode parent, StorageWrapper storage )
			{
				return new FirefoxPlacesRecordNode( parent, storage );
			}

			#endregion
		}

		private string iconName = "url_icon";
		
		public FirefoxPlacesRecordNode( INode parent, StorageWrapper storage ) : base( parent, storage )
		{
		}

		internal override string PropertyResourcePrefics
		{
			get
			{
				return "Properties.Firefox.";
			}
		}

		internal override string DefaultPropertyCategory
		{
			get
			{
				return resourceManager.GetHeader( "Properties.Category.FirefoxPlaces" );
			}
		}

		public override bool IsContainer
		{
			get { return false; }
		}

		public override string IconName
		{
			get { return iconName; }
		}

		protected override void ProcessStream( IStreamValue stream )
		{
			if( stream.Name == "icon" )
			{
				System.IO.MemoryStream data = stream.Value as System.IO.MemoryStream;
				if( data != null )
				{
					try
					{
						string virtualName = null;
						bool cachedAlready = false;
						byte[] bytes = data.ToArray();
						Model.Model.MainModel.OnAddNativeImage( bytes, null, out virtualName, out cachedAlready );

						// The icon changes only when cachedAlready is true and a name came back;
						// otherwise the default "url_icon" stays.
						if( cachedAlready && virtualName != null && virtualName.Length > 0 )
							iconName = virtualName;
					}
					catch( Exception x )
					{
						// Failures while registering the image are only traced, so they do not
						// escape ProcessStream and the current icon is kept.
						System.Diagnostics.Trace.WriteLine( x );
					}
				}
			}
			else
			{
				base.ProcessStream( stream );
			}
		}

		protected override PropertySpec CreatePropertySpec( string propertyName, string category, object val )
		{
			if( propertyName == "visit_type" )
			{
				// For example, a value of 2 is looked up as "Properties.Firefox.visit_type_2".
				// Because ToString is called on val, it must not be null here.
				val = resourceManager.GetHeader( "Properties.Firefox.visit_type_" + val.ToString() );
			}

			return base.CreatePropertySpec( propertyName, category, val );
		}

		public override bool CanBeIndexed
		{
			get 
			{
				return false;
			}
		}
		
	}
}
