// Stand-in for the maker's TELTATRO.CatapultProjectKit library, which no registry serves.
// Written from its callers in src/; only the members they use. The export project file is one
// XML element whose attributes hold the settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
	public enum ExportProjectType
	{
		ManualSelect,
		BasedOnConditionTags,
		BasedOnFileTags,
		AllApartFromSelection
	}

	public enum ExportOutputType
	{
		CatapultProject,
		FileSystemWithUnitTest
	}

	/// <summary>A project folder: content files under Content/, project files under Project/.</summary>
	public class CatapultProject
	{
		public CatapultProject(string folder)
		{
			Folder = new Url(folder);
		}

		public Url Folder { get; private set; }

		public UrlList ContentFiles
		{
			get { return FilesUnder("Content"); }
		}

		public UrlList ProjectFiles
		{
			get { return FilesUnder("Project"); }
		}

		private UrlList FilesUnder(string name)
		{
			string folder = Path.Combine(Folder.ToFileSystemPath(), name);
			string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories) : new string[0];
			Array.Sort(files, StringComparer.Ordinal);
			return new UrlList(files);
		}
	}

	/// <summary>The settings of an export project file, read from and written to its document's attributes.</summary>
	public class CatapultExportProjectFile
	{
		public const string Extension = ".catexp";
		public static readonly StringList ExtensionList = new StringList(Extension);
		private static readonly string[] Links = { "SourceProjectPath", "DestinationPath", "TargetPath", "Folder", "ContentFiles", "ProjectFiles" };

		public CatapultExportProjectFile(CatapultProject project)
		{
		}

		public XmlDocument Document { get; set; }

		public string DestinationType { get { return Get("DestinationType"); } set { Set("DestinationType", value); } }
		public string ExportType { get { return Get("ExportType"); } set { Set("ExportType", value); } }
		public string SourceProjectPath { get { return Get("SourceProjectPath"); } set { Set("SourceProjectPath", value); } }
		public string DestinationName { get { return Get("DestinationName"); } set { Set("DestinationName", value); } }
		public string DestinationPath { get { return Get("DestinationPath"); } set { Set("DestinationPath", value); } }
		public string TargetPath { get { return Get("TargetPath"); } set { Set("TargetPath", value); } }
		public bool TargetConvertVariables { get { return Get("TargetConvertVariables") == "true"; } set { Set("TargetConvertVariables", value ? "true" : "false"); } }
		public bool TargetConvertSnippets { get { return Get("TargetConvertSnippets") == "true"; } set { Set("TargetConvertSnippets", value ? "true" : "false"); } }
		public string ConditionTagExpression { get { return Get("ConditionTagExpression"); } set { Set("ConditionTagExpression", value); } }
		public string FileTagExpression { get { return Get("FileTagExpression"); } set { Set("FileTagExpression", value); } }
		public UrlList SelectedContentFiles { get { return GetList("ContentFiles"); } set { SetList("ContentFiles", value); } }
		public UrlList SelectedProjectFiles { get { return GetList("ProjectFiles"); } set { SetList("ProjectFiles", value); } }
		public string TemplateName { get { return Get("Name"); } set { Set("Name", value); } }
		public string TemplateFolder { get { return Get("Folder"); } set { Set("Folder", value); } }
		public string TemplateDescription { get { return Get("Description"); } set { Set("Description", value); } }

		private string Get(string name)
		{
			return Document.DocumentElement.GetAttribute(name);
		}

		private void Set(string name, string value)
		{
			Document.DocumentElement.SetAttribute(name, value ?? "");
		}

		private UrlList GetList(string name)
		{
			return new UrlList(Get(name).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
		}

		private void SetList(string name, UrlList value)
		{
			Set(name, value == null ? "" : string.Join(";", value.Select(url => url.ToFileSystemPath())));
		}

		/// <summary>Rewrites each link of the file that equals, or lies under, a path of from; gives how many.</summary>
		public int RenameLinks(UrlList from, UrlList to)
		{
			int changes = 0;
			foreach (string name in Links)
			{
				string[] paths = Get(name).Split(';');
				for (int i = 0; i < paths.Length; i++)
				{
					string renamed = Rename(paths[i], from, to);
					if (renamed != null)
					{
						paths[i] = renamed;
						changes++;
						Set(name, string.Join(";", paths));
					}
				}
			}
			return changes;
		}

		/// <summary>Does as RenameLinks for the bag's values: strings, Urls and UrlLists keep their type.</summary>
		public int RenameLinksInBag(PropertyBag bag, UrlList from, UrlList to)
		{
			int changes = 0;
			foreach (string key in bag.Keys.ToList())
			{
				object value = bag[key];
				if (value is UrlList)
				{
					UrlList list = new UrlList();
					int before = changes;
					foreach (Url url in (UrlList)value)
					{
						string renamed = Rename(url.ToFileSystemPath(), from, to);
						list.Add(renamed != null ? new Url(renamed) : url);
						changes += renamed != null ? 1 : 0;
					}
					if (changes > before)
					{
						bag[key] = list;
					}
				}
				else
				{
					string renamed = Rename(value is Url ? value.ToString() : value as string, from, to);
					if (renamed != null)
					{
						bag[key] = value is Url ? (object)new Url(renamed) : renamed;
						changes++;
					}
				}
			}
			return changes;
		}

		/// <summary>The path matching <paramref name="path"/> in to, or null when it is not in from.</summary>
		private static string Rename(string path, UrlList from, UrlList to)
		{
			for (int i = 0; i < from.Count && !string.IsNullOrEmpty(path); i++)
			{
				string old = from[i].ToFileSystemPath();
				if (path == old || path.StartsWith(old + Path.DirectorySeparatorChar))
				{
					return to[i].ToFileSystemPath() + path.Substring(old.Length);
				}
			}
			return null;
		}
	}
}
