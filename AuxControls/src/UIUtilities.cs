using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;
using Properties = LocalResources.Properties;

namespace AuxControls
{
    /// <summary>
    /// This is a static class used to display messages for either
    /// success, warnings or errors in a more uniform way across the application
    /// </summary>
    public static class UIUtilities
    {
        /// <summary>
        /// On some remove operations, the success message is an extra bother
        /// for the user, as he actually sees changes in the program. This function
        /// asks for an extra confirmation only when many files are involved.
        /// </summary>
        /// <param name="filesCount"> number of files to delete.</param>
        public static bool LongRemovalOperation(int filesCount)
        {
            // Twenty files or fewer never raise the second prompt and always count as consent.
            if (filesCount <= 20)
            {
                return true;
            }

            // The resource is passed as the format string with no arguments, so a literal brace in
            // its translated text makes string.Format throw.
            MessageBoxResult res = ShowConfirmationMessageBox(string.Format(CultureInfo.CurrentCulture, Properties.Resources.DeleteLongOperationString));
            // Any result other than an explicit No counts as consent.
            return res != MessageBoxResult.No;
        }

        /// <summary>
        /// Show a confirmation message box informing of the file count
        /// to delete and asking for confirmation
        /// </summary>
        /// <param name="filesCount">number of files to delete</param>
        /// <returns> true or false based on the choice of the user</returns>
        public static bool DeleteAllConfirmation(int filesCount)
        {
            MessageBoxResult res = ShowConfirmationMessageBox(string.Format(CultureInfo.CurrentCulture, Properties.Resources.AllFilesDeleteConfirmation, filesCount));
            // The && short-circuits, so the extra prompt for more than 20 files appears only after
            // Yes, and a No here shows nothing further.
            return res == MessageBoxResult.Yes && LongRemovalOperation(filesCount);
        }

