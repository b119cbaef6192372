using System.Collections.Generic;

namespace Utilities
{
    /// <summary>
    /// Interface allowed to implement transition logic for connection of client etc
    /// 
    /// T1 - enum of states, what seqence of state you need
    /// T2 - enum of values what you command system
    /// </summary>
    public interface IStateMashine<T1, T2>
    {
        /// <summary>
        /// Get transitions table what you plan to use for transiting and for processing
        /// </summary>
        Dictionary<StateTransition<T1, T2>, T1> Transitions { get; }

        /// <summary>
        /// Current system state
        /// </summary>
        T1 CurrentState { get; }

        /// <summary>
        /// list of final  states, these states when system have to stop
        /// </summary>
        IEnumerable<T1> FinalStates { get; }


        /// <summary>
        /// store last command value
        /// </summary>
        T2 CurrentCommand { get; }

        /// <summary>
        /// get next system state, do not change state
        /// </summary>
        T1 GetNext(T2 command);

        /// <summary>
        /// Change state of mashine
        /// </summary>
        T1 MoveNext(T2 command);

        /// <summary>
        /// this function will get sate by Enum value
        /// </summary>
        /// <param name="value">enum value</param>
        /// <returns></returns>
        T1 GetState(object value);
    }
}
