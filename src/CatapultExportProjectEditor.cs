using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CatapultMdiEditorApi;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultProjectTemplateKit;
using TELTATRO.CatapultProjectUserInterfaceKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlConditionsUserInterfaceKit;

namespace CatapultExportProjectEditorKit
{
	/// <summary>
	/// <para>Displays the Export Project File editor.</para>
	/// <para>
	/// Most of the work is done through Dialog Editor library.
	/// Open is called and the file is parsed.
	/// For each property element, a PropertyControl is created, assigned and nested in a Dialog.
	/// this Dialog is placed in the EditorPane.
	/// </para>
	/// </summary>
	public class CatapultExportProjectEditor : PropertiesEditor, IProjectExport
	{
		/// <summary><c>CatapultExportProjectFile</c> instance.</summary>
		private CatapultExportProjectFile mExportFile;
		/// <summary><c>CatapultProject</c> instance.</summary>
		private CatapultProject mProject;

		
		/// <summary><c>ExportProjectSelectPage</c> instance.</summary>
		private ExportProjectSelectPage mSelectPage;
		/// <summary><c>ExportProjectConditionsPage</c> instance.</summary>
		private ExportProjectConditionsPage mConditionsPage;
		/// <summary><c>ExportProjectFileTagsPage</c> instance.</summary>
		private ExportProjectFileTagsPage mFileTagsPage;
		/// <summary><c>ExportProjectTargetOptionsPage</c> instance.</summary>
		private ExportProjectTargetOptionsPage mTargetPage;
		/// <summary><c>ExportProjectSelectContentFilesPage</c> instance.</summary>
		private ExportProjectSelectContentFilesPage mContentFilesPage;
		/// <summary><c>ExportProjectSelectProjectFilesPage</c> instance.</summary>
		private ExportProjectSelectProjectFilesPage mProjectFilesPage;
		/// <summary><c>ExportProjectSelectTemplatePage</c> instance.</summary>
		private ExportProjectSelectTemplatePage mTemplatePage;
		/// <summary><c>ExportProjectOptionsPage</c> instance.</summary>
		private ExportProjectOptionsPage mOptionsPage;
		

		/// <summary>
		/// Get the <c>CatapultExportProjectFile</c> instance.
		/// </summary>
		public CatapultExportProjectFile ExportFile
		{
			// Null until OnOpened runs, so every property accessor below depends on the editor
			// having been opened first.
			get { return mExportFile; }
		}

		/// <summary>
		/// Get or set the <c>CatapultProject</c> instance.
		/// </summary>
		public CatapultProject Project
		{
			get
			{
				return mProject;
			}
			// The setter discards the value, so the project stays the one given to the constructor
			// for the editor's whole life.
			set
			{
				// ignored - use constructor instead
			}
		}

		/// <summary>
		/// Get the <c>PropertiesEditor</c> Registry root.
		/// </summary>
		public override string RegistryRoot
		{
			get { return "CatapultExportProjectEditor"; }
		}

		/// <summary>
		/// Get the file type label in singular form for the generic MDI Child title bar.
		/// </summary>
		public override string TypeLabel
		{
			get { return LocalizedStrings.Get(13, "Export Project File Editor"); }
		}

		/// <summary>
		/// Constructor. Used by the Plugin object.
		/// </summary>
		public CatapultExportProjectEditor(CatapultProject project)
		{
			// Stored before OnOpened and LoadPagesForExportType run, because both hand this
			// project to the export file and to the pages they create.
			mProject = project;

			AutoSelectOnOpen = true;
			HideExtension = true;
			SmallTypeImage = LoadSmallImageForExtension(CatapultExportProjectFile.Extension);

			HelpSystemCSHID = "Export_Project_File_Editor";
		}

		/// <summary>
		/// Dispose of all resources owned by this object.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// Initialize after construction and Open. 
		/// Load property values, etc. until Dispose is called. 
		/// You should not call Init and Dispose explicitly. 
		/// </summary>
		public override void Init()
		{
			// Editor
			base.Init();                                                       // This calls LoadPropertyPages followed by LoadFromPropertyBag on the PropertiesDialog
		}

