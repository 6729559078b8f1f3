/*
 * Tracks event subscriptions per text element so they can be undone together. AttachEvent runs
 * detach, then attach, and stores the detach action under its source element. When the document's
 * TextChanged reports old elements, their stored detach actions run and their entries are removed.
 * Clean runs every stored detach action and empties the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace C1.Silverlight.RichTextBox.Documents
{
	class DocumentMonitor
	{
		internal Dictionary<C1TextElement, List<Action>> _detachEvents = new Dictionary<C1TextElement, List<Action>>();

		public DocumentMonitor(C1Document document)
		{
			// The document's own handler is registered the same way, so Clean also unsubscribes
			// it.
			AttachEvent(document,
				() => document.TextChanged += OnTextChanged,
				() => document.TextChanged -= OnTextChanged);
		}

		public void Clean()
		{
			foreach (var d in _detachEvents.Values.SelectMany(l => l))
				d();
			_detachEvents.Clear();
		}

		public void AttachEvent(C1TextElement source, Action attach, Action detach)
		{
			// Detaching first keeps a repeated AttachEvent for the same handler from subscribing
			// twice; the extra stored detach action then has nothing to remove.
			detach();
			attach();

			List<Action> detachActions;
			if (!_detachEvents.TryGetValue(source, out detachActions))
			{
				detachActions = new List<Action>();
				_detachEvents.Add(source, detachActions);
			}
			detachActions.Add(detach);
		}

		public void CleanEvents(IEnumerable<C1TextElement> elements)
		{
			foreach (var el in elements)
			{
				List<Action> actions;
				if (_detachEvents.TryGetValue(el, out actions))
				{
					foreach (var action in actions)
						action();
					_detachEvents.Remove(el);
				}
			}
		}

		private void OnTextChanged(object sender, C1TextChangedEventArgs args)
		{
			CleanEvents(args.OldElements);
		}
	}
}
