// Stand-in for the maker's TELTATRO.AppKit library (the property editor framework), which no
// registry serves. Written from its callers in src/; only the members they use.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
	public static class DialogPropertyPath
	{
		public const char Delimiter = '/';
	}

	/// <summary>Property values by path.</summary>
	public class PropertyBag : Dictionary<string, object>
	{
		/// <summary>The value held for the path, or null.</summary>
		public virtual object Get(string path)
		{
			object value;
			TryGetValue(path, out value);
			return value;
		}
	}

	/// <summary>A bag that reads a value it does not hold yet from the editor.</summary>
	public class LazyPropertyBag : PropertyBag
	{
		private readonly PropertiesEditor mEditor;
		private readonly char mDelimiter;

		public LazyPropertyBag(PropertiesEditor editor, char delimiter)
		{
			mEditor = editor;
			mDelimiter = delimiter;
		}

		public override object Get(string path)
		{
			if (!ContainsKey(path))
			{
				PropertyPath propertyPath = new PropertyPath(path, mDelimiter);
				this[path] = mEditor.TryGetProperty(propertyPath, null) ?? mEditor.GetDefaultValue(propertyPath, null);
			}
			return this[path];
		}
	}

	public class Change
	{
	}

	/// <summary>A property edit: the new values in PropertyBag, the old ones in UndoPropertyBag.</summary>
	public class PropertyChange : Change
	{
		public PropertyBag PropertyBag { get; } = new PropertyBag();
		public PropertyBag UndoPropertyBag { get; } = new PropertyBag();
	}

	public class Operation
	{
		public List<Change> Changes { get; } = new List<Change>();
	}

	public class OperationManager
	{
		public Stack<Operation> UndoableOperations { get; } = new Stack<Operation>();
		public Stack<Operation> RedoableOperations { get; } = new Stack<Operation>();
	}

	public class CommandRouter
	{
		public PropertiesEditor FirstResponder { get; set; }
	}

	public class CommandContext
	{
		public CommandContext(Command command, bool inUpdate)
		{
			Command = command;
			InUpdate = inUpdate;
		}

		public Command Command { get; private set; }
		public bool InUpdate { get; private set; }
		public object Argument { get; set; }
	}

	/// <summary>A tool strip command, routed to its first responder's OnCommand.</summary>
	public abstract class Command
	{
		private readonly string mText;

		protected Command(string text)
		{
			mText = text;
		}

		public CommandRouter Router { get; } = new CommandRouter();

		public static void AddSeparatorTo(ToolStrip strip)
		{
			strip.Items.Add(new ToolStripSeparator());
		}

		public void AddTo(PropertiesEditor editor, ToolStrip strip)
		{
			Router.FirstResponder = editor;
			strip.Items.Add(mText, null, delegate { Execute(); });
		}

		/// <summary>Routes an update, then the run with the update's argument; a run nobody handles runs itself.</summary>
		private void Execute()
		{
			CommandContext update = new CommandContext(this, true);
			Router.FirstResponder.OnCommand(update);
			CommandContext run = new CommandContext(this, false);
			run.Argument = update.Argument;
			if (!Router.FirstResponder.OnCommand(run))
			{
				Run(run.Argument);
			}
		}

		protected abstract void Run(object argument);
	}

	/// <summary>Edits the attributes of one XML document: a tool strip over a <c>PropertiesDialog</c>.</summary>
	public class PropertiesEditor : UserControl
	{
		private readonly ToolStrip mToolStrip = new ToolStrip();

		public PropertiesEditor()
		{
			OperationManager = new OperationManager();
			PropertiesDialog = new PropertiesDialog(this);
			PropertiesDialog.Dock = DockStyle.Fill;
			Controls.Add(PropertiesDialog);
			Controls.Add(mToolStrip);
		}

		public virtual string RegistryRoot
		{
			get { return GetType().Name; }
		}

		public virtual string TypeLabel
		{
			get { return "Editor"; }
		}

		public bool AutoSelectOnOpen { get; set; }
		public bool HideExtension { get; set; }
		public Image SmallTypeImage { get; set; }
		public string HelpSystemCSHID { get; set; }
		public string StartupPage { get; set; }
		public XmlDocument Document { get; private set; }
		public Url CurrentUrl { get; private set; }
		public DateTime OpenTime { get; protected set; }
		public OperationManager OperationManager { get; private set; }
		public PropertiesDialog PropertiesDialog { get; private set; }

		public Image LoadSmallImageForExtension(string extension)
		{
			return new Bitmap(16, 16);
		}

		public void Open(Url url)
		{
			Document = new XmlDocument();
			Document.Load(url.ToFileSystemPath());
			CurrentUrl = url;
			OpenTime = url.TryGetLastWriteTime(false);
			OnOpened();
			Init();
		}

		protected virtual void OnOpened()
		{
			PropertiesDialog.PropertyBag = new LazyPropertyBag(this, DialogPropertyPath.Delimiter);
		}

		public virtual void Init()
		{
			BuildStandardToolStripItems(mToolStrip);
			LoadPropertyPages();
			if (AutoSelectOnOpen)
			{
				PropertiesDialog.ShowPage(StartupPage);
			}
			PropertiesDialog.LoadShownPage();
		}

		protected virtual void LoadPropertyPages()
		{
		}

		protected virtual void BuildStandardToolStripItems(ToolStrip strip)
		{
			strip.Items.Add("Save", null, delegate
			{
				EndEditing();
				Document.Save(CurrentUrl.ToFileSystemPath());
				OpenTime = CurrentUrl.TryGetLastWriteTime(false);
			});
		}

		public virtual bool OnCommand(CommandContext cc)
		{
			return false;
		}

		/// <summary>The document attribute named by the path's second part, else the default given.</summary>
		public virtual object TryGetProperty(PropertyPath path, object defValue)
		{
			XmlAttribute attribute = Document.DocumentElement.GetAttributeNode(path.TryGetAt(1));
			return attribute != null ? attribute.Value : defValue;
		}

		public virtual object GetDefaultValue(PropertyPath path, object defValue)
		{
			return defValue;
		}

		public virtual void SetProperty(PropertyPath path, object value)
		{
			Document.DocumentElement.SetAttribute(path.TryGetAt(1), Convert.ToString(value));
		}

		public virtual void OnFileRenamedOutside(RenamedEventArgs e)
		{
			if (new Url(e.OldFullPath).Equals(CurrentUrl))
			{
				CurrentUrl = new Url(e.FullPath);
			}
		}

		public virtual void OnMainThreadFileSetEvent(FileSetEventArgs e)
		{
			int index = e.Sources.IndexOf(CurrentUrl);
			if (e.Action == FileSetAction.Rename && index >= 0)
			{
				CurrentUrl = e.Targets[index];
			}
		}

		/// <summary>Commits a pending text edit.</summary>
		public void EndEditing()
		{
			PropertiesDialog.EndEditing();
		}
	}

	/// <summary>Shows the editor's pages one at a time, as tabs.</summary>
	public class PropertiesDialog : UserControl
	{
		private readonly PropertiesEditor mEditor;
		private readonly TabControl mTabs = new TabControl();

		public PropertiesDialog(PropertiesEditor editor)
		{
			mEditor = editor;
			mTabs.Dock = DockStyle.Fill;
			mTabs.SelectedIndexChanged += delegate { LoadShownPage(); };
			Controls.Add(mTabs);
		}

		public PropertyBag PropertyBag { get; set; }

		private IEnumerable<Dialog> Pages
		{
			get
			{
				foreach (TabPage tab in mTabs.TabPages)
				{
					yield return (Dialog)tab.Controls[0];
				}
			}
		}

		public void AddPage(Dialog page, object parent)
		{
			InsertPage(mTabs.TabPages.Count, page);
		}

		private void InsertPage(int index, Dialog page)
		{
			TabPage tab = page.Parent as TabPage;
			if (tab == null)
			{
				tab = new TabPage(page.Text);
				page.Owner = this;
				page.Dock = DockStyle.Fill;
				tab.Controls.Add(page);
			}
			mTabs.TabPages.Insert(index, tab);
		}

		/// <summary>Replaces the shown pages, keeping those in both sets; a page dropped here may come back later.</summary>
		public void SetPages(List<Dialog> pages)
		{
			foreach (Dialog page in Pages.ToList())
			{
				if (!pages.Contains(page))
				{
					mTabs.TabPages.Remove((TabPage)page.Parent);
				}
			}
			for (int i = 0; i < pages.Count; i++)
			{
				if (!Pages.Contains(pages[i]))
				{
					InsertPage(i, pages[i]);
				}
			}
		}

		internal void ShowPage(string typeName)
		{
			foreach (TabPage tab in mTabs.TabPages)
			{
				if (tab.Controls[0].GetType().Name == typeName)
				{
					mTabs.SelectedTab = tab;
				}
			}
		}

		/// <summary>A page loads from the bag when it is first shown.</summary>
		internal void LoadShownPage()
		{
			Dialog page = mTabs.SelectedTab != null ? (Dialog)mTabs.SelectedTab.Controls[0] : null;
			if (page != null && !page.HasInit)
			{
				page.LoadFromPropertyBag();
			}
		}

		/// <summary>Sets the bound control without starting an edit.</summary>
		public void SetControl(PropertyPath path, object value)
		{
			foreach (Dialog page in Pages)
			{
				page.SetControl(path.ToString(), value);
			}
		}

		public void ReloadFromPropertyBag(PropertyBag bag)
		{
			PropertyBag = bag;
			foreach (Dialog page in Pages)
			{
				if (page.HasInit)
				{
					page.LoadFromPropertyBag();
				}
			}
		}

		internal void EndEditing()
		{
			foreach (Dialog page in Pages)
			{
				page.EndEditing();
			}
		}

		/// <summary>A committed edit: an undoable operation, the value in the bag, then the editor.</summary>
		internal void Commit(string path, object value)
		{
			PropertyChange change = new PropertyChange();
			change.PropertyBag[path] = value;
			change.UndoPropertyBag[path] = PropertyBag.Get(path);
			Operation operation = new Operation();
			operation.Changes.Add(change);
			mEditor.OperationManager.UndoableOperations.Push(operation);
			PropertyBag[path] = value;
			mEditor.SetProperty(new PropertyPath(path, DialogPropertyPath.Delimiter), value);
		}
	}

	/// <summary>A property page: its controls are bound to "prop/Name" paths through their Tag.</summary>
	public class Dialog : UserControl
	{
		private readonly FlowLayoutPanel mPanel = new FlowLayoutPanel();
		private bool mLoading;
		internal PropertiesDialog Owner;

		public Dialog()
		{
			mPanel.Dock = DockStyle.Fill;
			mPanel.FlowDirection = FlowDirection.TopDown;
			mPanel.WrapContents = false;
			mPanel.AutoScroll = true;
			Controls.Add(mPanel);
		}

		public bool HasInit { get; private set; }

		/// <summary>Adds a control bound to prop/name, under its label; a committed edit reaches the editor.</summary>
		protected Control Bind(string name, string label, Control control)
		{
			if (label != null)
			{
				mPanel.Controls.Add(new Label { Text = label, AutoSize = true });
			}
			control.Tag = "prop/" + name;
			control.Width = 500;
			mPanel.Controls.Add(control);
			if (control is TextBox)
			{
				control.Leave += delegate { EndEditing(); };
			}
			else if (control is CheckBox)
			{
				((CheckBox)control).CheckedChanged += delegate { Commit(control, ((CheckBox)control).Checked); };
			}
			else if (control is CheckedListBox)
			{
				((CheckedListBox)control).ItemCheck += (sender, e) => Commit(control, CheckedUrls((CheckedListBox)control, e));
			}
			else if (control is ComboBox)
			{
				((ComboBox)control).SelectedIndexChanged += delegate { Commit(control, ((ComboBox)control).SelectedItem); };
			}
			return control;
		}

		private static UrlList CheckedUrls(CheckedListBox list, ItemCheckEventArgs e)
		{
			UrlList urls = new UrlList();
			for (int i = 0; i < list.Items.Count; i++)
			{
				if (i == e.Index ? e.NewValue == CheckState.Checked : list.GetItemChecked(i))
				{
					urls.Add((Url)list.Items[i]);
				}
			}
			return urls;
		}

		private void Commit(Control control, object value)
		{
			if (!mLoading)
			{
				Owner.Commit((string)control.Tag, value);
			}
		}

		/// <summary>Runs the page's title and labels through the string tables.</summary>
		public void InitLocalizedStrings()
		{
			Text = StringManager.Get(GetType(), 0, Text);
			foreach (Control control in mPanel.Controls)
			{
				if (control is Label)
				{
					control.Text = StringManager.Get(GetType(), 0, control.Text);
				}
			}
		}

		/// <summary>Commits each text box whose text differs from the bag.</summary>
		internal void EndEditing()
		{
			foreach (Control control in mPanel.Controls)
			{
				if (HasInit && control is TextBox && control.Text != Convert.ToString(Owner.PropertyBag.Get((string)control.Tag)))
				{
					Commit(control, control.Text);
				}
			}
		}

		public virtual void LoadFromPropertyBag()
		{
			foreach (Control control in mPanel.Controls)
			{
				if (control.Tag != null)
				{
					SetControl((string)control.Tag, Owner.PropertyBag.Get((string)control.Tag));
				}
			}
			HasInit = true;
		}

		internal void SetControl(string path, object value)
		{
			mLoading = true;
			foreach (Control control in mPanel.Controls)
			{
				if (path != (string)control.Tag)
				{
					continue;
				}
				if (control is CheckBox)
				{
					((CheckBox)control).Checked = value is bool && (bool)value;
				}
				else if (control is CheckedListBox)
				{
					CheckedListBox list = (CheckedListBox)control;
					for (int i = 0; i < list.Items.Count; i++)
					{
						list.SetItemChecked(i, value is UrlList && ((UrlList)value).Contains((Url)list.Items[i]));
					}
				}
				else if (control is ComboBox)
				{
					((ComboBox)control).SelectedItem = Convert.ToString(value);
				}
				else
				{
					control.Text = Convert.ToString(value);
				}
			}
			mLoading = false;
		}
	}
}