		/// <summary>
		/// Build the standard tool strip buttons.
		/// </summary>
		protected override void BuildStandardToolStripItems(ToolStrip strip)
		{
			base.BuildStandardToolStripItems(strip);
			Command.AddSeparatorTo(strip);
			new RunExportProjectFileCommand().AddTo(this, strip);
		}

		/// <summary>
		/// All commands are routed to this method via the Document, the MDI ChildFrame and the MainFrame.
		/// </summary>
		public override bool OnCommand(CommandContext cc)
		{
			if (cc.Command is RunExportProjectFileCommand)
			{
				// Only during command update with this editor as first responder does the current
				// file location become the command argument. Both paths return false, so the base
				// handler never sees this command.
				if (cc.InUpdate && cc.Command.Router.FirstResponder == this)
				{
					// Avoid calling parent class because it will set Enable
					cc.Argument = CurrentUrl;
					return false;
				}
				return false;
			}
			else
			{
				return base.OnCommand(cc);                                      // default handler
			}
		}
		
		/// <summary>
		/// Get the property value. 
		/// Call the base method if the property is not dealt with here.
		/// </summary>
		/// <param name="path">The property path.</param>
		/// <param name="defValue">A default value that is returned if the property is not found.</param>
		public override object TryGetProperty(PropertyPath path, object defValue)
		{
			// Missing segments come back from TryGetAt and simply match no branch below, so such a
			// path falls through to the base method.
			string rootName = path.TryGetAt(0);
			string propName = path.TryGetAt(1);

			if (rootName == "prop" || rootName == "attribute")
			{
				if (propName == "DestinationType")
				{
					return ExportFile.DestinationType;
				}
				else if (propName == "SourceProjectPath")
				{
					return ExportFile.SourceProjectPath;
				}
				else if (propName == "DestinationName")
				{
					return ExportFile.DestinationName;
				}
				else if (propName == "DestinationPath")
				{
					return ExportFile.DestinationPath;
				}
				else if (propName == "TargetPath")
				{
					return ExportFile.TargetPath;
				}
				else if (propName == "TargetConvertVariables")
				{
					return ExportFile.TargetConvertVariables;
				}
				else if (propName == "TargetConvertSnippets")
				{
					return ExportFile.TargetConvertSnippets;
				}
				else if (propName == "ConditionTagExpression")
				{
					return ExportFile.ConditionTagExpression;
				}
				else if (propName == "FileTagExpression")
				{
					return ExportFile.FileTagExpression;
				}
				else if (propName == "ContentFiles")
				{
					return ExportFile.SelectedContentFiles;
				}
				else if (propName == "ProjectFiles")
				{
					return ExportFile.SelectedProjectFiles;
				}
				else if (propName == "Name")
				{
					return ExportFile.TemplateName;
				}
				else if (propName == "Folder")
				{
					return ExportFile.TemplateFolder;
				}
				else if (propName == "ExportType")
				{
					return ExportFile.ExportType;
				}
				else if (propName == "SaveOptions")
				{
					// SaveOptions is only a control holder, so it always reads as false and is
					// never stored in the export file.
					return false;
				}
			}
			
			/// Continue with the base method
			return base.TryGetProperty(path, defValue);
		}

