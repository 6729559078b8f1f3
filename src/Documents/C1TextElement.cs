using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Base of all document elements: a node of the tree with children, a local style whose
    /// inherited values come from the parent, and change events that bubble up to the root.
    /// Every change raises TextChanging before and TextChanged after, carrying a transform so
    /// positions follow the edit and undo/redo actions for the history.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public abstract class C1TextElement : IEnumerable<C1TextElement>
    {
        public static readonly StyleProperty FontFamilyProperty = StyleProperty.Create<FontFamily>(TextHelper.DefaultFontFamily, TextHelper.EncodeFamily, TextHelper.DecodeFamily);
        public static readonly StyleProperty FontSizeProperty = new StyleProperty(16.0);
        public static readonly StyleProperty FontStyleProperty = StyleProperty.Create<FontStyle>(FontStyles.Normal, TextHelper.EncodeStyle, TextHelper.DecodeStyle);
        public static readonly StyleProperty FontWeightProperty = StyleProperty.Create<FontWeight>(FontWeights.Normal, TextHelper.EncodeWeight, TextHelper.DecodeWeight);
        public static readonly StyleProperty ForegroundProperty = new StyleProperty(new SolidColorBrush(Colors.Black), true, false);
        public static readonly StyleProperty BackgroundProperty = new StyleProperty(null, false, false);
        public static readonly StyleProperty BorderBrushProperty = new StyleProperty(null, false, false);
        public static readonly StyleProperty BorderThicknessProperty = new StyleProperty(new Thickness(), false, true);
        public static readonly StyleProperty CornerRadiusProperty = new StyleProperty(new CornerRadius(), false, false);
        public static readonly StyleProperty PaddingProperty = new StyleProperty(new Thickness(), false, true);
        public static readonly StyleProperty MarginProperty = new StyleProperty(new Thickness(), false, true);
        public static readonly StyleProperty TextDecorationsProperty = new StyleProperty(null, true, false);
        // Inherited, so the runs of a superscript span are raised with it.
        public static readonly StyleProperty VerticalAlignmentProperty = new StyleProperty(C1VerticalAlignment.Baseline);
        public static readonly StyleProperty TextEffectProperty = new StyleProperty(null, true, false);
        public static readonly StyleProperty CursorProperty = new StyleProperty(null, true, false);
        // A multiple of the font size.
        static readonly StyleProperty LineHeightProperty = new StyleProperty(1.2);
        static readonly StyleProperty VisibilityProperty = new StyleProperty(C1Visibility.Visible, false, true);

        static int _lastId;
        int _index;
        C1TextElementStyle _style = new C1TextElementStyle();
        // Used while this element is a root: the newest generation of its tree.
        TextGeneration _generation;

        protected C1TextElement()
        {
            UniqueId = ++_lastId;
            Children = new C1ElementCollection<C1TextElement>(this);
        }

        #region Tree

        public C1ElementCollection<C1TextElement> Children { get; private set; }
        public C1TextElement Parent { get; internal set; }
        internal int UniqueId { get; private set; }
        public bool IsRoot { get { return Parent == null; } }
        public bool IsLeaf { get { return Children.Count == 0; } }

        /// <summary>
        /// The place in the parent's children. The last one found is tried first.
        /// </summary>
        public int Index
        {
            get
            {
                var children = Parent.Children;
                if (_index < 0 || _index >= children.Count || children[_index] != this)
                    _index = children.IndexOf(this);
                return _index;
            }
        }

        public C1TextElement Root
        {
            get
            {
                var el = this;
                while (el.Parent != null)
                    el = el.Parent;
                return el;
            }
        }

        /// <summary>
        /// The ancestors from the root down to the parent.
        /// </summary>
        public List<C1TextElement> GetParents()
        {
            var parents = new List<C1TextElement>();
            for (var el = Parent; el != null; el = el.Parent)
                parents.Insert(0, el);
            return parents;
        }

        /// <summary>
        /// The other elements of the tree in document order (by start tag): those after this one,
        /// its descendants first, or those before it, nearest first.
        /// </summary>
        public IEnumerable<C1TextElement> Enumerate(LogicalDirection direction)
        {
            var el = this;
            while ((el = direction == LogicalDirection.Forward ? el.Next() : el.Previous()) != null)
                yield return el;
        }

        C1TextElement Next()
        {
            if (Children.Count > 0)
                return Children[0];
            for (var el = this; el.Parent != null; el = el.Parent)
            {
                int i = el.Index + 1;
                if (i < el.Parent.Children.Count)
                    return el.Parent.Children[i];
            }
            return null;
        }

        C1TextElement Previous()
        {
            if (Parent == null)
                return null;
            int i = Index;
            if (i == 0)
                return Parent;
            var el = Parent.Children[i - 1];
            while (el.Children.Count > 0)
                el = el.Children[el.Children.Count - 1];
            return el;
        }

        internal C1TextElement FindUniqueId(int id)
        {
            return UniqueId == id ? this : Children.Select(c => c.FindUniqueId(id)).FirstOrDefault(c => c != null);
        }

        public virtual bool IsValidChild(Type type)
        {
            return false;
        }

        public IEnumerator<C1TextElement> GetEnumerator()
        {
            return Children.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Content

        public virtual C1TextPointer ContentStart { get { return new C1TextPointer(this, 0); } }
        public virtual C1TextPointer ContentEnd { get { return new C1TextPointer(this, Children.Count); } }
        public C1TextRange ContentRange { get { return new C1TextRange(ContentStart, ContentEnd); } }

        /// <summary>
        /// ContentEnd.Offset, read without making a pointer.
        /// </summary>
        internal virtual int ContentLength { get { return Children.Count > 0 ? Children.Count : ContentEnd.Offset; } }

        /// <summary>
        /// True when a character or an object lies inside; tags alone do not count.
        /// </summary>
        public bool HasContent { get { return ContentStart.DistanceTo(ContentEnd) > 0; } }
        public bool IsCollapsed { get { return Visibility == C1Visibility.Collapsed; } }

        /// <summary>
        /// The symbol at index: for a container the start tag of that child.
        /// </summary>
        internal virtual object GetContent(int index)
        {
            return new StartTag(Children[index]);
        }

        internal virtual object GetContent(int start, int count)
        {
            return null;
        }

        internal virtual void SetContent(int index, object content)
        {
        }

        /// <summary>
        /// Appends the content from offset on to target and takes it from this element, without
        /// events; Split and JoinSibling record the move as one change.
        /// </summary>
        internal virtual void MoveContent(C1TextElement target, int offset)
        {
            while (Children.Count > offset)
            {
                var child = Children.Raw[offset];
                Children.Raw.RemoveAt(offset);
                target.Adopt(target.Children.Count, child);
            }
        }

        #endregion

        #region Editing

        /// <summary>
        /// Raises one change of this element around apply. start and end give the changed range
        /// before the change; its pointers follow the transform so it covers the result after.
        /// </summary>
        internal void Change(TextChangedAction action, C1TextPointer start, C1TextPointer end, TextTransform transform,
            Action<C1TextPointer> undo, Action<C1TextPointer> redo, Action apply)
        {
            var e = new C1TextChangedEventArgs(this, action, new C1TextRange(start, end), transform, undo, redo);
            OnTextChanging(e);
            apply();
            OnTextChanged(e);
        }

        // Puts child at index without events, and renews the parent links of its children, which a
        // join may have handed to another element while they stayed in this list.
        void Adopt(int index, C1TextElement child)
        {
            Children.Raw.Insert(index, child);
            child.Parent = this;
            foreach (var c in child.Children)
                c.Parent = child;
        }

        internal void InsertChild(int index, C1TextElement child)
        {
            Change(TextChangedAction.Add, new C1TextPointer(this, index), new C1TextPointer(this, index) { InsertBefore = true },
                new InsertTransform(this, index, 1),
                p => p.Element.Remove(p.Offset, 1), p => p.Element.Children.Insert(p.Offset, child),
                () => Adopt(index, child));
        }

        internal void ReplaceChild(int index, C1TextElement child)
        {
            var old = Children[index];
            Change(TextChangedAction.Replace, new C1TextPointer(this, index), new C1TextPointer(this, index + 1) { InsertBefore = true },
                new ReplaceTransform(this, index, new[] { old }),
                p => p.Element.Children[p.Offset] = old, p => p.Element.Children[p.Offset] = child,
                () =>
                {
                    Children.Raw.RemoveAt(index);
                    old.Parent = null;
                    Adopt(index, child);
                });
        }

        public void Remove()
        {
            Parent.Remove(Index, 1);
        }

        /// <summary>
        /// Removes count children from index; a run removes characters.
        /// </summary>
        public virtual void Remove(int index, int count)
        {
            RemoveChildren(index, count);
        }

        internal void RemoveChildren(int index, int count)
        {
            var removed = Children.Skip(index).Take(count).ToList();
            Change(TextChangedAction.Remove, new C1TextPointer(this, index), new C1TextPointer(this, index + count),
                new RemoveTransform(this, index, count, removed),
                p =>
                {
                    var el = p.Element;
                    int offset = p.Offset;
                    for (int i = 0; i < removed.Count; i++)
                        el.Children.Insert(offset + i, removed[i]);
                },
                p => p.Element.Remove(p.Offset, count),
                () =>
                {
                    foreach (var el in removed)
                    {
                        Children.Raw.RemoveAt(index);
                        el.Parent = null;
                    }
                });
        }

        public C1TextPointer Split(int offset)
        {
            return Split(offset, false);
        }

        /// <summary>
        /// Keeps the content before offset and moves the rest into a new sibling of the same type
        /// and style placed after this element. Returns the position between the two in the parent.
        /// At an edge nothing is split unless splitEdges is set, which makes an empty piece.
        /// </summary>
        public virtual C1TextPointer Split(int offset, bool splitEdges)
        {
            if (!splitEdges && (offset == 0 || offset == ContentLength))
                return new C1TextPointer(Parent, offset == 0 ? Index : Index + 1);
            SplitInto(offset, ShallowClone());
            return new C1TextPointer(Parent, Index + 1);
        }

        // Redo splits into the same sibling again, so later recorded actions that hold it stay valid.
        void SplitInto(int offset, C1TextElement sibling)
        {
            var parent = Parent;
            int index = Index;
            Change(TextChangedAction.Replace, new C1TextPointer(this, offset), new C1TextPointer(parent, index + 1) { InsertBefore = true },
                new SplitTransform(this, sibling, parent, offset, index),
                p => p.Element.JoinSibling(), p => p.Element.SplitInto(p.Offset, sibling),
                () =>
                {
                    MoveContent(sibling, offset);
                    parent.Adopt(index + 1, sibling);
                });
        }

        /// <summary>
        /// Appends the next sibling's content to this element and removes the sibling.
        /// </summary>
        public virtual void JoinSibling()
        {
            var parent = Parent;
            int index = Index;
            var sibling = parent.Children[index + 1];
            int end = ContentLength;
            Change(TextChangedAction.Replace, new C1TextPointer(this, end), new C1TextPointer(parent, index + 2) { InsertBefore = true },
                new JoinTransform(this, parent, sibling, end, index),
                p => p.Element.SplitInto(p.Offset, sibling), p => p.Element.JoinSibling(),
                () =>
                {
                    sibling.MoveContent(this, 0);
                    parent.Children.Raw.RemoveAt(index + 1);
                    sibling.Parent = null;
                });
        }

        /// <summary>
        /// Moves count children from index into group and puts group in their place. With count 0
        /// nothing is done, so no empty group is left behind.
        /// </summary>
        public void Group(C1TextElement group, int index, int count)
        {
            if (count == 0)
                return;
            Change(TextChangedAction.Replace, new C1TextPointer(this, index), new C1TextPointer(this, index + count) { InsertBefore = true },
                new GroupTransform(this, group, index, count),
                p => p.Element.Children[p.Offset].UnGroup(), p => p.Element.Group(group, p.Offset, count),
                () =>
                {
                    for (int i = 0; i < count; i++)
                    {
                        var child = Children.Raw[index];
                        Children.Raw.RemoveAt(index);
                        group.Adopt(group.Children.Count, child);
                    }
                    Adopt(index, group);
                });
        }

        /// <summary>
        /// Replaces this element in its parent by its children.
        /// </summary>
        public void UnGroup()
        {
            var parent = Parent;
            int index = Index;
            int count = Children.Count;
            parent.Change(TextChangedAction.Replace, new C1TextPointer(parent, index), new C1TextPointer(parent, index + 1) { InsertBefore = true },
                new UngroupTransform(this, parent, index, count),
                p => p.Element.Group(this, p.Offset, count), p => p.Element.Children[p.Offset].UnGroup(),
                () =>
                {
                    parent.Children.Raw.RemoveAt(index);
                    Parent = null;
                    for (int i = 0; i < count; i++)
                    {
                        var child = Children.Raw[0];
                        Children.Raw.RemoveAt(0);
                        parent.Adopt(index + i, child);
                    }
                });
        }

        #endregion

        #region Cloning

        /// <summary>
        /// A deep copy: style, content and children.
        /// </summary>
        public virtual C1TextElement Clone()
        {
            var el = ShallowClone();
            foreach (var child in Children)
                el.Adopt(el.Children.Count, child.Clone());
            return el;
        }

        /// <summary>
        /// A new element of the same type with a copy of the style and no content.
        /// </summary>
        public C1TextElement ShallowClone()
        {
            var el = CreateNewElement();
            el._style = new C1TextElementStyle(_style);
            return el;
        }

        public C1TextElement CreateNewElement()
        {
            return (C1TextElement)Activator.CreateInstance(GetType());
        }

        #endregion

        #region Style

        /// <summary>
        /// The local values. Setting it raises no change.
        /// </summary>
        public C1TextElementStyle Style
        {
            get { return _style; }
            set { _style = value; }
        }

        /// <summary>
        /// A new style with the local values and, for inherited properties, the nearest
        /// ancestor's values.
        /// </summary>
        public C1TextElementStyle ComputedStyle
        {
            get
            {
                var style = new C1TextElementStyle(_style);
                for (var el = Parent; el != null; el = el.Parent)
                    foreach (var kv in el._style.CodedDictionary)
                        if (kv.Key.Inherited && !style.ContainsKey(kv.Key))
                            style.CodedDictionary.Add(kv.Key, kv.Value);
                return style;
            }
        }

        public T GetValue<T>(StyleProperty property)
        {
            object value;
            for (var el = this; el != null; el = property.Inherited ? el.Parent : null)
                if (el._style.TryGetValue(property, out value))
                    return (T)value;
            return (T)property.DefaultValue;
        }

        internal T GetCodedValue<T>(StyleProperty property)
        {
            object value;
            for (var el = this; el != null; el = property.Inherited ? el.Parent : null)
                if (el._style.CodedDictionary.TryGetValue(property, out value))
                    return (T)value;
            return (T)property.CodedDefaultValue;
        }

        public void SetValue<T>(StyleProperty property, T value)
        {
            ChangeStyle(property, () => _style[property] = value);
        }

        public void ClearValue(StyleProperty property)
        {
            ChangeStyle(property, () => _style.Remove(property));
        }

        // Undo and redo put back the coded value, or its absence, on the element at the range start.
        void ChangeStyle(StyleProperty property, Action apply)
        {
            object before, after = null;
            bool had = _style.CodedDictionary.TryGetValue(property, out before), has = false;
            var e = new C1TextChangedEventArgs(this, property,
                p => p.Element.RestoreValue(property, had, before), p => p.Element.RestoreValue(property, has, after));
            OnTextChanging(e);
            apply();
            has = _style.CodedDictionary.TryGetValue(property, out after);
            OnTextChanged(e);
        }

        void RestoreValue(StyleProperty property, bool has, object coded)
        {
            ChangeStyle(property, () =>
            {
                if (has)
                    _style.CodedDictionary[property] = coded;
                else
                    _style.Remove(property);
            });
        }

        public FontFamily FontFamily
        {
            get { return GetValue<FontFamily>(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public double FontSize
        {
            get { return GetValue<double>(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public FontStyle FontStyle
        {
            get { return GetValue<FontStyle>(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        public FontWeight FontWeight
        {
            get { return GetValue<FontWeight>(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        internal uint FontFamilyCode { get { return GetCodedValue<uint>(FontFamilyProperty); } }
        internal uint FontWeightCode { get { return GetCodedValue<uint>(FontWeightProperty); } }
        internal uint FontStyleCode { get { return GetCodedValue<uint>(FontStyleProperty); } }

        public Brush Foreground
        {
            get { return GetValue<Brush>(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public Brush Background
        {
            get { return GetValue<Brush>(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return GetValue<Brush>(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public Thickness BorderThickness
        {
            get { return GetValue<Thickness>(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public Thickness Padding
        {
            get { return GetValue<Thickness>(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        public Thickness Margin
        {
            get { return GetValue<Thickness>(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        public CornerRadius CornerRadius { get { return GetValue<CornerRadius>(CornerRadiusProperty); } }

        public C1TextDecorationCollection TextDecorations
        {
            get { return GetValue<C1TextDecorationCollection>(TextDecorationsProperty); }
            set { SetValue(TextDecorationsProperty, value); }
        }

        public C1VerticalAlignment VerticalAlignment
        {
            get { return GetValue<C1VerticalAlignment>(VerticalAlignmentProperty); }
            set { SetValue(VerticalAlignmentProperty, value); }
        }

        public Cursor Cursor
        {
            get { return GetValue<Cursor>(CursorProperty); }
            set { SetValue(CursorProperty, value); }
        }

        public double LineHeight
        {
            get { return GetValue<double>(LineHeightProperty); }
            set { SetValue(LineHeightProperty, value); }
        }

        public C1Visibility Visibility { get { return GetValue<C1Visibility>(VisibilityProperty); } }

        #endregion

        #region Events

        public event EventHandler<C1TextChangedEventArgs> TextChanging;
        public event EventHandler<C1TextChangedEventArgs> PreviewTextChanged;
        public event EventHandler<C1TextChangedEventArgs> TextChanged;

        /// <summary>
        /// Changes of an element that is not part of its parent's content, such as the styled run
        /// of an empty range, are raised on the element only.
        /// </summary>
        internal bool DisableTextChange { get; set; }

        /// <summary>
        /// The root's newest generation, whose Transform is still null.
        /// </summary>
        internal TextGeneration LastGeneration
        {
            get
            {
                var root = Root;
                return root._generation ?? (root._generation = new TextGeneration(root));
            }
        }

        IEnumerable<C1TextElement> Bubble()
        {
            for (var el = this; el != null; el = el.DisableTextChange ? null : el.Parent)
                yield return el;
        }

        protected void OnTextChanging(C1TextChangedEventArgs e)
        {
            foreach (var el in Bubble().ToList())
                if (el.TextChanging != null)
                    el.TextChanging(el, e);
        }

        /// <summary>
        /// Chains the change's transform into a new generation first, so pointers resolve to the
        /// new tree, then raises PreviewTextChanged and TextChanged from here up to the root.
        /// </summary>
        protected void OnTextChanged(C1TextChangedEventArgs e)
        {
            if (e.TextTransform != null)
            {
                var root = Root;
                root.LastGeneration.Transform = e.TextTransform;
                e.TextTransform.Next = root._generation = new TextGeneration(root);
            }
            var path = Bubble().ToList();
            foreach (var el in path)
                if (el.PreviewTextChanged != null)
                    el.PreviewTextChanged(el, e);
            foreach (var el in path)
                if (el.TextChanged != null)
                    el.TextChanged(el, e);
        }

        #endregion
    }
}
