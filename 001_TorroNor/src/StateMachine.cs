/*
 * Base for state machines whose states are keyed by enum value, each with start, update and end
 * callbacks and an animation name. setState runs the current state's end, switches, then runs the
 * new state's start; update forwards to the current state's update. Until the first setState the
 * machine sits in a shared inactive state whose callbacks do nothing.
 */
using System;
using System.Collections.Generic;

public abstract class StateMachine
{

	private class State
	{
		public Enum id;
		public StateMachine.stateFunction start;
		public StateMachine.stateFunction update;
		public StateMachine.stateFunction end;
		public String mainAnim;
		
		private static State inactive;
		
		public static State Inactive
		{
			get
			{
				// The inactive id belongs to a private enum, so no caller's id equals it and the
				// first setState always switches.
				if( inactive == null ) { inactive = new State( State.Asd.INACTIVE, doNothing, doNothing, doNothing, string.Empty ); }
				return inactive;
			}
		}
		private static void doNothing() {}
		
		private enum Asd {
			INACTIVE
		};
		
		public State( Enum id, StateMachine.stateFunction start, StateMachine.stateFunction update, StateMachine.stateFunction end, String mainAnim )
		{
			this.id = id;
			this.start = start;
			this.update = update;
			this.end = end;
			this.mainAnim = mainAnim;
		}
	}
	
	private Dictionary<Enum, State> states = new Dictionary<Enum, State>();
	
	public delegate void stateFunction();
	
	private State currentState = State.Inactive;
	
	protected StateMachine() {}
	
	public void addState(Enum id, stateFunction start, stateFunction update, stateFunction end, String metadata)
	{
		// Adding the same id twice throws, as dictionary keys must be unique.
		states.Add (id, new State(id, start, update, end, metadata));
	}
	
	public void setState(Enum state)
	{
		// Ids are compared by type and value, as the states are keyed.
		if(state.Equals(currentState.id)) {
			return;
		}
		
		currentState.end();
		// An unregistered id throws here, after the old state's end has already run.
		currentState = states[state];
		currentState.start();
	}
	
	public void update()
	{
		currentState.update();
	}
	
	public Enum currentStateId { get { return currentState.id; } }
	public string mainAnim { get { return currentState.mainAnim; } }
}
