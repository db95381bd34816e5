// Stands in for the DevComponents AdvTree control, part of a commercial control suite not served
// by any registry. The tree is a TreeView whose nodes are Node objects; the Node collections work
// straight on the TreeView/TreeNode collections, so what is added is what the tree shows.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace DevComponents.AdvTree
{
    public class NodeCollection : IEnumerable<Node>
    {
        private readonly TreeNodeCollection m_Nodes;
        internal NodeCollection(TreeNodeCollection nodes)
        {
            m_Nodes = nodes;
        }
        public int Count { get { return m_Nodes.Count; } }
        public Node this[int index] { get { return (Node)m_Nodes[index]; } }
        public void Add(Node node)
        {
            m_Nodes.Add(node);
        }
        public void AddRange(Node[] nodes)
        {
            m_Nodes.AddRange(nodes);
        }
        public void Remove(Node node)
        {
            m_Nodes.Remove(node);
        }
        public void Clear()
        {
            m_Nodes.Clear();
        }
        public IEnumerator<Node> GetEnumerator()
        {
            foreach (TreeNode node in m_Nodes) yield return (Node)node;
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A tree node; its text takes the TextColor of its Style, also when that changes later.
    /// </summary>
    public class Node : TreeNode
    {
        private NodeCollection m_Nodes;
        private ElementStyle m_Style;
        public new NodeCollection Nodes
        {
            get { return m_Nodes ?? (m_Nodes = new NodeCollection(base.Nodes)); }
        }
        public bool Expanded
        {
            get { return IsExpanded; }
            set { if (value) Expand(); else Collapse(); }
        }
        public CheckState CheckState { get; set; }
        public ElementStyle Style
        {
            get { return m_Style; }
            set
            {
                if (m_Style != null) m_Style.TextColorChanged -= StyleChanged;
                m_Style = value;
                if (m_Style != null) m_Style.TextColorChanged += StyleChanged;
                StyleChanged(this, System.EventArgs.Empty);
            }
        }
        private void StyleChanged(object sender, System.EventArgs e)
        {
            if (m_Style != null && !m_Style.TextColor.IsEmpty) ForeColor = m_Style.TextColor;
        }
    }

    /// <summary>
    /// LineColor is only stored in this stub and the TreeView draws its own lines, whereas
    /// AdvTree's node connector draws the lines between nodes in this colour.
    /// </summary>
    public class NodeConnector : Component
    {
        public Color LineColor { get; set; }
    }

    public class AdvTree : TreeView, ISupportInitialize
    {
        private NodeCollection m_Nodes;
        private readonly ElementStyle m_BackgroundStyle = new ElementStyle();
        private readonly List<ElementStyle> m_Styles = new List<ElementStyle>();
        public new NodeCollection Nodes
        {
            get { return m_Nodes ?? (m_Nodes = new NodeCollection(base.Nodes)); }
        }
        public new Node SelectedNode
        {
            get { return base.SelectedNode as Node; }
            set { base.SelectedNode = value; }
        }
        public new Node GetNodeAt(Point pt)
        {
            return base.GetNodeAt(pt) as Node;
        }
        public ElementStyle BackgroundStyle { get { return m_BackgroundStyle; } }
        /// <summary>
        /// NodeStyle is only stored here, so a node without its own Style keeps the tree's
        /// ForeColor, whereas AdvTree uses NodeStyle as the default style of each node.
        /// </summary>
        public ElementStyle NodeStyle { get; set; }
        public NodeConnector NodesConnector { get; set; }
        public List<ElementStyle> Styles { get { return m_Styles; } }
        public void BeginInit()
        {
        }
        public void EndInit()
        {
        }
    }
}
