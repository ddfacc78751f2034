// Stand-in for the maker's TELTATRO.CoreKit library, which no registry serves.
// Written from its callers in src/; only the members they use.
using System;
using System.Collections.Generic;
using System.IO;

namespace TELTATRO.CoreKit
{
	/// <summary>Localized string lookup. No string tables ship, so each lookup gives the English text.</summary>
	public class StringManager
	{
		protected StringManager()
		{
		}

		public static string Get(Type type, int id, string s)
		{
			return s;
		}

		public static string Get(StringList langs, Type type, int id, string s)
		{
			return s;
		}

		public static string GetSL(Type type, int id, string s)
		{
			return s;
		}
	}

	public class StringList : List<string>
	{
		public StringList(params string[] items) : base(items)
		{
		}
	}

	/// <summary>A file system location, held as a full path.</summary>
	public class Url
	{
		private readonly string mPath;

		public Url(string path)
		{
			mPath = Path.GetFullPath(path);
		}

		public string ToFileSystemPath()
		{
			return mPath;
		}

		public DateTime TryGetLastWriteTime(bool throwOnError)
		{
			if (!File.Exists(mPath))
			{
				if (throwOnError)
				{
					throw new FileNotFoundException(mPath);
				}
				return DateTime.MinValue;
			}
			return File.GetLastWriteTime(mPath);
		}

		public override bool Equals(object obj)
		{
			return obj is Url && ((Url)obj).mPath == mPath;
		}

		public override int GetHashCode()
		{
			return mPath.GetHashCode();
		}

		public override string ToString()
		{
			return mPath;
		}
	}

	public class UrlList : List<Url>
	{
		public UrlList(params string[] paths)
		{
			foreach (string path in paths)
			{
				Add(new Url(path));
			}
		}

		/// <summary>The entries whose extension is in the list, or null when none is.</summary>
		public UrlList FindFilesWithExtensionIn(StringList extensions)
		{
			UrlList found = new UrlList();
			found.AddRange(FindAll(url => extensions.Contains(Path.GetExtension(url.ToFileSystemPath()))));
			return found.Count > 0 ? found : null;
		}
	}

	/// <summary>A property path such as "prop/Name", split at the delimiter.</summary>
	public class PropertyPath
	{
		private readonly string mPath;
		private readonly string[] mParts;

		public PropertyPath(string path, char delimiter)
		{
			mPath = path;
			mParts = path.Split(delimiter);
		}

		public string TryGetAt(int index)
		{
			return index < mParts.Length ? mParts[index] : null;
		}

		public override string ToString()
		{
			return mPath;
		}
	}

	public enum FileSetAction
	{
		Rename,
		Delete
	}

	/// <summary>A host event on a set of files: Sources[i] became Targets[i] for a rename.</summary>
	public class FileSetEventArgs : EventArgs
	{
		public FileSetEventArgs(FileSetAction action, UrlList sources, UrlList targets)
		{
			Action = action;
			Sources = sources;
			Targets = targets;
		}

		public FileSetAction Action { get; private set; }
		public UrlList Sources { get; private set; }
		public UrlList Targets { get; private set; }
	}
}
