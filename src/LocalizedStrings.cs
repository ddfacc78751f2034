/*
 * Static helpers forward each string lookup to StringManager, passing typeof(LocalizedStrings)
 * with the numeric id and the English text, and optionally a list of languages.
 */
using System.Resources;
using TELTATRO.CoreKit;

namespace CatapultExportProjectEditorKit
{
	#region class LocalizedStrings

	internal abstract class LocalizedStrings : StringManager
	{
		public static string Get(int id, string s)
		{
			return StringManager.Get(typeof(LocalizedStrings), id, s);
		}

		public static string Get(StringList langs, int id, string s)
		{
			return StringManager.Get(langs, typeof(LocalizedStrings), id, s);
		}

		public static string GetSL(int id, string s)
		{
			return StringManager.GetSL(typeof(LocalizedStrings), id, s);
		}

		/// <summary>
		/// Being abstract with a protected constructor, the class is never instantiated here and is
		/// used only through its static methods.
		/// </summary>
		protected LocalizedStrings()
		{
		}
	}

	#endregion
}
