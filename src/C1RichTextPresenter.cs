/*
 * Hosts a rich text editor's rendered content on a template Canvas named "Content" and hands
 * measuring and painting to a Source object. Assigning Source makes the presenter register itself
 * as the source's Instance and request a new measure. Measure is answered by the source, and
 * arrange asks the source to paint within the last computed visible rectangle. On each layout
 * pass, if the control sits under the application root visual or inside an open popup, it
 * recomputes that rectangle from its ancestors' clips. The _clip field is written by the layout
 * handler and read by ArrangeOverride.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Globalization;
using System.ComponentModel;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Renders the content of a rich text editor.
    /// </summary>
    [TemplatePart(Name = ContentElementName, Type = typeof(Canvas))]
    public class C1RichTextPresenter : Control
    {
        internal const string ContentElementName = "Content";

        internal bool _isLoaded;
        internal Canvas _elementContent;
        /// <summary>
        /// Visible part of this control in its own coordinates; it holds the default Rect until a
        /// layout update computes one.
        /// </summary>
        private Rect _clip;

        public C1RichTextPresenterSource Source
        {
            get { return (C1RichTextPresenterSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public static readonly DependencyProperty SourceProperty = 
            DependencyProperty.Register("Source", typeof(C1RichTextPresenterSource), typeof(C1RichTextPresenter), new PropertyMetadata(OnSourcePropertyChanged));

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "newValue")]
        static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            C1RichTextPresenter c = d as C1RichTextPresenter;
            C1RichTextPresenterSource oldValue = (C1RichTextPresenterSource)e.OldValue;
            // Only the old value is passed on; OnSourceChanged reads the new one from the Source
            // property.
            c.OnSourceChanged(oldValue);
        }

        public C1RichTextPresenter()
        {
            this.DefaultStyleKey = typeof(C1RichTextPresenter);
            SetCustomDefaultValues();
        }

        public override void OnApplyTemplate()
        {
            string errors = string.Empty;
            base.OnApplyTemplate();

            this._isLoaded = true;
            // Because required is true, a missing or wrongly typed "Content" part adds text to
            // errors.
            this._elementContent = this.GetTemplateChild<Canvas>(ContentElementName, true, ref errors);

            // In design mode template errors are ignored, so _elementContent can stay null there.
            if (!string.IsNullOrEmpty(errors) && !DesignerProperties.GetIsInDesignMode(this))
            {
                throw new InvalidOperationException(string.Format(
                    CultureInfo.InvariantCulture, 
                    "Template cannot be applied to {0}.\nDetails: {1}", 
                    this.GetType().Name, errors));
            }
        }

        /// <summary>
        /// Returns null when the child is absent or not a T, after the helper has recorded any
        /// problem in errors.
        /// </summary>
        private T GetTemplateChild<T>(string childName, bool required, ref string errors) where T : class
        {
            System.Windows.DependencyObject templateChild = base.GetTemplateChild(childName);
            ApplyTemplateHelper.VerifyTemplateChild(
                typeof(T), "template part", childName, templateChild, required, ref errors);
            return templateChild as T;
        }

        private static T GetTemplateChildResource<T>(
            FrameworkElement root, string resourceName, bool required, ref string errors) where T : class
        {
            // Looks only in root's own Resources dictionary.
            object child = root.Resources[resourceName];
            ApplyTemplateHelper.VerifyTemplateChild(
                typeof(T), "resource", resourceName, child, required, ref errors);
            return child as T;
        }

        private static Storyboard GetTemplateChildResource(
            FrameworkElement root, string resourceName, bool required, ref string errors)
        {
            return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
        }

        private void SetCustomDefaultValues()
        {
            // Subscribed once in the constructor, so OnLayoutUpdated runs after every layout pass
            // for the control's lifetime.
            LayoutUpdated += OnLayoutUpdated;
        }

        internal Canvas Content
        {
            get { return _elementContent; }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "old")]
        void OnSourceChanged(C1RichTextPresenterSource old)
        {
            if (this.Source != null)
            {
                // Links the source back to this presenter so it can reach the control it renders
                // into.
                this.Source.Instance = this;
            }

            // Forces MeasureOverride to run again and ask the new source for its size.
            this.InvalidateMeasure();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (this.Source != null)
            {
                // The desired size comes wholly from the source; the base size is used only when
                // there is no source.
                return this.Source.Measure(availableSize);
            }
            else
            {
                return base.MeasureOverride(availableSize);
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (this.Source != null)
            {
                // Paints with the clip from the last layout update, so a changed clip is applied
                // on the next arrange.
                this.Source.Paint(_clip);
            }

            return base.ArrangeOverride(finalSize);
        }

        void OnLayoutUpdated(object sender, EventArgs args)
        {
            if (this.Source != null)
            {
                // if we don't have parent (this is not completly loaded)
                // or we are inside of popup we should repaint it
                FrameworkElement p = this.GetAllParents().LastOrDefault();
                // The outermost ancestor is either the root visual, meaning the control is in the
                // live tree, or a child of an open Popup.
                if (p == Application.Current.RootVisual
                || (p != null && p.Parent is Popup && (p.Parent as Popup).IsOpen))
                {
                    Rect clip = GetAccumulatedClip(this);
                    // A repaint is scheduled only when the visible rectangle changed, while
                    // Source.LayoutUpdated runs on every pass.
                    if (clip != _clip)
                    {
                        _clip = clip;
                        this.Source.SchedulePaint();
                    }
                }
                this.Source.LayoutUpdated();
            }
        }

        /// <summary>
        /// Starts from the root's full size and walks from the outermost ancestor down to element,
        /// moving the rectangle into each element's coordinates and narrowing it by that element's
        /// clips, then clamps it to element's size: with X -10, Width 40 and ActualWidth 30, the
        /// result is X 0, Width 30.
        /// </summary>
        private static Rect GetAccumulatedClip(FrameworkElement element)
        {
            Rect accumClip = new Rect();
            var root = (FrameworkElement)PlatformIndependent.C1GetRootVisual(element);
            accumClip = new Rect(0, 0, root.ActualWidth, root.ActualHeight);
            // Intersects in place: (0,0,100,100) with (50,20,80,200) gives right 100, bottom 100,
            // then (50,20,50,80); disjoint rectangles give zero width or height.
            Action<Rect> intersect = delegate(Rect clip)
                {
                    var right = Math.Min(accumClip.Right, clip.Right);
                    var bottom = Math.Min(accumClip.Bottom, clip.Bottom);
                    accumClip.X = Math.Max(accumClip.X, clip.X);
                    accumClip.Y = Math.Max(accumClip.Y, clip.Y);
                    accumClip.Width = Math.Max(right - accumClip.X, 0);
                    accumClip.Height = Math.Max(bottom - accumClip.Y, 0);
                };

            FrameworkElement prev = null;
            // Appending element last makes the walk end in element's own coordinate space.
            foreach (var current in element.GetAllParents().Reverse().Concat(new[] { element }))
            {
                if (prev != null)
                {
                    // TransformBounds returns axis-aligned bounds, so a rotated ancestor widens
                    // the rectangle rather than rotating it.
                    accumClip = prev.TransformToVisual(current).TransformBounds(accumClip);
                }
                if (current.Clip != null)
                {
                    intersect(current.Clip.Bounds);
                }
                // The layout clip is the one layout applies when an element is larger than the
                // slot it was given.
                Geometry layoutClip = LayoutInformation.GetLayoutClip(current);
                if (layoutClip != null)
                {
                    intersect(layoutClip.Bounds);
                }
                // Kept so the next step can transform from this element into its child's
                // coordinates.
                prev = current;
            }

            // clip to editor's size
            return new Rect
            {
                X = Math.Max(0, Math.Min(element.ActualWidth, accumClip.X)),
                Y = Math.Max(0, Math.Min(element.ActualHeight, accumClip.Y)),
                Width = Math.Max(0, Math.Min(element.ActualWidth, accumClip.Width + accumClip.X)) - Math.Max(0, Math.Min(element.ActualWidth, accumClip.X)),
                Height = Math.Max(0, Math.Min(element.ActualHeight, accumClip.Height + accumClip.Y)) - Math.Max(0, Math.Min(element.ActualHeight, accumClip.Y))
            };
        }
    }
}
