using System.Drawing;
using System.Windows.Forms;

namespace ObleZo
{
    /// <summary>
    /// A TreeView whose state image is a tri-state check box: StateImageIndex 0 is unchecked, 1 is
    /// checked (what GetAllCheckedNodes reads) and 2 is mixed. A click on a node's state image checks
    /// or unchecks the node with all its children; each parent then shows checked, unchecked or mixed.
    /// </summary>
    public class TriStateTreeView : TreeView
    {
        public TriStateTreeView()
        {
            StateImageList = new ImageList();
            for (int i = 0; i < 3; i++)
            {
                Bitmap bmp = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    if (i == 2)
                        ControlPaint.DrawMixedCheckBox(g, new Rectangle(1, 1, 14, 14), ButtonState.Checked | ButtonState.Flat);
                    else
                        ControlPaint.DrawCheckBox(g, new Rectangle(1, 1, 14, 14), (i == 1 ? ButtonState.Checked : ButtonState.Normal) | ButtonState.Flat);
                }
                StateImageList.Images.Add(bmp);
            }
        }

        /// <summary>
        /// ClsMain.CreateTree fills the tree anew and ends with Sort(), so here every node gets its
        /// unchecked box (a new node has no state image).
        /// </summary>
        public new void Sort()
        {
            base.Sort();
            SetNodesState(Nodes, 0);
        }

        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Left && HitTest(e.X, e.Y).Location == TreeViewHitTestLocations.StateImage)
            {
                e.Node.StateImageIndex = (e.Node.StateImageIndex == 1) ? 0 : 1;
                SetNodesState(e.Node.Nodes, e.Node.StateImageIndex);
                for (TreeNode parent = e.Node.Parent; parent != null; parent = parent.Parent)
                {
                    int nChecked = 0;
                    int nUnchecked = 0;
                    foreach (TreeNode child in parent.Nodes)
                    {
                        if (child.StateImageIndex == 1)
                            nChecked++;
                        else if (child.StateImageIndex == 0)
                            nUnchecked++;
                    }
                    parent.StateImageIndex = (nChecked == parent.Nodes.Count) ? 1 : ((nUnchecked == parent.Nodes.Count) ? 0 : 2);
                }
            }
            base.OnNodeMouseClick(e);
        }

        private void SetNodesState(TreeNodeCollection nodes, int nState)
        {
            foreach (TreeNode node in nodes)
            {
                node.StateImageIndex = nState;
                SetNodesState(node.Nodes, nState);
            }
        }
    }
}
