/*
 * Shortcut pairs modifier keys with a key and counts as equal when both match, which is how key
 * filtering finds entries. CalculatedDependencyProperty registers dependency properties whose
 * value comes from a calculate function kept in a static table. Update writes the calculated value
 * back, and while it does so the property's onChanged callback is suppressed. GetValue always
 * recalculates before reading.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace C1.Silverlight.RichTextBox {
  internal struct Shortcut {
    public ModifierKeys Modifier;
    public Key Key;

    public Shortcut(ModifierKeys modifier, Key key) {
      Modifier = modifier;
      Key = key;
    }

    public override int GetHashCode() {
      // Uses only the two fields that == compares, so equal shortcuts hash alike.
      return (int)Modifier & ((int)Key << 2);
    }

    public override bool Equals(object obj) {
      try {
        // A non-Shortcut argument makes the unboxing cast throw InvalidCastException, which ends
        // in false.
        Shortcut s = (Shortcut)obj;
        return this == s;
      } catch (System.InvalidCastException) {
      }
      return false;
    }

    public static bool operator ==(Shortcut s1, Shortcut s2) {
      return s1.Modifier == s2.Modifier && s1.Key == s2.Key;
    }

    public static bool operator !=(Shortcut s1, Shortcut s2) {
      return !(s1 == s2);
    }
  }

  internal static class CalculatedDependencyProperty {
    static Dictionary<DependencyProperty, Metadata> _metadata = new Dictionary<DependencyProperty, Metadata>();

    class Metadata {
      /// <summary>
      /// One flag per registered property, shared by every object that uses that property.
      /// </summary>
      public bool Updating;
      public System.Func<object, object> Calculate;
    }

    public static DependencyProperty Register<Property, Owner>(
      string name,
      System.Action<Owner, Property> onChanged,
      System.Func<Owner, Property> calculate
    ) where Owner : DependencyObject {
      Metadata metadata = new Metadata {
        Calculate = o => calculate((Owner)o),
      };
      DependencyProperty result = DependencyProperty.Register(name, typeof(Property), typeof(Owner), new PropertyMetadata((s, e) => { if (!metadata.Updating) { onChanged((Owner)s, (Property)e.NewValue); } }));
      _metadata[result] = metadata;
      return result;
    }

    public static void Update(DependencyObject obj, DependencyProperty property) {
      Update(obj, property, false);
    }

    public static void Update(DependencyObject obj, DependencyProperty property, bool force) {
      // Without force, recalculates only when the local value is a binding expression.
      if (force || obj.ReadLocalValue(property) is System.Windows.Data.BindingExpressionBase) {
        Metadata metadata = _metadata[property];
        metadata.Updating = true;
        obj.SetValue(property, metadata.Calculate(obj));
        metadata.Updating = false;
      }
    }

    public static Property GetValue<Property>(DependencyObject obj, DependencyProperty property) {
      Update(obj, property, true);
      return (Property)obj.GetValue(property);
    }
  }
}