        /// <summary>
        /// Show a confirmation message box informing of the file count
        /// and asking for confirmation of the file system initialization
        /// </summary>
        /// <param name="filesCount">number of files</param>
        /// <returns> true or false based on the choice of the user</returns>
        public static bool InitFileSystemConfirmation(int filesCount)
        {
            MessageBoxResult res = ShowConfirmationMessageBox(string.Format(CultureInfo.CurrentCulture, Properties.Resources.FileSystemInitConfirmation, filesCount));
            return res == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Simple message box for errors
        /// </summary>
        /// <param name="message"> error message </param>
        public static void ShowErrorMessageBox(string message)
        {
            MessageBox.Show(message, Properties.Resources.ErrorString, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Simple message box to report errors
        /// </summary>
        /// <param name="message"> error message </param>
        public static void ShowReportErrorMessageBox(string message)
        {
            MessageBox.Show(message, Properties.Resources.ReportErrorCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Simple message box for information
        /// </summary>
        /// <param name="message"> information to be displayed </param>
        public static void ShowInfoMessageBox(string message)
        {
            MessageBox.Show(message, Properties.Resources.InfoString, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Simple message box for confirmations.
        /// </summary>
        /// <param name="message"> internationalized string </param>
        public static MessageBoxResult ShowConfirmationMessageBox(string message)
        {
            return MessageBox.Show(message, Properties.Resources.ConfirmationString, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        /// <summary>
        /// This function returns a confirmation boxMessageBoxResult confirmation 
        /// </summary>
        /// <param name="message">message to display</param>
        /// <param name="caption">caption to display</param>
        /// <returns>result of user interaction with the message box</returns>
        public static MessageBoxResult ShowConfirmationMessageBox(string message, string caption)
        {
            return MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        /// <summary>
        /// This function returns a warning box to be used when the framework cannot 
        /// find a default resource item. It is more user friendly to inform the end user
        /// </summary>
        /// <param name="message">warning message</param>
        /// <param name="caption">caption of the MessageBox</param>
        public static MessageBoxResult ShowWarningMessageBox(string message, string caption)
        {
            return MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// This function returns a warning box to be used when the framework cannot 
        /// find a default resource item. It is more user friendly to inform the end user
        /// </summary>
        /// <param name="message">warning message</param>
        public static MessageBoxResult ShowWarningMessageBox(string message)
        {
            return MessageBox.Show(message, Properties.Resources.GeneralWarningString, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Returns a list of the culture names supported by the host assembly.
        /// </summary>
        /// <param name="asm"> the host assembly </param>
        /// <returns> the a list of the supported cultures </returns>
        public static List<string> GetLocales(Assembly asm)
        {
            if (asm == null)
            {
                // Checked before asm.Location is read, so a null assembly fails with a clear
                // exception.
                throw new ArgumentNullException("asm");
            }

            List<string> cultures = new List<string>();
            // Only direct subfolders of the assembly's directory are searched for culture folders.
            string[] dirs = Directory.GetDirectories(Path.GetDirectoryName(asm.Location));
            foreach (string d in dirs)
            {
                try
                {
                    // Unknown folder names make GetCultureInfo throw, and that case is caught
                    // below. Neutral cultures are skipped, so a folder "de" is ignored while
                    // "de-DE" is listed.
                    if (d != null && !CultureInfo.GetCultureInfo(Path.GetFileName(d)).IsNeutralCulture)
                    {
                        // Only the folder name is added, so the list holds names such as "fr-FR"
                        // rather than paths.
                        cultures.Add(Path.GetFileName(d));
                    }
                }
                catch
                {
                    // not a culture folder. ignore it
                }
            }

            return cultures;
        }

        /// <summary>
        /// This function is a thin wrapper to assist with the
        /// saving of spectrum files
        /// </summary>
        /// <returns> the selected path or empty if not selected</returns>
        public static string GetSaveFolderPath()
        {
            // The user may create a new folder from the dialog; GetNewSaveFolderPath does not set
            // this.
            FolderBrowserDialog fb = new FolderBrowserDialog
            {
                ShowNewFolderButton = true
            };

            DialogResult r = fb.ShowDialog();
            if (r == DialogResult.OK)
            {
                return fb.SelectedPath;
            }

            return string.Empty;
        }

        /// <summary>
        /// This method copy a folder's content to another
        /// folder. By copy we mean with extension change.
        /// </summary>
        /// <param name="sourceFolder">source folder path</param>
        public static void CopyFolderContentToFolder(string sourceFolder)
        {
            string destFolder = GetSaveFolderPath();
            // Cancelling the folder dialog copies nothing.
            if (string.IsNullOrEmpty(destFolder))
            {
                return;
            }

            // Only top-level files are copied; subfolders are not visited. Exceptions from listing
            // the source are not caught here.
            string[] fileNames = Directory.GetFiles(sourceFolder);
            foreach (string name in fileNames)
            {
                try
                {
                    // Every file gets the .spm extension and existing targets are overwritten, so
                    // "a.txt" and "a.dat" both become "a.spm" and the one copied last wins.
                    File.Copy(name, Path.Combine(destFolder, Path.GetFileNameWithoutExtension(name) + ".spm"), true);
                }
                catch (Exception e)
                {
                    // A failed copy is reported and the loop goes on with the remaining files.
                    ShowErrorMessageBox(e.Message);
                }
            }
        }

        /// <summary>
        /// This function is a thin wrapper to assist with the
        /// saving of spectrum files. Returns the new folder chosen
        /// by the user
        /// </summary>
        /// <param name="rootFolder">initially shown folder. 
        /// Use root folder of tracker data management</param>
        /// <returns> the selected path or empty if not selected</returns>
        public static string GetNewSaveFolderPath(string rootFolder)
        {
            // The dialog starts at rootFolder. If rootFolder does not exist, the dialog falls back
            // to its default start location.
            FolderBrowserDialog fb = new FolderBrowserDialog
            {
                SelectedPath = rootFolder
            };

            DialogResult r = fb.ShowDialog();
            if (r == DialogResult.OK)
            {
                return fb.SelectedPath;
            }

            return string.Empty;
        }

        /// <summary>
        /// This function is a thin wrapper to assist with the
        /// saving of spectrum files
        /// </summary>
        /// <param name="fileName"> filename to propose </param>
        /// <param name="title"> title to display </param>
        /// <param name="initDir"> initial directory </param>
        /// <param name="filter"> filter to be applied </param>
        /// <returns> the saving file path </returns>
        public static string GetSaveFilePath(string fileName, string title, string initDir, string filter)
        {
            SaveFileDialog sf = new SaveFileDialog
            {
                Title = title,
                InitialDirectory = initDir,
                FileName = fileName,
                Filter = filter
            };

            DialogResult r = sf.ShowDialog();
            bool success = r == DialogResult.OK;

            // An existing file at the chosen path is left for the caller to overwrite, so a failed
            // write, or picking the source file itself, loses nothing.
            // Cancelling returns an empty string, which callers test with IsNullOrEmpty.
            return success ? sf.FileName : string.Empty;
        }

        /// <summary>
        /// Copies the specified file to a path selected by the user
        /// </summary>
        /// <param name="oldPath"> old file path </param>
        /// <param name="fileName"> proposed filename</param>
        /// <param name="filter"> filter to be applied </param>
        public static void SaveToFile(string oldPath, string fileName, string filter)
        {
            try
            {
                // The dialog opens in the user's Documents folder, and the resource string is used
                // as its title.
                string fileSavePath = GetSaveFilePath(fileName, Properties.Resources.SpectrumsString, Environment.GetFolderPath(Environment.SpecialFolder.Personal), filter);
                if (string.IsNullOrEmpty(fileSavePath))
                {
                    return;
                }

                // An existing target is overwritten. Any failure, including a cancelled dialog's
                // later steps, is shown as an error and never rethrown.
                File.Copy(oldPath, fileSavePath, true);
            }
            catch (Exception e)
            {
                ShowErrorMessageBox(e.Message);
            }
        }

        /// <summary>
        /// This function deletes a file with confirmation dialog
        /// </summary>
        /// <param name="path">absolute path of the file to delete</param>
        /// <returns>true if deleted, false otherwise</returns>
        public static bool DeleteFileWithConfirmation(string path)
        {
            try
            {
                // Only the file name, not the full path, goes into the message.
                MessageBoxResult result = ShowConfirmationMessageBox(string.Format(CultureInfo.CurrentCulture, Properties.Resources.SpectrumDeleteConfirmation, Path.GetFileName(path)));

                // Only an explicit No cancels; any other result goes ahead with the deletion.
                if (result == MessageBoxResult.No)
                {
                    return false;
                }

                // File.Delete does not throw when the file is already missing, so true is returned
                // even if nothing was deleted.
                File.Delete(path);
                return true;
            }
            catch (Exception e)
            {
                ShowErrorMessageBox(e.Message);
                return false;
            }
        }

        /// <summary>
        /// This function deletes a directory with confirmation dialog including all subdirectories
        /// </summary>
        /// <param name="path">absolute path of the file to delete</param>
        /// <param name="receiverId"> receiver Id for the displayed message</param>
        /// <returns>true if deleted, false otherwise</returns>
        public static bool DeleteFolderWithConfirmation(string path, string receiverId)
        {
            try
            {
                // This uses the same resource text as DeleteAllFilesWithConfirmation, although
                // this method also removes subfolders.
                MessageBoxResult result = ShowConfirmationMessageBox(string.Format(CultureInfo.CurrentCulture, Properties.Resources.AllSpectrumDeleteConfirmation, receiverId));

                if (result == MessageBoxResult.No)
                {
                    return false;
                }

                // The deletion is recursive. The prompt names the receiver id, not the path being
                // removed.
                Directory.Delete(path, true);
                return true;
            }
            catch (Exception e)
            {
                ShowErrorMessageBox(e.Message);
                return false;
            }
        }

        /// <summary>
        /// This function deletes all files contained into a certain folder without 
        /// deleting subfolders.
        /// </summary>
        /// <param name="path">absolute path of the file to delete</param>
        /// <param name="receiverId"> receiver Id for the displayed message</param>
        /// <returns>true if deleted, false otherwise</returns>
        public static bool DeleteAllFilesWithConfirmation(string path, string receiverId)
        {
            try
            {
                MessageBoxResult result = ShowConfirmationMessageBox(string.Format(CultureInfo.CurrentCulture, Properties.Resources.AllSpectrumDeleteConfirmation, receiverId));

                if (result == MessageBoxResult.No)
                {
                    return false;
                }

                // Only files directly in the folder are deleted; subfolders and their contents
                // stay.
                string[] spectrums = Directory.GetFiles(path);
                foreach (string s in spectrums)
                {
                    // If one deletion fails, the files deleted before it stay deleted and the
                    // method returns false.
                    File.Delete(s);
                }

                return true;
            }
            catch (Exception e)
            {
                ShowErrorMessageBox(e.Message);
                return false;
            }
        }

        /// <summary>
        /// This function opens a file dialog for file selection
        /// </summary>
        /// <param name="initialPath">the initial path</param>
        /// <param name="title">title to display</param>
        /// <returns>the chosen file, or empty string</returns>
        public static string OpenFile(string initialPath, string title)
        {
            // An empty filter shows every file, and no file name is preselected.
            return UIUtilities.OpenFile(initialPath, string.Empty, title, string.Empty);
        }

        /// <summary>
        /// This function opens a file dialog for file selection
        /// </summary>
        /// <param name="initialPath">the initial path</param>
        /// <param name="filter">file filter</param>
        /// <param name="title">title to display</param>
        /// <returns>the chosen file, or empty string</returns>
        public static string OpenFile(string initialPath, string filter, string title)
        {
            return UIUtilities.OpenFile(initialPath, filter, title, string.Empty);
        }

        /// <summary>
        /// This function opens a file dialog for file selection
        /// </summary>
        /// <param name="initialPath">the initial path</param>
        /// <param name="filter">file filter</param>
        /// <param name="title">title to display</param>
        /// <param name="filename">initial filename selected</param>
        /// <returns>the chosen file, or empty string</returns>
        public static string OpenFile(string initialPath, string filter, string title, string filename)
        {
            try
            {
                OpenFileDialog opdial = new OpenFileDialog
                {
                    Title = title,
                    InitialDirectory = initialPath,
                    FileName = filename,
                    Filter = filter
                };

                DialogResult r = opdial.ShowDialog();
                // Cancelling returns an empty string rather than null.
                return r != DialogResult.OK ? string.Empty : opdial.FileName;
            }
            catch (Exception e)
            {
                // An invalid filter string makes the Filter setter throw, and that error ends up
                // here as a message box with an empty result.
                ShowErrorMessageBox(e.Message);
                return string.Empty;
            }
        }
    }
}
