/*
 * Carries the parameter set whose tab has just been selected.
 */
namespace ParametersBuilder
{
    public class ParamSetChangedArgs
    {
        public IControlContainer ParamSet { get; set; }
    }
}
