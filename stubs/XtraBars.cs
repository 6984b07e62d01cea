// Small working replacement for the bar-menu library DevExpress XtraBars, which no registry here
// serves: only the members that src/TuningLab.cs and the host stand-in call. It draws nothing;
// it holds the menu's items and links and raises their clicks.
using System;
using System.Collections.Generic;

namespace DevExpress.XtraBars
{
	public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

	public class ItemClickEventArgs : EventArgs
	{
		public BarItem Item { get; private set; }

		public ItemClickEventArgs(BarItem item)
		{
			Item = item;
		}
	}

	public class BarManager
	{
		public List<BarItem> Items { get; } = new List<BarItem>();
	}

	public class BarItem
	{
		public BarManager Manager { get; private set; }
		public string Name { get; set; }
		public string Caption { get; set; }
		public bool Enabled { get; set; } = true;
		public event ItemClickEventHandler ItemClick;

		public BarItem(BarManager manager, string caption)
		{
			Manager = manager;
			Caption = caption;
			manager.Items.Add(this);
		}

		public void PerformClick()
		{
			if (ItemClick != null)
				ItemClick(this, new ItemClickEventArgs(this));
		}
	}

	public class BarButtonItem : BarItem
	{
		public bool Down { get; set; }

		public BarButtonItem(BarManager manager, string caption) : base(manager, caption)
		{
		}
	}

	public class BarSubItem : BarItem
	{
		public List<BarItem> Links { get; } = new List<BarItem>();

		public BarSubItem(BarManager manager, string caption) : base(manager, caption)
		{
		}

		public void AddItem(BarItem item)
		{
			Links.Add(item);
		}

		public void ClearLinks()
		{
			Links.Clear();
		}
	}
}
