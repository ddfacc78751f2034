// Stand-in for the maker's TELTATRO.XmlConditionsUserInterfaceKit library, which no registry serves.
using System.Windows.Forms;
using TELTATRO.AppKit;

namespace TELTATRO.XmlConditionsUserInterfaceKit
{
	public class ExportProjectConditionsPage : Dialog
	{
		public ExportProjectConditionsPage()
		{
			Text = "Conditions";
			Bind("ConditionTagExpression", "Condition tag expression", new TextBox());
		}

		/// <summary>The project that offers the condition tags.</summary>
		public object Provider { get; set; }

		/// <summary>The maker's page lays itself out for the export target; this stand-in has one layout.</summary>
		public void ConfigureForTarget(bool includeTarget, bool excludeTarget)
		{
		}
	}
}
