/*
 * Declares WPF attached dependency properties that let any UIElement carry extra styling values:
 * brushes for normal, mouse-over, pressed, disabled and checked states, plus a content margin, a
 * check box size and a check-mark geometry. Each property is a static registered field with a
 * static Set/Get pair that calls SetValue/GetValue on the element. This lets XAML assign them with
 * attached syntax such as UI.NormalBackground. The class holds no other state and registers no
 * change callbacks, so setting a value only stores it on the element.
 */
using System.Windows;
using System.Windows.Media;

namespace InstallerLogic
{
    public static class UI
    {
        /// <summary>
        /// Registered without metadata, so an element that never sets it reads null from
        /// GetNormalBackground; the same holds for every Brush property here that passes no
        /// PropertyMetadata.
        /// </summary>
        public static readonly DependencyProperty NormalBackgroundProp = DependencyProperty.RegisterAttached("NormalBackground", typeof(Brush), typeof(UI));
        /// <summary>
        /// The accessors follow the Set/Get plus registered-name pattern that XAML uses to resolve
        /// an attached property written as UI.NormalBackground, so the name string and the accessor
        /// names should change together.
        /// </summary>
        public static void SetNormalBackground(UIElement element, Brush value) { element.SetValue(NormalBackgroundProp, value); }
        /// <summary>
        /// The cast relies on the stored value being a Brush or null, which holds because SetValue
        /// rejects values that do not match the registered Brush type.
        /// </summary>
        public static Brush GetNormalBackground(UIElement element) { return (Brush)element.GetValue(NormalBackgroundProp); }

        public static readonly DependencyProperty NormalForegroundProp = DependencyProperty.RegisterAttached("NormalForeground", typeof(Brush), typeof(UI));
        public static void SetNormalForeground(UIElement element, Brush value) { element.SetValue(NormalForegroundProp, value); }
        public static Brush GetNormalForeground(UIElement element) { return (Brush)element.GetValue(NormalForegroundProp); }

        /// <summary>
        /// Unlike the background and foreground brushes, stroke and border default to
        /// Brushes.Transparent, so an element with no value set still yields an invisible brush
        /// instead of null.
        /// </summary>
        public static readonly DependencyProperty NormalStrokeProp = DependencyProperty.RegisterAttached("NormalStroke", typeof(Brush), typeof(UI), new PropertyMetadata(Brushes.Transparent));
        public static void SetNormalStroke(UIElement element, Brush value) { element.SetValue(NormalStrokeProp, value); }
        public static Brush GetNormalStroke(UIElement element) { return (Brush)element.GetValue(NormalStrokeProp); }

        public static readonly DependencyProperty NormalBorderProp = DependencyProperty.RegisterAttached("NormalBorder", typeof(Brush), typeof(UI), new PropertyMetadata(Brushes.Transparent));
        public static void SetNormalBorder(UIElement element, Brush value) { element.SetValue(NormalBorderProp, value); }
        public static Brush GetNormalBorder(UIElement element) { return (Brush)element.GetValue(NormalBorderProp); }

        /// <summary>
        /// The Over, Pressed and Disabled brushes all have null defaults, so each must be set on an
        /// element before a reader can rely on it.
        /// </summary>
        public static readonly DependencyProperty OverBackgroundProp = DependencyProperty.RegisterAttached("OverBackground", typeof(Brush), typeof(UI));
        public static void SetOverBackground(UIElement element, Brush value) { element.SetValue(OverBackgroundProp, value); }
        public static Brush GetOverBackground(UIElement element) { return (Brush)element.GetValue(OverBackgroundProp); }

        public static readonly DependencyProperty OverForegroundProp = DependencyProperty.RegisterAttached("OverForeground", typeof(Brush), typeof(UI));
        public static void SetOverForeground(UIElement element, Brush value) { element.SetValue(OverForegroundProp, value); }
        public static Brush GetOverForeground(UIElement element) { return (Brush)element.GetValue(OverForegroundProp); }

        public static readonly DependencyProperty OverBorderProp = DependencyProperty.RegisterAttached("OverBorder", typeof(Brush), typeof(UI));
        public static void SetOverBorder(UIElement element, Brush value) { element.SetValue(OverBorderProp, value); }
        public static Brush GetOverBorder(UIElement element) { return (Brush)element.GetValue(OverBorderProp); }

        public static readonly DependencyProperty PressedBackgroundProp = DependencyProperty.RegisterAttached("PressedBackground", typeof(Brush), typeof(UI));
        public static void SetPressedBackground(UIElement element, Brush value) { element.SetValue(PressedBackgroundProp, value); }
        public static Brush GetPressedBackground(UIElement element) { return (Brush)element.GetValue(PressedBackgroundProp); }

        public static readonly DependencyProperty PressedForegroundProp = DependencyProperty.RegisterAttached("PressedForeground", typeof(Brush), typeof(UI));
        public static void SetPressedForeground(UIElement element, Brush value) { element.SetValue(PressedForegroundProp, value); }
        public static Brush GetPressedForeground(UIElement element) { return (Brush)element.GetValue(PressedForegroundProp); }

