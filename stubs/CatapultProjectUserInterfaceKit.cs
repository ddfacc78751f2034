// Stand-in for the maker's TELTATRO.CatapultProjectUserInterfaceKit library (the export project
// pages), which no registry serves. Plain controls bound to the editor's prop/ paths.
using System;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectUserInterfaceKit
{
	public class ExportProjectSelectPage : Dialog
	{
		private readonly Control mSaveOptions;

		public ExportProjectSelectPage()
		{
			Bind("SourceProjectPath", "Source project", new TextBox());
			Bind("DestinationType", "Destination type", NameList(typeof(ExportProjectType)));
			Bind("ExportType", "Export type", NameList(typeof(ExportOutputType)));
			mSaveOptions = Bind("SaveOptions", null, new CheckBox { Text = "Save options", Visible = false });
		}

		public bool ShowSaveOption
		{
			set { mSaveOptions.Visible = value; }
		}

		private static ComboBox NameList(Type enumType)
		{
			ComboBox list = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
			list.Items.AddRange(Enum.GetNames(enumType));
			return list;
		}
	}

	public class ExportProjectOptionsPage : Dialog
	{
		public ExportProjectOptionsPage()
		{
			Text = "Options";
			Bind("DestinationName", "Destination name", new TextBox());
			Bind("DestinationPath", "Destination folder", new TextBox());
		}
	}

	public class ExportProjectFileTagsPage : Dialog
	{
		public ExportProjectFileTagsPage()
		{
			Text = "File Tags";
			Bind("FileTagExpression", "File tag expression", new TextBox());
		}

		/// <summary>The project that offers the file tags.</summary>
		public CatapultProject Provider { get; set; }

		/// <summary>The maker's page lays itself out for the caller; this stand-in has one layout.</summary>
		public void ConfigureUI(bool showTarget)
		{
		}
	}

	/// <summary>A checked list of the project's files as they are when loaded, bound to prop/name as a UrlList.</summary>
	public class ExportProjectSelectFilesPage : Dialog
	{
		private readonly CheckedListBox mList = new CheckedListBox { CheckOnClick = true, Height = 300 };
		private readonly Func<UrlList> mFiles;

		protected ExportProjectSelectFilesPage(string name, Func<UrlList> files)
		{
			mFiles = files;
			Bind(name, null, mList);
		}

		public override void LoadFromPropertyBag()
		{
			mList.Items.Clear();
			mList.Items.AddRange(mFiles().ToArray());
			base.LoadFromPropertyBag();
		}
	}

	public class ExportProjectSelectContentFilesPage : ExportProjectSelectFilesPage
	{
		public ExportProjectSelectContentFilesPage(CatapultProject project) : base("ContentFiles", () => project.ContentFiles)
		{
		}
	}

	public class ExportProjectSelectProjectFilesPage : ExportProjectSelectFilesPage
	{
		public ExportProjectSelectProjectFilesPage(CatapultProject project) : base("ProjectFiles", () => project.ProjectFiles)
		{
		}
	}

	public class ExportProjectTargetOptionsPage : Dialog
	{
		public ExportProjectTargetOptionsPage()
		{
			Text = "Target";
			Bind("TargetPath", "Target folder", new TextBox());
			Bind("TargetConvertVariables", null, new CheckBox { Text = "Convert variables" });
			Bind("TargetConvertSnippets", null, new CheckBox { Text = "Convert snippets" });
		}
	}

	public class ExportProjectSelectTemplatePage : Dialog
	{
		public ExportProjectSelectTemplatePage(CatapultProject project)
		{
			Text = "Template";
			Bind("Name", "Template name", new TextBox());
			Bind("Folder", "Template folder", new TextBox());
			Bind("Description", "Description", new TextBox());
		}
	}
}