		/// <summary>
		/// Get a default property value when not otherwise found.
		/// </summary>
		public override object GetDefaultValue(PropertyPath path, object defValue)
		{
			// This mirrors TryGetProperty branch for branch, so the "default" is the export file's
			// current value. A property added to one method must be added to the other as well.
			string rootName = path.TryGetAt(0);
			string propName = path.TryGetAt(1);

			if (rootName == "prop" || rootName == "attribute")
			{
				if (propName == "DestinationType")
				{
					return ExportFile.DestinationType;
				}
				else if (propName == "SourceProjectPath")
				{
					return ExportFile.SourceProjectPath;
				}
				else if (propName == "DestinationName")
				{
					return ExportFile.DestinationName;
				}
				else if (propName == "DestinationPath")
				{
					return ExportFile.DestinationPath;
				}
				else if (propName == "TargetPath")
				{
					return ExportFile.TargetPath;
				}
				else if (propName == "TargetConvertVariables")
				{
					return ExportFile.TargetConvertVariables;
				}
				else if (propName == "TargetConvertSnippets")
				{
					return ExportFile.TargetConvertSnippets;
				}
				else if (propName == "ConditionTagExpression")
				{
					return ExportFile.ConditionTagExpression;
				}
				else if (propName == "FileTagExpression")
				{
					return ExportFile.FileTagExpression;
				}
				else if (propName == "ContentFiles")
				{
					return ExportFile.SelectedContentFiles;
				}
				else if (propName == "ProjectFiles")
				{
					return ExportFile.SelectedProjectFiles;
				}
				else if (propName == "Name")
				{
					return ExportFile.TemplateName;
				}
				else if (propName == "Folder")
				{
					return ExportFile.TemplateFolder;
				}
				else if (propName == "ExportType")
				{
					return ExportFile.ExportType;
				}
				else if (propName == "SaveOptions")
				{
					return false;
				}
			}

			/// Continue with the base method
			return base.GetDefaultValue(path, defValue);
		}

		/// <summary>
		/// Set the property value. 
		/// </summary>
		/// <param name="path">The property path.</param>
		/// <param name="value">The value to set.</param>
		public override void SetProperty(PropertyPath path, object value)
		{
			string rootName = path.TryGetAt(0);
			string propName = path.TryGetAt(1);

			if (rootName == "prop" || rootName == "attribute")
			{
				// It stays false for DestinationType and ExportType, which update their control
				// directly and then fall through to the base setter and the page reload below.
				bool bControlHandled = false;

				if (propName == "DestinationType")
				{
					// ToString throws on a null value here and in the ExportType branch, unlike
					// the "as string" branches.
					ExportFile.DestinationType = value.ToString();
					PropertiesDialog.SetControl(path, value);
				}
				else if (propName == "SourceProjectPath")
				{
					ExportFile.SourceProjectPath = value as string;
					bControlHandled = true;
				}
				else if (propName == "DestinationName")
				{
					ExportFile.DestinationName = value as string;
					bControlHandled = true;
				}
				else if (propName == "DestinationPath")
				{
					ExportFile.DestinationPath = value as string;
					bControlHandled = true;
				}
				else if (propName == "TargetPath")
				{
					// The target path may come in as a Url or as a string and is always stored as
					// a file system path. Any other type is stored as null.
					ExportFile.TargetPath = value is Url ? ((Url)value).ToFileSystemPath() : value as string;
					bControlHandled = true;
				}
				else if (propName == "TargetConvertVariables")
				{
					// This is an unboxing cast, so a null or non-bool value throws.
					ExportFile.TargetConvertVariables = (bool)value;
					bControlHandled = true;
				}
				else if (propName == "TargetConvertSnippets")
				{
					ExportFile.TargetConvertSnippets = (bool)value;
					bControlHandled = true;
				}
				else if (propName == "ConditionTagExpression")
				{
					ExportFile.ConditionTagExpression = value as string;
					bControlHandled = true;
				}
				else if (propName == "FileTagExpression")
				{
					ExportFile.FileTagExpression = value as string;
					bControlHandled = true;
				}
				else if (propName == "ContentFiles")
				{
					ExportFile.SelectedContentFiles = value as UrlList;
					bControlHandled = true;
				}
				else if (propName == "ProjectFiles")
				{
					ExportFile.SelectedProjectFiles = value as UrlList;
					bControlHandled = true;
				}
				else if (propName == "Name")
				{
					ExportFile.TemplateName = value as string;
					bControlHandled = true;
				}
				else if (propName == "Folder")
				{
					// The template folder may come in as a TemplateFolder, a Url or a string, and
					// is stored as a file system path in each case.
					if (value is TemplateFolder)
					{
						ExportFile.TemplateFolder = (value as TemplateFolder).Url.ToFileSystemPath();
					}
					else if (value is Url)
					{
						ExportFile.TemplateFolder = (value as Url).ToFileSystemPath();
					}
					else
					{
						ExportFile.TemplateFolder = value as string;
					}
					bControlHandled = true;
				}
				else if (propName == "ExportType")
				{
					ExportFile.ExportType = value.ToString();
					PropertiesDialog.SetControl(path, value);
				}
				else if (propName == "Description")
				{
					// Description is written but not read back by TryGetProperty or
					// GetDefaultValue, so those fall through to the base methods.
					ExportFile.TemplateDescription = value as string;
					bControlHandled = true;
				}
				else if (propName == "SaveOptions")
				{
					//ignore - this is a control holder only
					return;
				}
                // Handled properties return here without calling the base setter.
                if (bControlHandled)                                            // Set Control values
				{
					PropertiesDialog.SetControl(path, value);
					return;
				}
			}
			
			/// Continue with the base method.
			base.SetProperty(path, value);

			// Only the "prop" root triggers a reload. A change through the "attribute" root
			// updates the export file but keeps the current page set.
			if (rootName == "prop")
			{
				if (propName == "DestinationType" || propName == "ExportType")
				{
					// Changing either kind alters which pages apply, so the page list is rebuilt
					// from the new values.
					Reload();
				}
			}
		}

