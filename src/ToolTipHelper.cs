/*
 * Shows one automatic tooltip at a time, driven by mouse enter and leave calls on shared static
 * state. Entering a new element arms a 400 ms timer, or opens at once if the previous tooltip
 * closed within 100 ms. An open tooltip closes after 5 s, or on any close event except a listed
 * key such as an arrow or Page Up. Once one has closed, none opens again until the mouse leaves.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using System.Linq;

namespace C1.Silverlight.RichTextBox {
	internal static class ToolTipHelper {
		const int _betweenShowDelay = 100;
		const int _initialShowDelay = 400;
		const int _showDuration = 5000;

		static Key[] _specialKeys = new Key[] { Key.Alt, Key.Back, Key.Delete, Key.Down,
			Key.End, Key.Home, Key.Insert, Key.Left, Key.PageDown, Key.PageUp,
			Key.Right, Key.Space, Key.Up };

		static DispatcherTimer _openTimer = null;
		static DispatcherTimer _closeTimer = null;
		static ToolTip _currentToolTip = null;
		static object _owner = null;
		static object _lastEnterSource = null;
		static bool _shouldOpenAgain = true;
		static DateTime _lastToolTipClosedTime = DateTime.MinValue;

		public static void CloseToolTip(EventArgs e) {
			if (_openTimer != null) {
				if (_currentToolTip == null) {
					_openTimer.Stop();
					_owner = null;
					_lastEnterSource = null;
				} else {
					KeyEventArgs key = e as KeyEventArgs;
					if (key == null || !_specialKeys.Contains(key.Key))
						CloseAutomaticToolTip();
				}
			}
		}

		public static void OnMouseEnter(object element, object content) {
			// Re-entering the same element does nothing; a null element while a tooltip is shown
			// keeps that tooltip open.
			if (_lastEnterSource == null || _lastEnterSource != element) {
				if (_currentToolTip != null) {
					if (element != null)
						CloseAutomaticToolTip();
					else
						return;
				}

				_owner = element;
				_lastEnterSource = element;
				if (DateTime.Now - _lastToolTipClosedTime <= TimeSpan.FromMilliseconds(_betweenShowDelay))
					OpenAutomaticToolTip(content);
				else {
					// The old timer is stopped because its handler captures the earlier content
					// and would still open it.
					if (_openTimer != null)
						_openTimer.Stop();

					_openTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(_initialShowDelay) };
					_openTimer.Tick += (s, e) => OpenAutomaticToolTip(content);
					_openTimer.Start();
				}
			}
		}

		public static void OnMouseLeave() {
			if (_currentToolTip == null) {
				_openTimer.Stop();
				_owner = null;
				_lastEnterSource = null;
			}
			else
				CloseAutomaticToolTip();
			_shouldOpenAgain = true;
		}

		static void OpenAutomaticToolTip(object content) {
			if (_shouldOpenAgain) {
				_openTimer.Stop();

				if (_owner != null) {
					// A ToolTip passed as content is shown as it is; anything else is wrapped in a
					// new ToolTip.
					_currentToolTip = content is ToolTip ? content as ToolTip : new ToolTip { Content = content };
					_currentToolTip.IsOpen = true;

					if (_closeTimer == null) {
						_closeTimer = new DispatcherTimer();
						_closeTimer.Tick += (s, e) => CloseAutomaticToolTip();
					}

					_closeTimer.Interval = TimeSpan.FromMilliseconds(_showDuration);
					_closeTimer.Start();
				}
			}
		}

		static void CloseAutomaticToolTip() {
			_closeTimer.Stop();
			_currentToolTip.IsOpen = false;
			_currentToolTip = null;
			_owner = null;
			_lastEnterSource = null;
			_lastToolTipClosedTime = DateTime.Now;
			// Blocks pending opens until OnMouseLeave sets the flag again.
			_shouldOpenAgain = false; 
		}
	}
}
