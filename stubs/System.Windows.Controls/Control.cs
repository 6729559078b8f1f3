// Stand-in for Silverlight: a control whose look comes from a template.
using System.Collections.Generic;
using System.Windows.Input;

namespace System.Windows.Controls
{
    /// <summary>
    /// Before its first measure the control builds its visual tree from Template, or else from
    /// the default style for DefaultStyleKey in that type's assembly (themes/generic.xaml), then
    /// calls OnApplyTemplate. The template root is measured and arranged at the control's size.
    /// </summary>
    public class Control : FrameworkElement
    {
        private ControlTemplate _template;
        private FrameworkElement _templateRoot;
        private readonly Dictionary<string, DependencyObject> _templateParts = new Dictionary<string, DependencyObject>();

        protected object DefaultStyleKey { get; set; }

        public ControlTemplate Template
        {
            get { return _template; }
            set
            {
                _template = value;
                if (_templateRoot != null)
                {
                    _templateRoot.VisualParent = null;
                    _templateRoot = null;
                }
                InvalidateMeasure();
            }
        }

        public bool ApplyTemplate()
        {
            if (_templateRoot != null)
            {
                return false;
            }
            if (_template == null && DefaultStyleKey is Type type)
            {
                _template = GenericXaml.FindTemplate(type);
            }
            if (_template == null)
            {
                return false;
            }
            _templateParts.Clear();
            _templateRoot = _template.LoadContent(_templateParts);
            _templateRoot.VisualParent = this;
            OnApplyTemplate();
            return true;
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            DependencyObject child;
            return _templateParts.TryGetValue(childName, out child) ? child : null;
        }

        internal FrameworkElement TemplateRoot
        {
            get { return _templateRoot; }
        }

        /// <summary>
        /// Moves the keyboard focus here: LostFocus and GotFocus bubble from the old and the new
        /// focused element.
        /// </summary>
        public bool Focus()
        {
            InputManager.Focus(this);
            return true;
        }

        // The input methods are called by InputManager as each event bubbles through the control.
        protected internal virtual void OnKeyDown(KeyEventArgs e)
        {
        }

        protected internal virtual void OnGotFocus(RoutedEventArgs e)
        {
        }

        protected internal virtual void OnLostFocus(RoutedEventArgs e)
        {
        }

        protected internal virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
        }

        protected internal virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
        }

        protected internal virtual void OnMouseMove(MouseEventArgs e)
        {
        }

        protected internal virtual void OnMouseLeave(MouseEventArgs e)
        {
        }

        internal override Size MeasureCore(Size availableSize)
        {
            ApplyTemplate();
            return base.MeasureCore(availableSize);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (_templateRoot == null)
            {
                return new Size();
            }
            _templateRoot.Measure(availableSize);
            return _templateRoot.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (_templateRoot != null)
            {
                _templateRoot.Arrange(new Rect(new Point(), finalSize));
            }
            return finalSize;
        }
    }
}
