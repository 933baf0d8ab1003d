/*
 * Yes/No confirmation window for removing a scenario action. Its texts, icons and always-show
 * checkbox are localized in code after InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using ModuleComponents.Helpers;

namespace ClickScenarioEditor.Dialogs
{
	public partial class ConfirmRemoveScenarioAction : Window
	{
		public ConfirmRemoveScenarioAction()
		{
			InitializeComponent();
			Icon = ResourceHelper.GetBitmapFrame(ResourceHelper.IconImageEnum.Question);
			Title = Properties.Resources.ConfirmRemoveActionDialog_Title;
			alwaysShow.Content = Properties.Resources.Dialog_checkbox_Always_Show;
			btnNo.Content = Properties.Resources.DialogButton_No;
			btnYes.Content = Properties.Resources.DialogButton_Yes;
			warningImage.Source = ResourceHelper.GetBitmapFrame(ResourceHelper.IconImageEnum.Dialog_Warn);
		}

		private void btnYes_OnClick(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult to true makes ShowDialog return true to the caller.
			DialogResult = true;
			Close();
		}
	}
}