		/// <summary>
		/// Load the pages.
		/// </summary>
		private List<Dialog> LoadPagesForExportType(ExportProjectType exportProjectType, ExportOutputType exportType)
		{
			// Pages are created lazily and cached in their fields. On later calls they are reused,
			// so their state carries across reloads until LoadPropertyPages disposes them.
			List<Dialog> pages = new List<Dialog>();

			if (mSelectPage == null)
			{
				mSelectPage = new ExportProjectSelectPage();
				mSelectPage.InitLocalizedStrings();
				mSelectPage.Text = LocalizedStrings.Get(14, "General");
				mSelectPage.ShowSaveOption = false;
			}
			pages.Add(mSelectPage);
			
			// The options page is left out when exporting all apart from the selection, and also
			// for file system output with unit test.
			if (exportProjectType != ExportProjectType.AllApartFromSelection && exportType != ExportOutputType.FileSystemWithUnitTest)
			{
				if (mOptionsPage == null)
				{
					mOptionsPage = new ExportProjectOptionsPage();
				}
				pages.Add(mOptionsPage);
			}
			// ExportProjectConditionsPage
			if (exportProjectType == ExportProjectType.BasedOnConditionTags)
			{
				if (mConditionsPage == null)
				{
					mConditionsPage = new ExportProjectConditionsPage();
					mConditionsPage.Provider = Project;
				}
				// This runs on every call, not only when the page is first created, so a reused
				// page is reconfigured each time.
				mConditionsPage.ConfigureForTarget(false, false);
				pages.Add(mConditionsPage);
			}
			else if (exportProjectType == ExportProjectType.BasedOnFileTags)
			{
				if (mFileTagsPage == null)
				{
					mFileTagsPage = new ExportProjectFileTagsPage();
					mFileTagsPage.Provider = Project;
				}
				mFileTagsPage.ConfigureUI(false);
				pages.Add(mFileTagsPage);
			}
			else if (exportProjectType == ExportProjectType.ManualSelect)
			{
				if (mContentFilesPage == null)
				{
					mContentFilesPage = new ExportProjectSelectContentFilesPage(Project);
					mContentFilesPage.InitLocalizedStrings();
					mContentFilesPage.Text = LocalizedStrings.Get(15, "Content Files");
				}
				if (mProjectFilesPage == null)
				{
					mProjectFilesPage = new ExportProjectSelectProjectFilesPage(Project);
					mProjectFilesPage.InitLocalizedStrings();
					mProjectFilesPage.Text = LocalizedStrings.Get(16, "Project Files");
				}
				pages.Add(mContentFilesPage);
				pages.Add(mProjectFilesPage);
			}
			else if (exportProjectType == ExportProjectType.AllApartFromSelection && exportType != ExportOutputType.FileSystemWithUnitTest)
			{
				if (mTargetPage == null)
				{
					mTargetPage = new ExportProjectTargetOptionsPage();
				}
				pages.Add(mTargetPage);
			}

			// The template page is added for Catapult project output whatever the export kind, and
			// it comes last in the page order.
			if (exportType == ExportOutputType.CatapultProject)
			{
				if (mTemplatePage == null)
				{
					mTemplatePage = new ExportProjectSelectTemplatePage(Project);
				}
				pages.Add(mTemplatePage);
			}

			return pages;
		}

