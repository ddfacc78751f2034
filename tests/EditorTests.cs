/*
 * Drives the export project editor through its controls, as the example host does. Each test
 * writes a small project into a fresh temp folder: two content files, one project file and a
 * .catexp whose root element carries the given attributes. It then opens the editor on that file
 * and shows it in a form. Helpers read back the tab titles, the control bound to a "prop/" path,
 * the tool strip items and the attributes saved on disk. The tests cover which pages each
 * destination and export type shows, typed reads and writes, undoable edits and saving, Run
 * routing, and how rename and delete events reach the file, the bag, the undo history and the
 * pages.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CatapultExportProjectEditorKit;
using TELTATRO.AppKit;
using TELTATRO.CatapultMdiEditorApi;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultProjectTemplateKit;
using TELTATRO.CoreKit;
using Xunit;

// The editor is opened and shown in a form as the example host does; one class, so one UI thread at a time.
public class EditorTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own random folder, which
	/// Dispose removes.
	/// </summary>
	private readonly string mFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
	private readonly Form mForm = new Form();
	private CatapultExportProjectEditor mEditor;

	public void Dispose()
	{
		mForm.Dispose();
		// The recursive delete throws if the folder was never made, so every test must call Open,
		// which creates it.
		Directory.Delete(mFolder, true);
	}

	private string InFolder(string name)
	{
		return Path.Combine(mFolder, name);
	}

	/// <summary>
	/// The attributes are pasted raw into the root element, so they must be valid XML attribute
	/// text in single quotes. The content list then holds A.htm at index 0 and B.htm at index 1,
	/// which later tests check by index.
	/// </summary>
	private void Open(string attributes)
	{
		// CreateDirectory also creates mFolder itself, as the parent of Content.
		Directory.CreateDirectory(InFolder("Content"));
		Directory.CreateDirectory(InFolder("Project"));
		File.WriteAllText(InFolder("Content/A.htm"), "");
		File.WriteAllText(InFolder("Content/B.htm"), "");
		File.WriteAllText(InFolder("Project/Main.fltoc"), "");
		File.WriteAllText(InFolder("Test.catexp"), "<CatapultExportProject " + attributes + " />");
		mEditor = new CatapultExportProjectEditor(new CatapultProject(mFolder));
		mEditor.Dock = DockStyle.Fill;
		mEditor.Open(new Url(InFolder("Test.catexp")));
		mForm.Controls.Add(mEditor);
		mForm.Show();
	}

	private TabControl Tabs
	{
		// Relies on the tab control being the first child of the editor's PropertiesDialog.
		get { return (TabControl)mEditor.PropertiesDialog.Controls[0]; }
	}

	private string Titles
	{
		// Tab titles joined with commas, in tab order, for example "General,Options,Content
		// Files,Project Files,Template".
		get { return string.Join(",", Tabs.TabPages.Cast<TabPage>().Select(tab => tab.Text)); }
	}

	private Control Bound(string name)
	{
		return Find(mEditor, "prop/" + name);
	}

	/// <summary>
	/// Depth-first search in child order that returns the first control whose Tag equals the
	/// string, or null. A null Tag never matches, so its children are searched instead. A page that
	/// has been removed from the tabs is no longer reachable, so its controls come back null.
	/// </summary>
	private static Control Find(Control parent, string tag)
	{
		foreach (Control control in parent.Controls)
		{
			Control found = tag.Equals(control.Tag) ? control : Find(control, tag);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	private ToolStripItemCollection ToolStripItems
	{
		// Single throws unless the editor has exactly one tool strip among its direct children.
		get { return mEditor.Controls.OfType<ToolStrip>().Single().Items; }
	}

	private static PropertyPath Property(string path)
	{
		return new PropertyPath(path, DialogPropertyPath.Delimiter);
	}

	/// <summary>
	/// Loads a fresh document from disk rather than the editor's, so it proves Save wrote the
	/// value. A missing attribute gives an empty string.
	/// </summary>
	private string Saved(string path, string name)
	{
		XmlDocument document = new XmlDocument();
		document.Load(path);
		return document.DocumentElement.GetAttribute(name);
	}

	[Fact]
	public void OpeningShowsThePageSetOfTheFileKindsWithGeneralFirst()
	{
		Open("DestinationType='ManualSelect' ExportType='CatapultProject' DestinationName='Out'");

		Assert.Equal("General,Options,Content Files,Project Files,Template", Titles);
		Assert.Equal(0, Tabs.SelectedIndex);
		Assert.Equal("ManualSelect", ((ComboBox)Bound("DestinationType")).SelectedItem);
		// The Options page's text box is read only after its tab has been selected.
		Tabs.SelectedIndex = 1;
		Assert.Equal("Out", Bound("DestinationName").Text);
	}

	/// <summary>
	/// Each row gives the exact page list for one destination and export type pair. The last row
	/// shows that an unknown destination and an empty export type fall back to the same set as
	/// ManualSelect with CatapultProject.
	/// </summary>
	[Theory]
	[InlineData("AllApartFromSelection", "FileSystemWithUnitTest", "General")]
	[InlineData("AllApartFromSelection", "CatapultProject", "General,Target,Template")]
	[InlineData("BasedOnFileTags", "CatapultProject", "General,Options,File Tags,Template")]
	[InlineData("BasedOnConditionTags", "FileSystemWithUnitTest", "General,Conditions")]
	[InlineData("Unknown", "", "General,Options,Content Files,Project Files,Template")]
	public void EachExportKindChoosesItsPages(string destinationType, string exportType, string titles)
	{
		Open("DestinationType='" + destinationType + "' ExportType='" + exportType + "'");

		Assert.Equal(titles, Titles);
	}

	[Fact]
	public void ReadingAnswersEachSettingFromTheFile()
	{
		string a = InFolder("Content/A.htm"), b = InFolder("Content/B.htm");
		Open("DestinationName='Out' TargetConvertVariables='true' ContentFiles='" + a + ";" + b + "' Folder='/t' Description='About'");

		// Values come back typed: "true" becomes the bool true, an absent TargetConvertSnippets or
		// SaveOptions gives false, and ContentFiles becomes a UrlList split at ';'. An
		// "attribute/" path reads the same value as a "prop/" path, and an unknown name returns
		// the default it was given.
		Assert.Equal("Out", mEditor.TryGetProperty(Property("prop/DestinationName"), null));
		Assert.Equal(true, mEditor.TryGetProperty(Property("attribute/TargetConvertVariables"), null));
		Assert.Equal(false, mEditor.TryGetProperty(Property("prop/TargetConvertSnippets"), null));
		// xUnit compares the two lists element by element with Url.Equals, that is, by full path.
		Assert.Equal(new UrlList(a, b), (UrlList)mEditor.TryGetProperty(Property("prop/ContentFiles"), null));
		Assert.Equal("/t", mEditor.GetDefaultValue(Property("prop/Folder"), null));
		Assert.Equal(false, mEditor.TryGetProperty(Property("prop/SaveOptions"), null));
		Assert.Equal("About", mEditor.TryGetProperty(Property("prop/Description"), null));
		Assert.Equal("given", mEditor.TryGetProperty(Property("prop/Other"), "given"));
	}

	[Fact]
	public void EditsGoThroughUndoableOperationsAndSaveWritesTheFile()
	{
		Open("DestinationType='ManualSelect' ExportType='CatapultProject' DestinationName='Out'");
		Tabs.SelectedIndex = 1;
		Bound("DestinationName").Text = "New";
		mEditor.EndEditing();
		// The Content Files tab is shown first so that its list holds the files to check.
		Tabs.SelectedIndex = 2;
		((CheckedListBox)Bound("ContentFiles")).SetItemChecked(0, true);
		((CheckedListBox)Bound("ContentFiles")).SetItemChecked(1, true);
		// These go straight to SetProperty with a bool, a Url and a TemplateFolder, and push no
		// operation. The saved attributes below show each one written as text: "true" and the two
		// full paths.
		mEditor.SetProperty(Property("prop/TargetConvertVariables"), true);
		mEditor.SetProperty(Property("prop/TargetPath"), new Url(InFolder("target")));
		mEditor.SetProperty(Property("prop/Folder"), new TemplateFolder(new Url(InFolder("template"))));
		ToolStripItems[0].PerformClick();

		// A Stack enumerates from its top, so Last gives the earliest push: the DestinationName
		// edit committed by EndEditing.
		PropertyChange change = (PropertyChange)mEditor.OperationManager.UndoableOperations.Last().Changes.Single();
		Assert.Equal("New", change.PropertyBag["prop/DestinationName"]);
		Assert.Equal("Out", change.UndoPropertyBag["prop/DestinationName"]);
		// Three operations: the text edit plus one for each of the two item checks.
		Assert.Equal(3, mEditor.OperationManager.UndoableOperations.Count);
		string file = InFolder("Test.catexp");
		Assert.Equal("New", Saved(file, "DestinationName"));
		Assert.Equal(InFolder("Content/A.htm") + ";" + InFolder("Content/B.htm"), Saved(file, "ContentFiles"));
		Assert.Equal("true", Saved(file, "TargetConvertVariables"));
		Assert.Equal(InFolder("target"), Saved(file, "TargetPath"));
		Assert.Equal(InFolder("template"), Saved(file, "Folder"));
	}

	[Fact]
	public void SwitchingTheKindThroughPropChangesThePagesAndThroughAttributeKeepsThem()
	{
		Open("DestinationType='ManualSelect' ExportType='CatapultProject'");

		((ComboBox)Bound("DestinationType")).SelectedItem = "BasedOnConditionTags";
		Assert.Equal("General,Options,Conditions,Template", Titles);
		((ComboBox)Bound("ExportType")).SelectedItem = "FileSystemWithUnitTest";
		Assert.Equal("General,Conditions", Titles);

		// Writing through the "attribute/" path stores the enum's name in the file but leaves the
		// pages as they were.
		mEditor.SetProperty(Property("attribute/DestinationType"), ExportProjectType.ManualSelect);
		Assert.Equal("ManualSelect", mEditor.ExportFile.DestinationType);
		Assert.Equal("General,Conditions", Titles);
	}

	/// <summary>
	/// A command whose Run does nothing, used to check that the editor gives no argument to
	/// commands other than Run.
	/// </summary>
	private class OtherCommand : Command
	{
		public OtherCommand() : base("Other")
		{
		}

		protected override void Run(object argument)
		{
		}
	}

	[Fact]
	public void RunOnTheToolStripRunsTheOpenFile()
	{
		Open("DestinationType='ManualSelect' ExportType='CatapultProject'");
		Assert.IsType<ToolStripSeparator>(ToolStripItems[1]);
		Assert.Equal("Run Export Project File", ToolStripItems[2].Text);

		RunExportProjectFileCommand run = new RunExportProjectFileCommand();
		CommandContext update = new CommandContext(run, true);
		// Before AddTo makes the editor this command's first responder, the update leaves Argument
		// null. Afterwards the update phase sets it to the open file's Url, while the run phase
		// and other commands get none. OnCommand returns false in every case shown.
		Assert.False(mEditor.OnCommand(update));
		Assert.Null(update.Argument);
		run.AddTo(mEditor, new ToolStrip());
		update = new CommandContext(run, true);
		Assert.False(mEditor.OnCommand(update));
		Assert.Equal(mEditor.CurrentUrl, update.Argument);
		CommandContext notUpdate = new CommandContext(run, false);
		Assert.False(mEditor.OnCommand(notUpdate));
		Assert.Null(notUpdate.Argument);
		OtherCommand other = new OtherCommand();
		other.AddTo(mEditor, new ToolStrip());
		CommandContext otherUpdate = new CommandContext(other, true);
		Assert.False(mEditor.OnCommand(otherUpdate));
		Assert.Null(otherUpdate.Argument);

		StringWriter output = new StringWriter();
		TextWriter standardOutput = Console.Out;
		// Standard output is captured so the printed file and project folder can be checked, and
		// restored before the assertion.
		Console.SetOut(output);
		ToolStripItems[2].PerformClick();
		Console.SetOut(standardOutput);
		Assert.Contains(InFolder("Test.catexp") + " of project " + mFolder, output.ToString());
	}

	[Fact]
	public void ARenameReachesTheFileTheBagAndTheUndoOperation()
	{
		string a = InFolder("Content/A.htm"), renamed = InFolder("Content/A2.htm");
		Open("DestinationType='ManualSelect' ExportType='CatapultProject' ContentFiles='" + a + "'");
		Tabs.SelectedIndex = 2;
		((CheckedListBox)Bound("ContentFiles")).SetItemChecked(1, true);
		// The file is moved on disk too, so the reloaded content list shows A2.htm, which sorts
		// before B.htm.
		File.Move(a, renamed);

		mEditor.OnMainThreadFileSetEvent(new FileSetEventArgs(FileSetAction.Rename, new UrlList(a), new UrlList(renamed)));

		Assert.Equal(new UrlList(renamed, InFolder("Content/B.htm")), mEditor.ExportFile.SelectedContentFiles);
		Assert.Contains(new Url(renamed), (UrlList)mEditor.PropertiesDialog.PropertyBag.Get("prop/ContentFiles"));
		// Peek gives the latest operation. The rename rewrites both its new and its old values, so
		// undoing would not bring back the stale path.
		PropertyChange change = (PropertyChange)mEditor.OperationManager.UndoableOperations.Peek().Changes[0];
		Assert.Contains(new Url(renamed), (UrlList)change.PropertyBag["prop/ContentFiles"]);
		Assert.Contains(new Url(renamed), (UrlList)change.UndoPropertyBag["prop/ContentFiles"]);
		Assert.Equal(new[] { renamed, InFolder("Content/B.htm") }, ((CheckedListBox)Bound("ContentFiles")).CheckedItems.Cast<Url>().Select(url => url.ToString()));
	}

	[Fact]
	public void FolderRenamesMoveTheLinksUnderThemAndOtherActionsReloadOnlyForAnExportFile()
	{
		string a = InFolder("Content/A.htm"), b = InFolder("Content/B.htm");
		Open("DestinationType='ManualSelect' ExportType='CatapultProject' ContentFiles='" + a + ";" + b + "' DestinationName='Out'");
		Tabs.SelectedIndex = 1;

		mEditor.OnMainThreadFileSetEvent(new FileSetEventArgs(FileSetAction.Rename, new UrlList(InFolder("Content")), new UrlList(InFolder("Moved"))));
		// Each link under the renamed folder keeps its tail: Content/A.htm becomes Moved/A.htm.
		Assert.Equal(new UrlList(InFolder("Moved/A.htm"), InFolder("Moved/B.htm")), mEditor.ExportFile.SelectedContentFiles);

		// Written straight into the bag, so the text box keeps showing "Out" until a reload.
		mEditor.PropertiesDialog.PropertyBag["prop/DestinationName"] = "Changed";
		// A delete of a content file does not reload the pages; a delete of another .catexp does,
		// and the text box then shows the bag's "Changed".
		mEditor.OnMainThreadFileSetEvent(new FileSetEventArgs(FileSetAction.Delete, new UrlList(a), null));
		Assert.Equal("Out", Bound("DestinationName").Text);
		mEditor.OnMainThreadFileSetEvent(new FileSetEventArgs(FileSetAction.Delete, new UrlList(InFolder("Other.catexp")), null));
		Assert.Equal("Changed", Bound("DestinationName").Text);

		File.Move(InFolder("Test.catexp"), InFolder("New.catexp"));
		// RenamedEventArgs takes the folder, the new name and the old name, so OldFullPath is the
		// open file and FullPath is New.catexp.
		mEditor.OnFileRenamedOutside(new RenamedEventArgs(WatcherChangeTypes.Renamed, mFolder, "New.catexp", "Test.catexp"));
		ToolStripItems[0].PerformClick();
		// Save writes to the new path. "Changed" was only put in the bag and shown, never
		// committed to the document, so the file still holds "Out".
		Assert.Equal("Out", Saved(InFolder("New.catexp"), "DestinationName"));
	}
}
