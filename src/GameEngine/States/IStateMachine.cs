/*
 * Declares a stack-style contract over State objects: Push, Pop and PopTo change Current, and
 * Update, FixedUpdate, commands and buttons are passed in.
 */
using GameEngine.Commands;

namespace GameEngine.States {
	public interface IStateMachine {
		bool IsModal { get; }
		void Push(State state);
		State Pop();
		State Current {get;}
		void PopTo(State state);
		void Update();
		void FixedUpdate();
		void SendCommand(Command command);
		void SendButton<TEnum>(TEnum button,int value=0) where TEnum : struct, System.IConvertible, System.IFormattable, System.IComparable;
	}
}
