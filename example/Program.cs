// The host's part, which the maker's MDI program does: it makes the project and the editor, opens
// the export project file and passes renames seen on disk to the editor.
// Usage: ExampleHost.exe <project folder> <export project file>
using System;
using System.IO;
using System.Windows.Forms;
using CatapultExportProjectEditorKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		CatapultProject project = new CatapultProject(args[0]);
		CatapultExportProjectEditor editor = new CatapultExportProjectEditor(project);
		editor.Dock = DockStyle.Fill;
		editor.Open(new Url(args[1]));

		Form form = new Form();
		form.Text = (editor.HideExtension ? Path.GetFileNameWithoutExtension(args[1]) : Path.GetFileName(args[1])) + " - " + editor.TypeLabel;
		form.Width = 640;
		form.Height = 520;
		form.Controls.Add(editor);

		FileSystemWatcher watcher = new FileSystemWatcher(project.Folder.ToFileSystemPath());
		watcher.IncludeSubdirectories = true;
		watcher.SynchronizingObject = form;
		watcher.Renamed += delegate(object sender, RenamedEventArgs e) { editor.OnFileRenamedOutside(e); };
		watcher.EnableRaisingEvents = true;
		Application.Run(form);
	}
}
