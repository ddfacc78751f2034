// Stand-in for the maker's TELTATRO.CatapultProjectTemplateKit library, which no registry serves.
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectTemplateKit
{
	/// <summary>A project template's folder.</summary>
	public class TemplateFolder
	{
		public TemplateFolder(Url url)
		{
			Url = url;
		}

		public Url Url { get; private set; }

		public override string ToString()
		{
			return Url.ToString();
		}
	}
}
