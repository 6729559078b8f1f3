/*
 * Models a table block whose children are row groups, with rows and cells also accepted by the
 * child type check. Columns, border spacing and border collapse are kept as style properties
 * rather than fields. The column collection reports each change through OnTextChanging before it
 * happens and OnTextChanged after, passing actions that reset the collection to its earlier or
 * later items. C1TableColumn holds one column's width and background.
 */
namespace C1.Silverlight.RichTextBox.Documents
{
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Markup;
    using System.Windows.Media;

    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    [ContentProperty("RowGroups")]
    public class C1Table : C1Block
    {
        public static readonly StyleProperty ColumnsProperty = new StyleProperty(null, false, true);
        public static readonly StyleProperty BorderSpacingProperty = new StyleProperty(new Size(), true, true);
        public static readonly StyleProperty BorderCollapseProperty = new StyleProperty(false, true, true);

        /// <summary>
        /// Columns is assigned once here, through the private setter, and wired for change
        /// notification before any caller can reach it.
        /// </summary>
        public C1Table()
        {
            var columns = new C1ObservableCollection<C1TableColumn>();
            this.Columns = columns;
            C1TextChangedEventArgs textChangedArgs = null;
            System.Collections.Generic.List<C1TableColumn> newColumns = null;
            columns.CollectionChanging += (s, e) =>
                {
                    // Snapshot taken before the change so the first action can restore the old
                    // items.
                    var oldColumns = columns.ToList();
                    // Filled in the Changed handler, so redo restores the post-change items.
                    var currentColumns = newColumns = new System.Collections.Generic.List<C1TableColumn>();
                    // The same args object goes to both OnTextChanging and OnTextChanged; its
                    // first action resets to the old items and its second to the list filled after
                    // the change.
                    textChangedArgs = new C1TextChangedEventArgs(this, ColumnsProperty,
                        p => columns.ResetItems(oldColumns),
                        p => columns.ResetItems(currentColumns));

                    this.OnTextChanging(textChangedArgs);
                };

            columns.CollectionChanged += (s, e) =>
                {
                    // The list created in the Changing handler is filled here, so a Changed event
                    // must follow a Changing event or newColumns is still null.
                    newColumns.AddRange(columns);
                    this.OnTextChanged(textChangedArgs);
                };
        }

        public ProxyCollection<C1TableRowGroup> RowGroups
        {
            get
            {
                // A new proxy is built on every get, over this table's Children.
                return new ProxyCollection<C1TableRowGroup>(this.Children);
            }
        }

        public override bool IsValidChild(System.Type type)
        {
            return typeof(C1TableRowGroup).IsAssignableFrom(type) ||
                typeof(C1TableRow).IsAssignableFrom(type) ||
                typeof(C1TableCell).IsAssignableFrom(type);
        }

        /// <summary>
        /// Appends a <see cref="C1TableRowGroup"/> to the end of the group of table row groups.
        /// </summary>
        /// <param name="rowGroup">The row group to add.</param>
        public void Add(C1TableRowGroup rowGroup)
        {
            this.Children.Add(rowGroup);
        }

        /// <summary>
        /// Read back from ColumnsProperty.
        /// </summary>
        public Collection<C1TableColumn> Columns
        {
            get
            {
                return this.GetValue<Collection<C1TableColumn>>(ColumnsProperty);
            }

            private set
            {
                this.SetValue(ColumnsProperty, value);
            }
        }

        public Size BorderSpacing
        {
            get
            {
                return this.GetValue<Size>(BorderSpacingProperty);
            }

            set
            {
                this.SetValue(BorderSpacingProperty, value);
            }
        }

        public bool BorderCollapse
        {
            get
            {
                return this.GetValue<bool>(BorderCollapseProperty);
            }

            set
            {
                this.SetValue(BorderCollapseProperty, value);
            }
        }
    }

    public class C1TableColumn
    {
        public C1TableLength Width
        {
            get;
            set;
        }

        public Brush Background
        {
            get;
            set;
        }
    }
}
