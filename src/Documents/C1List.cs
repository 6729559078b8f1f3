using System.Windows;
using System.Windows.Markup;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media.Imaging;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents the list element within DocumentStructure.
    /// This is content property so items can be encoded as factoring contents
    /// List does not directly support setting content property though so they must be set programatically
    /// </summary>
    [ContentProperty("ListItems")]
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public class C1List : C1Block
    {

        /// <summary>
        /// Initializes a new instance of the List class with no parameters.
        /// </summary>
        public C1List()
        {
            // The default margin indents the list by 40 on the left and adds 10 below it.
            Margin = new Thickness(40, 0, 0, 10);
        }

        /// <summary>
        /// Gets list items contained within the list
        /// </summary>
        public ProxyCollection<C1ListItem> ListItems
        {
            get
            {
                return new ProxyCollection<C1ListItem>(Children);
            }
        }
        ///<summary>
        ///Determines whether the passed type can be added to this element's children.
        ///</summary>
        ///<param name="type">Possible child type.</param>
        ///<returns>true if type is ListItem or List. false otherwise.</returns>
		public override bool IsValidChild(System.Type type)
        {
            // Nested lists are allowed directly as well as list items.
            return typeof(C1ListItem).IsAssignableFrom(type) || typeof(C1List).IsAssignableFrom(type);
        }

        /// <summary>
        /// Adds list item to children
        /// </summary>
        /// <param name="item"></param>
        public void Add(C1ListItem item)
        {
            Children.Add(item);
        }

        /// <summary>
        /// List marker style to use for generic type lists
        /// </summary>
        public TextMarkerStyle MarkerStyle
        {
            get { return GetValue<TextMarkerStyle>(MarkerStyleProperty); }
            set { SetValue<TextMarkerStyle>(MarkerStyleProperty, value); }
        }
        /// <summary>
        /// Dependency property for MarkerStyle
        /// </summary>
        public static readonly StyleProperty MarkerStyleProperty =
            new StyleProperty(TextMarkerStyle.Disc, true, false);

        /// <summary>
        /// Custom image for marker rendering
        /// </summary>
        public BitmapSource MarkerImage
        {
            get { return GetValue<BitmapSource>(MarkerImageProperty); }
            set { SetValue<BitmapSource>(MarkerImageProperty, value); }
        }
        /// <summary>
        /// Dependency property for MarkerImage
        /// </summary>
        public static readonly StyleProperty MarkerImageProperty =
            new StyleProperty(null, true, false);

        /// <summary>
        /// Start index to use for list numbering
        /// </summary>
        public int StartIndex
        {
            get { return GetValue<int>(StartIndexProperty); }
            set { SetValue<int>(StartIndexProperty, value); }
        }
        /// <summary>
        /// Dependency property for StartIndex
        /// </summary>
        public static readonly StyleProperty StartIndexProperty =
            new StyleProperty(1, false, false);
    }
}
