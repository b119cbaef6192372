/*
 * Declares the shared contracts that parameter controls and their containers implement: an access
 * mode, a holder of boolean helpers, a container that hands out its controls filtered by kind, and
 * an editable array that can add and delete entries.
 */
using NetInterfaces;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ParametersBuilder
{
    /// <summary>
    /// TcpStatIP gives its status-only parameter the mode R.
    /// </summary>
    public enum Access
    {
        R,
        W,
        Rw
    }

    public interface IBoolHelperHolder
    {
        ObservableCollection<BooleanHelper> BoolValues { get; }
    }

    public interface IControlContainer
    {
        string Label { get; set; }

        object Content { get; set; }

        bool IsLoaded { get; set; }

        bool IsTabContainer { get; set; }

        IEnumerable Items { get; set; }

        Dictionary<string, ControlBase> GetControls();

        Dictionary<string, ControlBase> GetEditedControls();

        Dictionary<string, ControlBase> GetConfigurationControls();

        Dictionary<string, ControlBase> GetReadOnlyControls();

        Dictionary<string, ControlBase> GetDependentControls();
    }

    internal interface IEditableArrayControl
    {
        void AddNew();

        void Delete();
    }
}
