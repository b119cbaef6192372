/*
 * Provides two generic state machines whose states and input symbols are the types T1 and T2.
 * DeterministicFSM is built from sets of states, symbols, transitions and final states, and
 * answers lookups. StateProcessor drives one such machine asynchronously: it asks a subclass for
 * each next symbol and stores the current state by overwriting the machine's initial state until
 * it reaches a final state. StateMashine is a simpler synchronous variant that looks up the next
 * state in a dictionary keyed by StateTransition, and a subclass must supply that dictionary. Both
 * transition types compare equal on state and symbol alone.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;

namespace Utilities
{
    public class Transition<T1, T2>
    {
        /// <summary>
        /// Начальное состояние
        /// </summary>
        public T1 StartState { get; private set; }

        /// <summary>
        /// Символ перехода
        /// </summary>
        public T2 Symbol { get; private set; }

        /// <summary>
        /// Состояние перехода
        /// </summary>
        public T1 EndState { get; private set; }

        public Transition(T1 startState, T2 symbol, T1 endState)
        {
            StartState = startState;
            Symbol = symbol;
            EndState = endState;
        }

        /// <summary>
        /// Hash and equality ignore EndState, so two transitions from the same state on the same
        /// symbol count as the same transition. A null StartState or Symbol throws here.
        /// </summary>
        public override int GetHashCode()
        {
            return 17 + 31*StartState.GetHashCode() + 31*Symbol.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            Transition<T1, T2> other = obj as Transition<T1, T2>;
            if (other == null)
                return false;
            return this.StartState.Equals(other.StartState) && this.Symbol.Equals(other.Symbol);
        }
    }
    
    public class DeterministicFSM<T1, T2>
    {
        /// <summary>
        /// Начальное состояие автомата
        /// </summary>
        private T1 _q0;
        /// <summary>
        /// Множество состояний в которые может перейти автомат
        /// </summary>
        private readonly List<T1> _q = new List<T1>();
        /// <summary>
        /// Множество значений, при которых происходит переход между состояниями автомата
        /// </summary>
        private readonly List<T2> _sigma = new List<T2>();
        /// <summary>
        /// Множество переходов автомата
        /// </summary>
        private readonly List<Transition<T1, T2>> _delta = new List<Transition<T1, T2>>();
        /// <summary>
        /// Выходные состояния автомата
        /// </summary>
        private readonly List<T1> _f = new List<T1>();

        /// <summary>
        /// The state and symbol sets are assigned first because the checks on transitions, the
        /// initial state and the final states test membership in them. Anything that refers to an
        /// unknown state or symbol is dropped without error.
        /// </summary>
        public DeterministicFSM(IEnumerable<T1> q, IEnumerable<T2> sigma, IEnumerable<Transition<T1, T2>> delta, T1 q0, IEnumerable<T1> f)
        {
            _q = q.ToList();
            _sigma = sigma.ToList();
            AddTransitions(delta);
            AddInitialState(q0);
            AddFinalStates(f);
        }

        private void AddTransitions(IEnumerable<Transition<T1, T2>> transitions)
        {
            // Where is evaluated lazily inside the loop, so each duplicate check sees the
            // transitions already added, and the first transition for a given state and symbol
            // wins.
            var validTransitions = transitions.Where(ValidTransition);
            foreach (var transition in validTransitions)
                _delta.Add(transition);
        }

        private bool ValidTransition(Transition<T1, T2> transition)
        {
            return _q.Contains(transition.StartState) && _q.Contains(transition.EndState) && _sigma.Contains(transition.Symbol) &&
                   !TransitionAlreadyDefined(transition);
        }

        private bool TransitionAlreadyDefined(Transition<T1, T2> transition)
        {
            return _delta.Any(t => t.StartState.Equals(transition.StartState) && t.Symbol.Equals(transition.Symbol));
        }

        /// <summary>
        /// A state outside the state set is ignored and the previous value kept, which is
        /// default(T1) if no state was ever accepted.
        /// </summary>
        public void AddInitialState(T1 q0)
        {
            if (_q.Contains(q0))
                _q0 = q0;
        }

        private void AddFinalStates(IEnumerable<T1> finalStates)
        {
            var validFinalStates = finalStates.Where(finalState => _q.Contains(finalState));

            foreach (var state in validFinalStates)
                _f.Add(state);
        }

        public T1 InitialState
        {
            get { return _q0; }
        }

        public bool IsFinal(T1 state)
        {
            return _f.Contains(state);
        }

        /// <summary>
        /// Returns null when no transition matches.
        /// </summary>
        public Transition<T1, T2> FindTransitition(T1 state, T2 symbol)
        {
            return _delta.Find(t => t.StartState.Equals(state) && t.Symbol.Equals(symbol));
        }
    }
    
    public abstract class StateProcessor<T1, T2> : IStateProcessor<T1, T2>
    {
        private DeterministicFSM<T1, T2> _stateMachine;

        public StateProcessor(DeterministicFSM<T1, T2> stateMachine)
        {
            _stateMachine = stateMachine;
        }

        protected virtual void InitStateMachine(T1 initialState)
        {
            _stateMachine.AddInitialState(initialState);
        }

        /// <summary>
        /// Each step awaits a symbol, moves to the next state and recurses until it reaches a final
        /// state. A symbol with no transition throws DravirixNetException.
        /// </summary>
        public async System.Threading.Tasks.Task<T1> Process()
        {
            // The machine's initial state doubles as the current state. After Process returns, the
            // shared machine is left in the final state, so another Process call on it returns at
            // once.
            var processState = _stateMachine.InitialState;
            if (_stateMachine.IsFinal(processState))
                return processState;

            // Example with transitions (A,x)->B and (B,y)->C and final state C: from A the
            // subclass returns x and the state becomes B; the recursive call asks for y, moves to
            // C and returns C. Each step adds one nested await.
            var step = await PermitNextStep(processState);
            var nextState = GetState(processState, step);
            // With the base implementation, the membership check passes for the end state because
            // a transition was only accepted when both of its states were in the state set.
            InitStateMachine(nextState);

            return await Process();
        }

        protected T1 GetState(T1 state, T2 symbol)
        {
            var transition = _stateMachine.FindTransitition(state, symbol);

            if (transition == null)
                throw new DravirixNetException("No transitions for current state " + state + " and symbol " + symbol);
            return transition.EndState;
        }

        public abstract System.Threading.Tasks.Task<T2> PermitNextStep(T1 state);

        public T1 State
        {
            get { return _stateMachine.InitialState; }
        }
    }

    public class StateTransition<T1, T2>
    {
        public T1 CurrentState { get; private set; }
        public T2 Command { get; private set; }

        public StateTransition(T1 currentState, T2 command)
        {
            CurrentState = currentState;
            Command = command;
        }

        public override int GetHashCode()
        {
            return 17 + 31 * CurrentState.GetHashCode() + 31 * Command.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            StateTransition<T1, T2> other = obj as StateTransition<T1, T2>;
            if (other == null)
                return false;
            return this.CurrentState.Equals(other.CurrentState) 
                && this.Command.Equals(other.Command);
        }
    }

    public abstract class StateMashine<T1, T2> : IStateMashine<T1, T2>
    {
        public StateMashine(T1 initialState, IEnumerable<T1> finalStates)
        {
            CurrentState = initialState;
            FinalStates = finalStates;
        }

        public T1 CurrentState { get; protected set; }
        public T2 CurrentCommand { get; protected set; }
        public IEnumerable<T1> FinalStates { get; private set; }

        public virtual Dictionary<StateTransition<T1, T2>, T1> Transitions { get; protected set; }

        /// <summary>
        /// Records the command but leaves CurrentState as it is; MoveNext commits the result.
        /// Throws if Transitions has no entry for the current state and command, and throws
        /// NullReferenceException if a subclass never assigned Transitions.
        /// </summary>
        public virtual T1 GetNext(T2 command)
        {
            CurrentCommand = command;
            var transition = new StateTransition<T1, T2>(CurrentState, CurrentCommand);            
            T1 nextState;
            if (!Transitions.TryGetValue(transition, out nextState))
                throw new Exception("Invalid transition: " + CurrentState  + " -> " + CurrentCommand );
            return nextState;
        }

        public T1 MoveNext(T2 command)
        {
            CurrentState = GetNext(command);
            return CurrentState;
        }

        /// <summary>
        /// Defaults to false; subclasses may override it.
        /// </summary>
        public virtual bool IsReady { get { return false; } }

        public abstract T1 GetState(object value);
    }
}
