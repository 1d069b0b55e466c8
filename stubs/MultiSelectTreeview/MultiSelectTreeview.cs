// Stand-in for the MultiSelectTreeview control that the results viewer uses: a TreeView whose
// nodes are selected with a click, Ctrl+click (toggle) and Shift+click (range), listed in SelectedNodes.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MultiSelectTreeview
{
    public class MultiSelectTreeview : TreeView
    {
        List<TreeNode> selectedNodes = new List<TreeNode>();
        TreeNode anchor;

        /// <summary>
        /// The selected nodes, in the order they were selected; nodes since removed from the tree
        /// drop out. Setting null clears the selection.
        /// </summary>
        public List<TreeNode> SelectedNodes
        {
            get
            {
                selectedNodes.RemoveAll(n => n.TreeView != this);
                return selectedNodes;
            }
            set
            {
                ClearSelection();
                if (value != null)
                    foreach (TreeNode n in value)
                        Select(n);
            }
        }

        /// <summary>
        /// The control keeps its own selection, so the TreeView's single selection is refused.
        /// </summary>
        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            base.OnBeforeSelect(e);
            e.Cancel = true;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            TreeViewHitTestInfo hit = HitTest(e.Location);
            if (e.Button == MouseButtons.Left && hit.Node != null && hit.Location != TreeViewHitTestLocations.PlusMinus)
                ClickNode(hit.Node, ModifierKeys);
            base.OnMouseDown(e);
        }

        void ClickNode(TreeNode node, Keys modifiers)
        {
            if ((modifiers & Keys.Shift) != 0 && anchor != null && anchor.TreeView == this)
            {
                if ((modifiers & Keys.Control) == 0)
                    ClearSelection();
                // The range runs between the anchor and the node in the order the nodes are shown.
                TreeNode first = anchor, last = node;
                if (first.Bounds.Y > last.Bounds.Y)
                {
                    first = node;
                    last = anchor;
                }
                for (TreeNode n = first; n != null; n = n.NextVisibleNode)
                {
                    Select(n);
                    if (n == last)
                        break;
                }
                return;
            }
            if ((modifiers & Keys.Control) != 0)
            {
                if (selectedNodes.Contains(node))
                    Deselect(node);
                else
                    Select(node);
            }
            else
            {
                ClearSelection();
                Select(node);
            }
            anchor = node;
        }

        void Select(TreeNode n)
        {
            if (selectedNodes.Contains(n))
                return;
            selectedNodes.Add(n);
            n.BackColor = SystemColors.Highlight;
            n.ForeColor = SystemColors.HighlightText;
        }

        void Deselect(TreeNode n)
        {
            selectedNodes.Remove(n);
            n.BackColor = Color.Empty;
            n.ForeColor = Color.Empty;
        }

        void ClearSelection()
        {
            foreach (TreeNode n in selectedNodes.ToArray())
                Deselect(n);
        }
    }
}
