/*
 * Contract DialogUI uses to build a row: each model returns a caption and an input placed at the
 * given left edge, width and top.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.Integration.ClientDialog
{
	public interface IDesktopControl
	{
		Label GetLabel(int left, int width, int nextTop, Dictionary<string, string> parameters);
		Control GetControl(int left, int width, int nextTop, Dictionary<string, string> parameters);
	}
	
	
	
}
