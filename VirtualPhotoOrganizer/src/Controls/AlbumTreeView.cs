#region Using directives

using System.Drawing;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Photo;

#endregion

namespace VirtualPhotoOrganizer.Controls
{
	/// <summary>
	///     Tree of albums (node Text = AlbumName, Tag = Album). With AllowDrag an album node can be
	///     dragged onto another node, which makes it that node's child, or onto empty space, which
	///     makes it a top-level album. Other data (photos, files) is left to the DragEnter and
	///     DragDrop handlers of the owner.
	/// </summary>
	internal class AlbumTreeView : TreeView
	{
		private const string NodeFormat = "System.Windows.Forms.TreeNode";

		private bool DragAllowed;

		/// <summary>
		///     Raised after a node was moved; a null srcParent or destNode stands for the top level
		/// </summary>
		public event DelegateAlbumDropped AlbumDropped;

		/// <summary>
		///     Whether album nodes can be dragged
		/// </summary>
		public bool AllowDrag
		{
			get { return DragAllowed; }
			set { DragAllowed = value; }
		}

		/// <summary>
		///     The node dragged from this tree, or null for other data
		/// </summary>
		private TreeNode GetOwnNode(IDataObject data)
		{
			if (!data.GetDataPresent(NodeFormat, false))
				return null;
			TreeNode n = data.GetData(NodeFormat, false) as TreeNode;
			if (n == null || n.TreeView != this)
				return null;
			return n;
		}

		/// <summary>
		///     The node under the screen point, or null for empty space; src itself and its own
		///     descendants count as invalid and give false.
		/// </summary>
		private bool GetTarget(DragEventArgs e, TreeNode src, out TreeNode target)
		{
			target = GetNodeAt(PointToClient(new Point(e.X, e.Y)));
			for (TreeNode n = target; n != null; n = n.Parent)
			{
				if (n == src)
					return false;
			}
			return true;
		}

		protected override void OnDragDrop(DragEventArgs e)
		{
			TreeNode src = GetOwnNode(e.Data);
			TreeNode dest;
			if (src != null && GetTarget(e, src, out dest))
			{
				TreeNode srcParent = src.Parent;
				src.Remove();
				if (dest != null)
				{
					dest.Nodes.Add(src);
					dest.Expand();
				}
				else
					Nodes.Add(src);
				SelectedNode = src;

				if (AlbumDropped != null)
					AlbumDropped(this, srcParent, dest);
			}
			base.OnDragDrop(e);
		}

		protected override void OnDragEnter(DragEventArgs e)
		{
			if (GetOwnNode(e.Data) != null)
				e.Effect = DragDropEffects.Move;
			// The owner's handler runs after this and may still refuse the data.
			base.OnDragEnter(e);
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			TreeNode src = GetOwnNode(e.Data);
			TreeNode dest;
			if (src != null)
				e.Effect = GetTarget(e, src, out dest) ? DragDropEffects.Move : DragDropEffects.None;
			base.OnDragOver(e);
		}

		protected override void OnItemDrag(ItemDragEventArgs e)
		{
			base.OnItemDrag(e);
			if (DragAllowed && e.Button == MouseButtons.Left)
			{
				// Mono begins a label edit when the selected node is pressed; dragging ends it.
				TreeNode n = (TreeNode) e.Item;
				if (n.IsEditing)
					n.EndEdit(true);
				DoDragDrop(n, DragDropEffects.Move);
			}
		}

		/// <summary>
		///     Replaces all nodes with the albums of the root album and their sub-albums
		/// </summary>
		public void ParseRootAlbum(RootAlbum ra)
		{
			BeginUpdate();
			Nodes.Clear();
			ParseSubAlbums(Nodes, ra.Albums);
			EndUpdate();
		}

		/// <summary>
		///     Adds a node for every album, and below it the nodes of its sub-albums
		/// </summary>
		public void ParseSubAlbums(TreeNodeCollection nodes, AlbumCollection albums)
		{
			foreach (Album a in albums)
			{
				TreeNode n = new TreeNode(a.AlbumName);
				n.Tag = a;
				nodes.Add(n);
				ParseSubAlbums(n.Nodes, a.Albums);
			}
		}

		#region Nested type: DelegateAlbumDropped

		public delegate void DelegateAlbumDropped(TreeView srcTV, TreeNode srcParent, TreeNode destNode);

		#endregion
	}
}
