// Toolkit replacement (BGC.StateMachine): states with enter, exit and update actions, and a machine
// that moves between them when a transition's conditions hold. A trigger fired inside an enter
// action acts on the state just entered.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BGC.StateMachine
{
    public abstract class State
    {
        public string Name { get; }

        protected State(string name) => Name = name;

        protected internal abstract void OnEnter();
        protected internal abstract void OnExit();
        protected internal abstract void OnUpdate();
    }

    public class UpdatingLambdaState : State
    {
        private readonly Action enter, exit, update;

        public UpdatingLambdaState(string name, Action enter, Action exit = null, Action update = null) : base(name)
        {
            this.enter = enter;
            this.exit = exit;
            this.update = update;
        }

        protected internal override void OnEnter() => enter?.Invoke();
        protected internal override void OnExit() => exit?.Invoke();
        protected internal override void OnUpdate() => update?.Invoke();
    }

    /// <summary>
    /// Holds for its trigger being fired, or for a bool having its value.
    /// </summary>
    public class TransitionCondition
    {
        internal readonly object Trigger;
        internal readonly Func<bool> Holds;

        internal TransitionCondition(object trigger, Func<bool> holds)
        {
            Trigger = trigger;
            Holds = holds;
        }
    }

    public class StateMachine<TBool, TTrigger> where TBool : Enum where TTrigger : Enum
    {
        private class Transition
        {
            public State From, To;
            public TransitionCondition[] Conditions;
        }

        private readonly bool verbose;
        private readonly List<Transition> transitions = new List<Transition>();
        private readonly Dictionary<TBool, bool> bools = new Dictionary<TBool, bool>();
        private State entryState;

        public State CurrentState { get; private set; }

        public StateMachine(bool verbose = false) => this.verbose = verbose;

        public void AddEntryState(State state) => entryState = state;

        public void AddState(State state) { }

        public void AddTransition(State from, State to, params TransitionCondition[] conditions) =>
            transitions.Add(new Transition { From = from, To = to, Conditions = conditions });

        public TransitionCondition CreateTriggerCondition(TTrigger trigger) => new TransitionCondition(trigger, () => true);

        public TransitionCondition CreateBoolCondition(TBool key, bool value) =>
            new TransitionCondition(null, () => bools.TryGetValue(key, out bool set) && set == value);

        public void SetBool(TBool key, bool value) => bools[key] = value;

        public void Start() => Enter(entryState);

        public void Update() => CurrentState?.OnUpdate();

        /// <summary>
        /// Takes the first transition out of the current state whose trigger this is and whose bools
        /// hold; a transition to the same state runs its exit and enter again.
        /// </summary>
        public void ActivateTriggerImmediate(TTrigger trigger)
        {
            Transition transition = transitions.FirstOrDefault(t => t.From == CurrentState &&
                t.Conditions.All(c => (c.Trigger == null || Equals(c.Trigger, trigger)) && c.Holds()));
            if (transition == null)
            {
                if (verbose)
                {
                    Debug.Log($"Trigger {trigger} ignored in state {CurrentState?.Name}");
                }
                return;
            }
            CurrentState.OnExit();
            Enter(transition.To);
        }

        private void Enter(State state)
        {
            if (verbose)
            {
                Debug.Log($"Entering state {state.Name}");
            }
            CurrentState = state;
            state.OnEnter();
        }
    }
}