		/// <summary>
		/// Load all page classes which are passed via calls to AddPage.
		/// </summary>
		protected override void LoadPropertyPages()
		{
			// Clear pages and dispose
			if (mSelectPage != null)
			{
				// Every cached page is disposed and cleared first, so LoadPagesForExportType
				// builds fresh instances instead of reusing pages from an earlier load.
				mSelectPage.Dispose();
				mSelectPage = null;
			}
			if (mConditionsPage != null)
			{
				mConditionsPage.Dispose();
				mConditionsPage = null;
			}
			if (mFileTagsPage != null)
			{
				mFileTagsPage.Dispose();
				mFileTagsPage = null;
			}
			if (mTargetPage != null)
			{
				mTargetPage.Dispose();
				mTargetPage = null;
			}			
			if (mContentFilesPage != null)
			{
				mContentFilesPage.Dispose();
				mContentFilesPage = null;
			}
			if (mProjectFilesPage != null)
			{
				mProjectFilesPage.Dispose();
				mProjectFilesPage = null;
			}
			if (mTemplatePage != null)
			{
				mTemplatePage.Dispose();
				mTemplatePage = null;
			}
			if (mOptionsPage != null)
			{
				mOptionsPage.Dispose();
				mOptionsPage = null;
			}

			StartupPage = "ExportProjectSelectPage";

			ExportProjectType exportProjectType;
			ExportOutputType exportType;

			// The TryParse results are ignored, so an empty or unknown value leaves the enum at
			// its default (zero) member and loads that page set.
			Enum.TryParse(ExportFile.DestinationType, out exportProjectType);
			Enum.TryParse(ExportFile.ExportType, out exportType);
			foreach (Dialog dialog in LoadPagesForExportType(exportProjectType, exportType))
			{
				PropertiesDialog.AddPage(dialog, null);
			}

		}


		/// <summary>
		/// Read from disc, for example.
		/// </summary>
		protected override void OnOpened()
		{
			// A new export file object is created on each open and must be attached to the
			// document before base.OnOpened parses into the property bag.
			mExportFile = new CatapultExportProjectFile(Project);
			mExportFile.Document = Document;

			// Parse file and load into native property bag - including property value name/value pairs.
			base.OnOpened();
		}

		/// <summary>
		/// This is called after a ExportOutput property has been changed
		/// to reload pages.
		/// </summary>
		public void Reload()
		{
			ExportProjectType exportProjectType;
			ExportOutputType exportType;
			Enum.TryParse(ExportFile.DestinationType, out exportProjectType);
			Enum.TryParse(ExportFile.ExportType, out exportType);

			List<Dialog> pages = LoadPagesForExportType(exportProjectType, exportType);
			// The property bag is cleared after the pages are replaced, so only pages that are
			// already initialised reload their values.
			PropertiesDialog.SetPages(pages);
			PropertiesDialog.PropertyBag.Clear();
			foreach (Dialog page in pages)
			{
				if (page.HasInit)
				{
					page.LoadFromPropertyBag();
				}
			}
		}

