/*
 * Tags node classes with string type names and answers queries about them through reflection. The
 * attribute is declared with Inherited = false, so the lookups see only the tags on a node's own
 * concrete class, even though they pass inherit true. A class may carry several tags, each with
 * optional Data.
 */
using System;
using System.Collections.Generic;

namespace P2CModel.NodesLogic
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public class NodeTypeAttribute : Attribute
    {
        public NodeTypeAttribute(string nodeType)
        {
            this.nodeType = nodeType;
        }

        object data;

        public object Data
        {
            get { return data; }
            set { data = value; }
        }

        private string nodeType;

        public string NodeType
        {
            get { return nodeType; }
        }

        /// <summary>
        /// Returns each tag once, in the order reflection yields them.
        /// </summary>
        public static List<string> GetNodeTypes(INode node)
        {
            List<string> result = new List<string>();
            foreach (NodeTypeAttribute attr in node.GetType().GetCustomAttributes(typeof(NodeTypeAttribute), true))
            {
                if (!result.Contains(attr.NodeType))
                {
                    result.Add(attr.NodeType);
                }
            }
            return result;
        }

        public static bool ContainsNodeType(INode node, string nodeType)
        {
            foreach (NodeTypeAttribute attr in node.GetType().GetCustomAttributes(typeof(NodeTypeAttribute), true))
            {
                if (attr.NodeType == nodeType)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True as soon as any of the node's tags appears in nodeTypes; an empty list gives false.
        /// </summary>
        public static bool ContainsNodeTypes(INode node, IList<string> nodeTypes)
        {
            foreach (NodeTypeAttribute attr in node.GetType().GetCustomAttributes(typeof(NodeTypeAttribute), true))
            {
                if (nodeTypes.Contains(attr.NodeType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the Data of the first matching tag. The result is null both when no tag matches
        /// and when the matching tag has no data set.
        /// </summary>
        public static object FindNodeTypeData(INode node, string nodeType)
        {
            foreach (NodeTypeAttribute attr in node.GetType().GetCustomAttributes(typeof(NodeTypeAttribute), true))
            {
                if (attr.NodeType == nodeType)
                {
                    return attr.Data;
                }
            }
            return null;
        }
    }
}
