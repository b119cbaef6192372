using System;
using System.IO;
using System.Reflection;
using GnssSpectraControls;
using ModemSpectraData;
using SpectraControls;
using Xunit;

namespace Tests.Spectra
{
	/// <summary>
	/// Radio spectra kept as files in the receiver's folder, stepped through by SpectrumsNavigation
	/// and one deleted as RadioSpecToolbar.Delete does. Its confirmation (UIUtilities.DeleteFileWithConfirmation) is a
	/// WPF MessageBox no caller can answer, so the test takes the toolbar's steps after a Yes: the file goes, then
	/// SetNewCashNavigation().
	/// </summary>
	public class SpectrumFilesTests
	{
		[Fact]
		public void SavedSpectraNavigatedAndTheNavigationFollowsADelete()
		{
			// SpectraTests' stand-in for the WPF plot: it keeps the sweep the model saves and the spectrum loaded.
			var plot = (ISpectrumControl)Activator.CreateInstance(typeof(SpectraTests).GetNestedType("Plot", BindingFlags.NonPublic));
			int Shown() => ((SpectraControls.ReceiverRadioSpectrum)plot.GetType().GetField("Loaded").GetValue(plot)).Spectrums[0].CurAmp;
			var model = new DynRadioSpectraViewModel { SpecContol = plot };
			var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			model.CreateSpectrFolder(root, null, "00A731942");
			model.InitDyn();
			for (var i = 0; i < 3; i++)
			{
				model.SpectrumUpdate(new[] { new ModemSpectrum { CurAmp = -90 + 10 * i }, new ModemSpectrum { CurFrq = 250 } });
				model.CashToFile("s" + i + ".json", null, DateTime.Now);
			}

			model.SetNewCashNavigation(model.SpectrumFolder, 0);
			Assert.Equal((3, -90, true), (model.Count(), Shown(), model.IsFirst()));
			model.LoadNext();
			Assert.Equal((1, -80, "00A7_s1"), (model.CurrentNumber(), Shown(), model.GetSaveToName()));
			model.LoadFirst();
			Assert.Equal((0, -90, true), (model.CurrentNumber(), Shown(), model.IsFirst()));
			model.LoadLast();
			Assert.Equal((-70, true), (Shown(), model.IsLast()));

			// The middle file deleted: the one after it takes its number; then the last: the navigation steps back.
			model.LoadPrevious();
			File.Delete(model.FilePath);
			model.SetNewCashNavigation();
			Assert.Equal((2, 1, -70, true), (model.Count(), model.CurrentNumber(), Shown(), model.IsLast()));
			File.Delete(model.FilePath);
			model.SetNewCashNavigation();
			Assert.Equal((1, 0, -90), (model.Count(), model.CurrentNumber(), Shown()));
			Directory.Delete(root, true);
		}
	}
}
