using System;
using System.IO;
using System.Linq;

namespace GnssSpectraControls
{
    /// <summary>
    /// Steps through the spectrum files of a cache folder, in name order, loading each into the
    /// model. Numbers count from 0; a number past the end is taken as the last file, so after a
    /// delete the navigation stays on the file that took the deleted one's place.
    /// </summary>
    public class SpectrumsNavigation : AuxControls.INavigatable
    {
        private readonly SpectraViewModel _model;
        private readonly string[] _files;
        private int _number;

        public SpectrumsNavigation(SpectraViewModel model, string folder, int number)
        {
            _model = model;
            _files = Directory.Exists(folder)
                ? Directory.GetFiles(folder).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray()
                : new string[0];
            _number = Math.Max(0, Math.Min(number, _files.Length - 1));
        }

        /// <summary>
        /// The file at the current number; null when the folder holds none.
        /// </summary>
        public string CurrentPath()
        {
            return _files.Length == 0 ? null : _files[_number];
        }

        /// <summary>
        /// The previous spectrum is unloaded first; the navigation itself stays on the model.
        /// </summary>
        public void LoadCurrent()
        {
            var path = CurrentPath();
            if (path == null) return;
            _model.UnloadAll();
            _model.LoadFromFile(path);
        }

        public void Load(int number)
        {
            if (number < 0 || number >= _files.Length) return;
            _number = number;
            LoadCurrent();
        }

        public void LoadFirst() => Load(0);
        public void LoadLast() => Load(_files.Length - 1);
        public void LoadNext() => Load(_number + 1);
        public void LoadPrevious() => Load(_number - 1);
        public bool IsLast() => _number >= _files.Length - 1;
        public bool IsFirst() => _number == 0;
        public int Count() => _files.Length;
        public int CurrentNumber() => _number;
    }
}
