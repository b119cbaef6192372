using System.Threading.Tasks;

namespace Utilities
{
    /// <summary>
    /// Implement what exactly your system "will do" in that moment
    /// 
    /// T1 - your states enum
    /// T2 - you transition command enum
    /// </summary>
    public interface IStateProcessor<T1, T2>
    {
        #region Abstract

        /// <summary>
        /// Perform behaviour implamantation
        /// </summary>
        /// <returns>return what decision will accept: go to next step or cancel or decided by user</returns>
        Task<T1> Process();

        /// <summary>
        /// Check what possibility to move to next step
        /// </summary>
        /// <returns>value from enum of transition</returns>
        Task<T2> PermitNextStep(T1 state);
        #endregion
    }
}
