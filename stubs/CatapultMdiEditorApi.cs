// Stand-in for the maker's TELTATRO.CatapultMdiEditorApi library, which no registry serves.
// The host's export engine is not rebuilt: the Run command only reports what it was asked to run.
using System;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;

namespace TELTATRO.CatapultMdiEditorApi
{
	/// <summary>An editor that exports from a project.</summary>
	public interface IProjectExport
	{
		CatapultProject Project { get; set; }
	}

	public class RunExportProjectFileCommand : Command
	{
		public RunExportProjectFileCommand() : base("Run Export Project File")
		{
		}

		/// <summary>Prints the export project file (the argument) and the first responder's project.</summary>
		protected override void Run(object argument)
		{
			IProjectExport export = (IProjectExport)Router.FirstResponder;
			Console.WriteLine("Run export project file {0} of project {1}", argument, export.Project.Folder);
		}
	}
}
