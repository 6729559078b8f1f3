/*
 * Records undo history by listening to the document's TextChanging event. Each change becomes an
 * Action holding its position as an offset from ContentStart and its undo and redo delegates.
 * Actions are collected in ActionGroups together with the selection before and after, stored as
 * start/end offsets. Outside a group each change gets its own ActionGroup; BeginGroup and
 * EndGroup, which nest through a depth counter and are wrapped by DocumentHistoryGroup, merge
 * changes into one ActionGroup. Undo and Redo pop an ActionGroup, replay it with recording
 * suppressed, restore the saved selection and move the group to the other stack. Any newly
 * recorded change empties the redo stack.
 */
namespace C1.Silverlight.RichTextBox.Documents
{
    using System.Collections.Generic;
    using System;

    public class DocumentHistory
    {

        private Stack<ActionGroup> _undos = new Stack<ActionGroup>();
        private Stack<ActionGroup> _redos = new Stack<ActionGroup>();
        private C1Document _document;
        /// <summary>
        /// Set while replaying, so the document changes made by undo and redo callbacks are not
        /// recorded as new history.
        /// </summary>
        private bool _ignoreChanges;
        /// <summary>
        /// _grouping is the BeginGroup nesting depth. _groupCreated tells whether the current
        /// outermost group has pushed its ActionGroup yet.
        /// </summary>
        private int _grouping;
        private bool _groupCreated;
        private Func<C1TextRange> _getSelection;
        private Action<C1TextRange> _setSelection;

        internal DocumentHistory(C1Document document, Func<C1TextRange> getSelection, Action<C1TextRange> setSelection)
        {
            _document = document;
            _document.TextChanging += TextChanging;
            _getSelection = getSelection;
            _setSelection = setSelection;
        }

        public void Undo()
        {
            Do(_undos, _redos, (u, p) => u.Undo(p), g => g.SelectionBefore);
        }

        public void Redo()
        {
            Do(_redos, _undos, (r, p) => r.Redo(p), g => g.SelectionAfter);
        }

        public void BeginGroup()
        {
            // Only the outermost BeginGroup resets _groupCreated, so nested groups join the same
            // ActionGroup. Nothing is pushed until the first change arrives.
            _grouping++;
            if (_grouping == 1)
            {
                _groupCreated = false;
            }
        }

        public void EndGroup()
        {
            // Calls must pair with BeginGroup; DocumentHistoryGroup does this through using.
            _grouping--;
            // Groups are closed only when the outermost EndGroup brings the depth back to zero, and
            // only a group that recorded a change takes the selection.
            if (_grouping == 0 && _groupCreated)
            {
                if (_undos.Peek().Actions.Count == 0)
                {
                    _undos.Pop();
                }
                else
                {
                    var r = _getSelection();
                    _undos.Peek().SelectionAfter =
                        new int[] { _document.ContentStart.GetOffsetToPosition(r.Start), _document.ContentStart.GetOffsetToPosition(r.End) };
                }
            }
            // HistoryChanged is raised on every EndGroup, including nested ones.
            OnHistoryChanged();
        }

        public void Clear()
        {
            _undos.Clear();
            _redos.Clear();
            OnHistoryChanged();
        }

        public bool CanUndo
        {
            get { return _undos.Count > 0; }
        }

        public bool CanRedo
        {
            get { return _redos.Count > 0; }
        }

        public event EventHandler HistoryChanged;

        private void OnHistoryChanged()
        {
            if (HistoryChanged != null)
            {
                HistoryChanged(this, EventArgs.Empty);
            }
        }

        private void TextChanging(object sender, C1TextChangedEventArgs e)
        {
            if (_ignoreChanges)
            {
                return;
            }

            var action = new Action 
            { 
                Position = _document.ContentStart.GetOffsetToPosition(e.Range.Start),
                Redo = e.Redo,
                Undo = e.Undo,
            };

            // A new ActionGroup is started for every ungrouped change, and for the first change
            // inside a group. Later grouped changes are pushed onto that same ActionGroup.
            if (_grouping == 0 || !_groupCreated)
            {
                _groupCreated = true;
                var r = _getSelection();
                _undos.Push(new ActionGroup
                {
                    Actions = new Stack<Action>(),
                    SelectionBefore = new int[] { _document.ContentStart.GetOffsetToPosition(r.Start), _document.ContentStart.GetOffsetToPosition(r.End) },
                });
            }
            _undos.Peek().Actions.Push(action);


            // A new edit makes the redo history invalid.
            _redos.Clear();

            // The callback handed to e.OnChanged stores the selection on the top ActionGroup.
            // Inside a group, each change overwrites it and EndGroup writes the final value.
            e.OnChanged(() =>
                {
                    var r = _getSelection();
                    _undos.Peek().SelectionAfter = new int[] { _document.ContentStart.GetOffsetToPosition(r.Start), _document.ContentStart.GetOffsetToPosition(r.End) };
                    OnHistoryChanged();
                });
        }

        private void Do(Stack<ActionGroup> from, Stack<ActionGroup> to, Action<Action, C1TextPointer> act, Func<ActionGroup, int[]> getSelection)
        {
            if (from.Count == 0)
            {
                return;
            }
            _ignoreChanges = true;
            var group = from.Pop();
            var redoActions = new Stack<Action>();
            // Popping replays the most recent action first. Pushing onto redoActions reverses the
            // order: after recording A then B, undo runs B then A, and redo runs A then B.
            while (group.Actions.Count > 0)
            {
                var action = group.Actions.Pop();
                // Stored offsets are turned back into pointers against the document as it is at
                // replay time.
                act(action, _document.ContentStart.GetPositionAtOffset(action.Position));

                redoActions.Push(action);
            }
            _setSelection(new C1TextRange(
                _document.ContentStart.GetPositionAtOffset(getSelection(group)[0]),
                _document.ContentStart.GetPositionAtOffset(getSelection(group)[1])));
            group.Actions = redoActions;
            to.Push(group);
            _ignoreChanges = false;

            OnHistoryChanged();
        }

        /// <summary>
        /// Because this nested class has no type parameters, generic uses such as
        /// Action&lt;C1TextPointer&gt; still resolve to the System delegates.
        /// </summary>
        class Action
        {
            public int Position;
            public Action<C1TextPointer> Undo;
            public Action<C1TextPointer> Redo;
        }

        class ActionGroup
        {
            /// <summary>
            /// Each array holds the start and end offsets from ContentStart.
            /// </summary>
            public int[] SelectionBefore;
            public int[] SelectionAfter;
            public Stack<Action> Actions;
        }
    }

    /// <summary>
    /// Begins a history group on construction and ends it on Dispose, so a using block groups its
    /// changes. Dispose should run exactly once per instance.
    /// </summary>
    public sealed class DocumentHistoryGroup : IDisposable
    {
        private DocumentHistory _history;
        public DocumentHistoryGroup(DocumentHistory history)
        {
            _history = history;
            _history.BeginGroup();
        }

        public void Dispose()
        {
             _history.EndGroup();
        }
    }
}
