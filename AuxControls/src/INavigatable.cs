namespace AuxControls
{
    /// <summary>
    /// Stepping through a numbered set of stored items (the spectrum files of a folder).
    /// </summary>
    public interface INavigatable
    {
        void Load(int number);
        void LoadFirst();
        void LoadLast();
        void LoadNext();
        void LoadPrevious();
        bool IsLast();
        bool IsFirst();
        int Count();
        int CurrentNumber();
    }
}