        public static readonly DependencyProperty DisabledBackgroundProp = DependencyProperty.RegisterAttached("DisabledBackground", typeof(Brush), typeof(UI));
        public static void SetDisabledBackground(UIElement element, Brush value) { element.SetValue(DisabledBackgroundProp, value); }
        public static Brush GetDisabledBackground(UIElement element) { return (Brush)element.GetValue(DisabledBackgroundProp); }

        public static readonly DependencyProperty DisabledForegroundProp = DependencyProperty.RegisterAttached("DisabledForeground", typeof(Brush), typeof(UI));
        public static void SetDisabledForeground(UIElement element, Brush value) { element.SetValue(DisabledForegroundProp, value); }
        public static Brush GetDisabledForeground(UIElement element) { return (Brush)element.GetValue(DisabledForegroundProp); }

        /// <summary>
        /// The Checked brushes share the transparent default, so a checked state with no configured
        /// colour draws nothing rather than returning null.
        /// </summary>
        public static readonly DependencyProperty CheckedBackgroundProp = DependencyProperty.RegisterAttached("CheckedBackground", typeof(Brush), typeof(UI), new PropertyMetadata(Brushes.Transparent));
        public static void SetCheckedBackground(UIElement element, Brush value) { element.SetValue(CheckedBackgroundProp, value); }
        public static Brush GetCheckedBackground(UIElement element) { return (Brush)element.GetValue(CheckedBackgroundProp); }

        public static readonly DependencyProperty CheckedOverBorderProp = DependencyProperty.RegisterAttached("CheckedOverBorder", typeof(Brush), typeof(UI), new PropertyMetadata(Brushes.Transparent));
        public static void SetCheckedOverBorder(UIElement element, Brush value) { element.SetValue(CheckedOverBorderProp, value); }
        public static Brush GetCheckedOverBorder(UIElement element) { return (Brush)element.GetValue(CheckedOverBorderProp); }

        public static readonly DependencyProperty CheckedOverBackgroundProp = DependencyProperty.RegisterAttached("CheckedOverBackground", typeof(Brush), typeof(UI), new PropertyMetadata(Brushes.Transparent));
        public static void SetCheckedOverBackground(UIElement element, Brush value) { element.SetValue(CheckedOverBackgroundProp, value); }
        public static Brush GetCheckedOverBackground(UIElement element) { return (Brush)element.GetValue(CheckedOverBackgroundProp); }

        /// <summary>
        /// The registered name is spelled CheckedDisbledBackground and the accessors match it, so
        /// markup must use that exact spelling; the same applies to CheckedDisbledMark below.
        /// </summary>
        public static readonly DependencyProperty CheckedDisbledBackgroundProp = DependencyProperty.RegisterAttached("CheckedDisbledBackground", typeof(Brush), typeof(UI), new PropertyMetadata(Brushes.Transparent));
        public static void SetCheckedDisbledBackground(UIElement element, Brush value) { element.SetValue(CheckedDisbledBackgroundProp, value); }
        public static Brush GetCheckedDisbledBackground(UIElement element) { return (Brush)element.GetValue(CheckedDisbledBackgroundProp); }

        public static readonly DependencyProperty CheckedDisbledMarkProp = DependencyProperty.RegisterAttached("CheckedDisbledMark", typeof(Brush), typeof(UI), new PropertyMetadata(Brushes.Transparent));
        public static void SetCheckedDisbledMark(UIElement element, Brush value) { element.SetValue(CheckedDisbledMarkProp, value); }
        public static Brush GetCheckedDisbledMark(UIElement element) { return (Brush)element.GetValue(CheckedDisbledMarkProp); }

        /// <summary>
        /// Thickness is a value type, so an element with no value set reads a zero Thickness
        /// (0,0,0,0), not null, and the cast in GetContentMargin does not fail on a missing value.
        /// </summary>
        public static readonly DependencyProperty ContentMarginProp = DependencyProperty.RegisterAttached("ContentMargin", typeof(Thickness), typeof(UI));
        public static void SetContentMargin(UIElement element, Thickness value) { element.SetValue(ContentMarginProp, value); }
        public static Thickness GetContentMargin(UIElement element) { return (Thickness)element.GetValue(ContentMarginProp); }

        /// <summary>
        /// Defaults to 20.0, and the literal must be a double because metadata whose default type
        /// differs from the registered double type is rejected at registration.
        /// </summary>
        public static readonly DependencyProperty CheckSizeProp = DependencyProperty.RegisterAttached("CheckSize", typeof(double), typeof(UI), new PropertyMetadata(20.0));
        public static void SetCheckSize(UIElement element, double value) { element.SetValue(CheckSizeProp, value); }
        public static double GetCheckSize(UIElement element) { return (double)element.GetValue(CheckSizeProp); }

        /// <summary>
        /// A Geometry with no default, so an element that sets no path reads null.
        /// </summary>
        public static readonly DependencyProperty CheckMarkPathProp = DependencyProperty.RegisterAttached("CheckMarkPath", typeof(Geometry), typeof(UI));
        public static void SetCheckMarkPath(UIElement element, Geometry value) { element.SetValue(CheckMarkPathProp, value); }
        public static Geometry GetCheckMarkPath(UIElement element) { return (Geometry)element.GetValue(CheckMarkPathProp); }
    }
}
