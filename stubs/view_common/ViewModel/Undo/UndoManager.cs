// Stand-in for the view_common library, written from its callers in the property editor.
using System;
using System.Collections.Generic;

namespace Stingray.ViewModel.Undo
{
    /// <summary>
    /// Keeps the undo and redo steps. An action registered while Undo runs becomes the redo step,
    /// one registered while Redo runs an undo step again, and one registered outside both clears
    /// the redo steps.
    /// </summary>
    public class UndoManager
    {
        public void RegisterUndoAction(string name, Action undo_action)
        {
            if (_suppressions > 0)
            {
                return;
            }
            if (_replaying == _undo_steps)
            {
                _redo_steps.Push(Tuple.Create(name, undo_action));
                return;
            }
            if (_replaying == null)
            {
                _redo_steps.Clear();
            }
            _undo_steps.Push(Tuple.Create(name, undo_action));
        }

        /// <summary>
        /// The name of the step that Undo would revert, or null when there is none.
        /// </summary>
        public string UndoActionName => _undo_steps.Count == 0 ? null : _undo_steps.Peek().Item1;

        public void Undo() => Replay(_undo_steps);

        public void Redo() => Replay(_redo_steps);

        private void Replay(Stack<Tuple<string, Action>> steps)
        {
            if (steps.Count == 0)
            {
                return;
            }
            _replaying = steps;
            try { steps.Pop().Item2(); }
            finally { _replaying = null; }
        }

        internal int _suppressions;
        // The steps that Undo or Redo is running, else null.
        private Stack<Tuple<string, Action>> _replaying;
        private readonly Stack<Tuple<string, Action>> _undo_steps = new Stack<Tuple<string, Action>>();
        private readonly Stack<Tuple<string, Action>> _redo_steps = new Stack<Tuple<string, Action>>();
    }

    /// <summary>
    /// While alive, the manager ignores registrations. A null manager is allowed.
    /// </summary>
    public sealed class UndoRegistrationSupressor : IDisposable
    {
        public UndoRegistrationSupressor(UndoManager undo_manager)
        {
            _undo_manager = undo_manager;
            if (_undo_manager != null)
            {
                _undo_manager._suppressions++;
            }
        }

        public void Dispose()
        {
            if (_undo_manager != null)
            {
                _undo_manager._suppressions--;
                _undo_manager = null;
            }
        }

        private UndoManager _undo_manager;
    }
}
