/*
 * Rewrites the URL of nodes of the listed storage types so that they are addressed as an item of
 * their parent. The URL becomes the parent's URL plus an item query, and the node reference moves
 * to the parent. A search parameter leaves both unchanged.
 */
using System;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage
{
    public class ItemSelectURLConvertor : IURLConvertor
    {
        #region IURLConvertor Members

        public Type[] NodeTypes
        {
            get { 
                // A new array is built on each read; only nodes of these exact types are listed
                // here.
                return new System.Type[] { 
                    typeof(P2CModel.Nodes.Storage.Registry.RegistryValueNode),
                    typeof(P2CModel.Nodes.Storage.Chat.Hello.Hello_ThumbnailNode),
                    typeof(P2CModel.Nodes.Storage.Chat.Yahoo.Yahoo_MessageNode),
                    typeof(P2CModel.Nodes.Storage.Chat.ICQ.ICQ_MessageNode),
                    typeof(P2CModel.Nodes.Storage.Chat.ICQold.ICQold_MessageNode),
                    typeof(P2CModel.Nodes.Storage.Chat.Skype.Skype_MessageNode),
                    typeof(P2CModel.Nodes.Storage.Chat.Hello.Hello_MessageNode),
                    typeof(P2CModel.Nodes.Storage.Chat.Trillian.Trillian_MessageNode),
                    typeof(P2CModel.Nodes.Storage.IECache.IECacheRecordNode),
                    typeof(P2CModel.Nodes.Storage.Firefox.FirefoxPlacesRecordNode),
                    typeof(P2CModel.Nodes.Storage.Chrome.ChromeHistoryItemNode),
                    typeof(P2CModel.Nodes.Storage.Chrome.ChromeKeywordsItemNode),
                    typeof(P2CModel.Nodes.Storage.Chrome.ChromeAutofillItemsItemNode),
                }; 
            }
        }

        /// <summary>
        /// URL and node are passed by reference and are changed together, and node must have a
        /// non-null Parent. For example, a parent URL "a/b" and URLName "7" give "a/b?item=7", and
        /// node then refers to the parent.
        /// </summary>
        public void Convert(ref string URL, ref INode node, IURLConvertorParameter param)
        {
            if (param is Search_URLParameter)
            {
                //не преобразуем URL на 1
                return;
            }
            URL = string.Format("{0}?item={1}", node.Parent.URL, node.URLName);
            node = node.Parent;
        }

        #endregion
    }
}