		/// <summary>
		/// Called when a file is renamed outside.
		/// </summary>
		/// <param name="e"></param>
		public override void OnFileRenamedOutside(RenamedEventArgs e)
		{
			base.OnFileRenamedOutside(e);
			// Links are renamed first. A full reload from the bag then follows only if the old
			// path is itself an export project file.
			UrlList from = new UrlList(e.OldFullPath);
			UrlList to = new UrlList(e.FullPath);
			RenameLinks(from, to);
			
			if (from.FindFilesWithExtensionIn(CatapultExportProjectFile.ExtensionList) != null)
			{
				PropertiesDialog.ReloadFromPropertyBag(PropertiesDialog.PropertyBag);
			}
		}

		/// <summary>
		/// Called when a file is renamed.
		/// </summary>
		public override void OnMainThreadFileSetEvent(FileSetEventArgs e)
		{
			base.OnMainThreadFileSetEvent(e);
			// For a rename, RenameLinks does its own reload. For any other action, a reload
			// happens only when one of the source files is an export project file.
			if (e.Action == FileSetAction.Rename)
			{
				RenameLinks(e.Sources, e.Targets);
			}
			else
			{
				if (e.Sources.FindFilesWithExtensionIn(CatapultExportProjectFile.ExtensionList) != null)
				{
					PropertiesDialog.ReloadFromPropertyBag(PropertiesDialog.PropertyBag);
				}
			}
		}

		/// <summary>
		/// Rename Links e.g. in apply operation after a FileSetEventArgs.Action == Rename event,
		/// or in OnFileRenamedOutside.
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		protected int RenameLinks(UrlList from, UrlList to)
		{
			int changes = 0;

			// Pending control edits are ended before links are rewritten, so an in-progress edit
			// is not lost or applied over the renamed values.
			this.EndEditing();

			// Rewriting both undo and redo stacks keeps later undo and redo pointing at the new
			// locations, not the old ones.
			changes =
				mExportFile.RenameLinks(from, to)	// export output - depends on ExportType [template, filesystem, documentation, zip...]
				+ RenameOperationLinks(from, to, OperationManager.UndoableOperations, ExportFile)				// operations
				+ RenameOperationLinks(from, to, OperationManager.RedoableOperations, ExportFile)				// operations
				+ mExportFile.RenameLinksInBag(PropertiesDialog.PropertyBag, from, to);	// property bag (e.g. filename has been renamed outside - reload from disk)

			// The file's current write time is recorded so that the write just made is not taken
			// as an outside change, which would trigger another reload.
			OpenTime = CurrentUrl.TryGetLastWriteTime(false);// avoid another reload;
			if (changes > 0)
			{
				// When anything changed, a fresh lazy bag replaces the old one so that values are
				// read again from the updated export file.
				PropertiesDialog.PropertyBag = new LazyPropertyBag(this, DialogPropertyPath.Delimiter);
			}
			PropertiesDialog.ReloadFromPropertyBag (PropertiesDialog.PropertyBag);

			return changes;
		}

		/// <summary>
		/// Check if the export project file is from, and update it to use to.
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		/// <param name="operations"></param>
		/// <param name="exportProjectFile"></param>
		private int RenameOperationLinks(UrlList from, UrlList to, Stack<Operation> operations, CatapultExportProjectFile exportProjectFile)
		{
			int changes = 0;
			foreach (Operation operation in operations)
			{
				foreach (Change change in operation.Changes)
				{
					if (change is PropertyChange)
					{
						// Both the forward and the undo bag of each change are rewritten, so links
						// stay current in either direction. Changes that are not property changes
						// are left as they are.
						PropertyChange propertyChange = change as PropertyChange;

						changes +=
							exportProjectFile.RenameLinksInBag(propertyChange.PropertyBag, from, to)
							+ exportProjectFile.RenameLinksInBag(propertyChange.UndoPropertyBag, from, to);
					}
				}
			}
			return changes;
		}



	}
}
