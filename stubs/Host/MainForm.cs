// The host example's main form: the plug-in's menu items under their top menus, and the tree of
// the database's objects with the plug-in's context items, Delete, and renaming by label edit.
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;

namespace Host
{
    public class MainForm : Form
    {
        private readonly TreeView m_Tree = new TreeView();
        private readonly DataBase m_Database;
        private readonly IPlugBI m_PlugIn;

        public MainForm(DataBase database, IPlugBI plugIn)
        {
            m_Database = database;
            m_PlugIn = plugIn;
            Text = "Host";
            Size = new Size(500, 500);

            MenuStrip menu = new MenuStrip();
            foreach (PWMenuItem item in plugIn.MenuItems ?? new PWMenuItem[0])
            {
                ToolStripMenuItem top = menu.Items.Cast<ToolStripMenuItem>().FirstOrDefault(p => p.Text == item.ParentMenuText);
                if (top == null)
                {
                    top = new ToolStripMenuItem(item.ParentMenuText);
                    menu.Items.Add(top);
                }
                top.DropDownItems.Add(item);
            }

            m_Tree.Dock = DockStyle.Fill;
            m_Tree.LabelEdit = true;
            m_Tree.Nodes.Add(CreateNode(database.RootPWObject));
            m_Tree.ExpandAll();
            m_Tree.NodeMouseClick += (sender, e) =>
            {
                if (e.Button == MouseButtons.Right)
                {
                    ShowContextMenu(e.Node, e.Location);
                }
            };
            m_Tree.AfterLabelEdit += (sender, e) =>
            {
                if (e.Label != null)
                {
                    m_Database.Rename((PWObject)e.Node.Tag, e.Label);
                }
            };
            Controls.Add(m_Tree);
            Controls.Add(menu);
            MainMenuStrip = menu;
        }

        private static TreeNode CreateNode(PWObject obj)
        {
            TreeNode node = new TreeNode(obj.Name) { Tag = obj };
            foreach (PWObject child in obj.Children)
            {
                node.Nodes.Add(CreateNode(child));
            }
            return node;
        }

        private void ShowContextMenu(TreeNode node, Point location)
        {
            PWObject obj = (PWObject)node.Tag;
            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (PWContextMenuItem item in m_PlugIn.ContextMenuItems(obj.LoggerFamily, obj) ?? new PWContextMenuItem[0])
            {
                item.Click += (sender, e) => m_PlugIn.Exec(new PlugCmd(null, m_PlugIn.PlugID, "sentpwobject", obj));
                menu.Items.Add(item);
            }
            if (obj.Parent != null)
            {
                menu.Items.Add("Delete", null, (sender, e) =>
                {
                    m_Database.Remove(obj);
                    node.Remove();
                });
            }
            menu.Show(m_Tree, location);
        }
    }
}
