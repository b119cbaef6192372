namespace SpectraControls
{
    /// <summary>
    /// The stage of a load or save, shown as the status text.
    /// </summary>
    public enum EventCode
    {
        Started,
        Finished
    }
}
