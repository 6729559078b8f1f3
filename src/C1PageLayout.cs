using System.Windows;
using System.Windows.Media;

namespace C1.Silverlight.RichTextBox {
  /// <summary>
  /// Specifies layout of one page.
  /// </summary>
  public class C1PageLayout : DependencyObject {
    /// <summary>
    /// Initializes a new instance of the <see cref="C1PageLayout"/> class.
    /// </summary>
    public C1PageLayout() {
    }

    /// <summary>
    /// Identifies the <see cref="Padding"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty PaddingProperty =
      DependencyProperty.Register("Padding", typeof(Thickness), typeof(C1PageLayout), null);
    /// <summary>
    /// Gets or sets the page content padding.
    /// </summary>
    public Thickness Padding {
      // No default is registered, so Padding reads as a zero Thickness until it is set.
      get { return (Thickness)GetValue(PaddingProperty); }
      set { SetValue(PaddingProperty, value); }
    }

    /// <summary>
    /// Identifies the <see cref="Background"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty BackgroundProperty =
      DependencyProperty.Register("Background", typeof(Brush), typeof(C1PageLayout), null);
    /// <summary>
    /// Gets or sets the page background.
    /// </summary>
    public Brush Background {
      // No default is registered, so Background is null until it is set.
      get { return (Brush)GetValue(BackgroundProperty); }
      set { SetValue(BackgroundProperty, value); }
    }

    /// <summary>
    /// Identifies the <see cref="Width"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty WidthProperty =
      DependencyProperty.Register("Width", typeof(double), typeof(C1PageLayout), null);
    /// <summary>
    /// Gets or sets the page width.
    /// </summary>
    public double Width {
      // The default is 0. Values are not checked, so negative or NaN widths are stored as given.
      get { return (double)GetValue(WidthProperty); }
      set { SetValue(WidthProperty, value); }
    }

    /// <summary>
    /// Identifies the <see cref="Height"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty HeightProperty =
      DependencyProperty.Register("Height", typeof(double), typeof(C1PageLayout), null);
    /// <summary>
    /// Gets or sets the page height.
    /// </summary>
    public double Height {
      // The default is 0. Values are not checked, so negative or NaN heights are stored as given.
      get { return (double)GetValue(HeightProperty); }
      set { SetValue(HeightProperty, value); }
    }

    /// <summary>
    /// Identifies the <see cref="Zoom"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ZoomProperty =
      DependencyProperty.Register("Zoom", typeof(double), typeof(C1PageLayout), new PropertyMetadata(1.0));
    /// <summary>
    /// Gets or sets the zoom factor.
    /// </summary>
    public double Zoom {
      // The default is 1.0, meaning no scaling. Values are not checked, so 0 or negative factors
      // are stored as given.
      get { return (double)GetValue(ZoomProperty); }
      set { SetValue(ZoomProperty, value); }
    }
  }
}
