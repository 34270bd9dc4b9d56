using System.Collections.Generic;

namespace OPlanner
{
	// Keeps snapshots of the editor state (OCurrentInfoBase.Clone) to undo and redo changes
	public class UndoRedo
	{
		// each step holds the text of the change and the state before (undo) or after (redo) it
		Stack<KeyValuePair<string, OCurrentInfoBase>> undoSteps;
		Stack<KeyValuePair<string, OCurrentInfoBase>> redoSteps;

		public UndoRedo()
		{
			undoSteps = new Stack<KeyValuePair<string, OCurrentInfoBase>>();
			redoSteps = new Stack<KeyValuePair<string, OCurrentInfoBase>>();
		}

		// Called before a change: keeps the state as it is, and forgets what could be redone
		public void SaveData(OCurrentInfo current, string changeInfo)
		{
			undoSteps.Push(new KeyValuePair<string, OCurrentInfoBase>(changeInfo, current.Clone()));
			// A new change makes the states kept for redo stale.
			redoSteps.Clear();
		}

		// Returns the state before the last change; the current state can be redone
		public OCurrentInfoBase Undo(OCurrentInfo current)
		{
			// Pop throws InvalidOperationException on an empty stack, so check CanUndo first.
			KeyValuePair<string, OCurrentInfoBase> step = undoSteps.Pop();
			// The redo step keeps the text of the undone step, so the same label shows both ways.
			redoSteps.Push(new KeyValuePair<string, OCurrentInfoBase>(step.Key, current.Clone()));
			return step.Value;
		}

		// Returns the state after the last undone change; the current state can be undone
		public OCurrentInfoBase Redo(OCurrentInfo current)
		{
			// Pop throws on an empty stack, so check CanRedo first.
			KeyValuePair<string, OCurrentInfoBase> step = redoSteps.Pop();
			undoSteps.Push(new KeyValuePair<string, OCurrentInfoBase>(step.Key, current.Clone()));
			return step.Value;
		}

		public bool CanUndo
		{
			get { return undoSteps.Count > 0; }
		}

		public bool CanRedo
		{
			get { return redoSteps.Count > 0; }
		}

		public string UndoText
		{
			// Peek throws on an empty stack; read this only when CanUndo is true.
			get { return undoSteps.Peek().Key; }
		}

		public string RedoText
		{
			// Peek throws on an empty stack; read this only when CanRedo is true.
			get { return redoSteps.Peek().Key; }
		}

		public void Clear()
		{
			undoSteps.Clear();
			redoSteps.Clear();
		}
	}
}
