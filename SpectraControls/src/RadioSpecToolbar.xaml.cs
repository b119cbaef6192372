/*
 * Toolbar code-behind that binds each RoutedCommand in its resources to a handler chosen by the
 * resource key. Commands act on a DynRadioSpectraViewModel DataContext, and any other context
 * makes them do nothing. Deleting one file or the whole spectrum folder asks for confirmation,
 * resets the model's navigation or data, and raises NavigateUpdate. Saving plots falls back to a
 * default name, and the show-mean and show-max toggles pass the command parameter to the model.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AuxControls;
using GnssSpectraControls;
namespace SpectraControls
{
	public partial class RadioSpecToolbar : UserControl
	{
		public event EventHandler NavigateUpdate;
		public RadioSpecToolbar()
		{
			this.InitializeComponent();
			// Every command found here is always executable. Each handler captures its own keyStr
			// because that variable is declared inside the loop.
			foreach (object current in this.Resources.Keys)
			{
				RoutedCommand routedCommand = this.Resources[current] as RoutedCommand;
				if (routedCommand != null)
				{
					string keyStr = current.ToString();
					// Bindings are added to this instance, so each toolbar handles its own commands.
					this.CommandBindings.Add(new CommandBinding(routedCommand, new ExecutedRoutedEventHandler(delegate(object s, ExecutedRoutedEventArgs e)
					{
						this.Execute(keyStr, e);
					}), delegate(object s, CanExecuteRoutedEventArgs e)
					{
						e.CanExecute = true;
					}));
				}
			}
		}
		private void Execute(string key, ExecutedRoutedEventArgs e)
		{
			DynRadioSpectraViewModel dynRadioSpectraViewModel = this.DataContext as DynRadioSpectraViewModel;
			if (dynRadioSpectraViewModel == null)
			{
				return;
			}
			// Exceptions are swallowed, including the cast error when a show command's parameter
			// is not a bool.
			try
			{
				string text = key;
				switch (text)
				{
				case "cmdRemove":
					this.Delete(dynRadioSpectraViewModel);
					break;
				case "cmdRemoveAll":
					this.DeleteAll(dynRadioSpectraViewModel);
					break;
				case "cmdSavePlots":
					this.SavePlots(dynRadioSpectraViewModel);
					break;
				case "cmdShowMean":
					this.ShowMean(dynRadioSpectraViewModel, (bool)e.Parameter);
					break;
				case "cmdShowMax":
					this.ShowMax(dynRadioSpectraViewModel, (bool)e.Parameter);
					break;
				}
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Stops when there is no file path or the user declines. With navigation, it moves to a
		/// new cached navigation, and otherwise it clears the model.
		/// </summary>
		public void Delete(SpectraViewModel model)
		{
			string text = model.FilePath;
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			if (!UIUtilities.DeleteFileWithConfirmation(text))
			{
				return;
			}
			if (model.Navigation != null)
			{
				model.SetNewCashNavigation();
			}
			else
			{
				model.ClearAll();
			}
			// Raised with null sender and args and invoked directly, so it expects a subscriber.
			this.NavigateUpdate(null, null);
		}
		public void DeleteAll(SpectraViewModel model)
		{
			// Needs a navigation with a current path. It then deletes the whole SpectrumFolder and
			// shows the folder name in the confirmation.
			if (model.Navigation == null || model.Navigation.CurrentPath() == null)
			{
				return;
			}
			if (!UIUtilities.DeleteAllFilesWithConfirmation(model.SpectrumFolder, Path.GetFileName(model.SpectrumFolder)))
			{
				return;
			}
			model.ClearAll();
			this.NavigateUpdate(null, null);
		}
		public void SavePlots(SpectraViewModel model)
		{
			string text = model.GetSaveToName();
			if (string.IsNullOrEmpty(text))
			{
				// When the model gives no name, the plots are saved under "radio_spectra".
				text = "radio_spectra";
			}
			string path = SpectraViewModel.GetPath(text);
			model.SavePlots(path);
		}
		private void ShowMean(DynRadioSpectraViewModel model, bool check)
		{
			model.ShowMean(check);
		}
		private void ShowMax(DynRadioSpectraViewModel model, bool check)
		{
			model.ShowMax(check);
		}
		private void RemoveAllBut_Click(object sender, RoutedEventArgs e)
		{
		}
	}
}
