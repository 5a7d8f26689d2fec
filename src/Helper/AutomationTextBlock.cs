/*
 * A TextBlock whose automation peer always reports it as a control element, so UI automation
 * clients list it in the control view whatever the default TextBlock peer would report.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;


namespace Ellemex.Recode.Helper
{
	public class AutomationTextBlock : TextBlock
	{
		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new CustomTextBlockAutomationPeer(this);
		}
		private class CustomTextBlockAutomationPeer : TextBlockAutomationPeer
		{
			public CustomTextBlockAutomationPeer(TextBlock textBlock): base(textBlock)
			{}
			protected override bool IsControlElementCore()
			{
				return true;
			}
		}
	}
}
