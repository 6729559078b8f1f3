// Stand-in for Silverlight: a value within a range, as of a scroll bar.
namespace System.Windows.Controls.Primitives
{
    /// <summary>
    /// Value is kept within [Minimum, Maximum]; each change of it raises ValueChanged.
    /// </summary>
    public abstract class RangeBase : Control
    {
        private double _minimum;
        private double _maximum = 1;
        private double _value;

        public double LargeChange { get; set; } = 1;
        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        public double Minimum
        {
            get { return _minimum; }
            set { _minimum = value; Value = _value; }
        }

        public double Maximum
        {
            get { return _maximum; }
            set { _maximum = value; Value = _value; }
        }

        public double Value
        {
            get { return _value; }
            set
            {
                double old = _value;
                _value = Math.Max(_minimum, Math.Min(Math.Max(_minimum, _maximum), value));
                if (_value != old && ValueChanged != null)
                {
                    ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(old, _value));
                }
            }
        }
    }
}
