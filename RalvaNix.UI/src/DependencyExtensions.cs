/*
 * Defines WPF attached properties that styles and templates can read from any element, and adds
 * behaviour to two of them. Most properties only store a value with a default, read and written
 * through a matching static Get/Set pair that casts the result back to the registered type.
 * Setting SlidingPanelVisible runs a change callback that slides the element sideways by animating
 * the X of its TranslateTransform, using two storyboards kept in static fields and shared by every
 * element. PasswordValue gives a PasswordBox a bindable copy of its password: the change callback
 * hooks the box's PasswordChanged event once, and a flag kept in the box's Tag stops the two
 * directions from feeding each other.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RalvaNix.UI
{
  /// <summary>
  /// Attached properties.
  /// </summary>
  public static class DependencyExtensions
  {
    #region Class DependencyExtensions

    /// <summary>IconHeight</summary>
    public static readonly DependencyProperty IconHeightProperty =
        DependencyProperty.RegisterAttached("IconHeight", typeof(int), typeof(DependencyExtensions),
        new PropertyMetadata(14));

    /// <summary>IconWidth</summary>
    public static readonly DependencyProperty IconWidthProperty =
        DependencyProperty.RegisterAttached("IconWidth", typeof(int), typeof(DependencyExtensions),
        new PropertyMetadata(14));

    /// <summary>IconMargin</summary>
    public static readonly DependencyProperty IconMarginProperty =
        DependencyProperty.RegisterAttached("IconMargin", typeof(Thickness), typeof(DependencyExtensions),
        new PropertyMetadata(new Thickness(0)));

    /// <summary>ComboboxItemPostfix</summary>
    public static readonly DependencyProperty ComboboxItemPostfixProperty =
        DependencyProperty.RegisterAttached("ComboboxItemPostfix", typeof(object), typeof(DependencyExtensions),
        new PropertyMetadata(null));

    /// <summary>SlidingPanelVisible</summary>
    public static readonly DependencyProperty SlidingPanelVisibleProperty =
         DependencyProperty.RegisterAttached("SlidingPanelVisible", typeof(SlidingPanelVisibility), typeof(DependencyExtensions),
         new PropertyMetadata(SlidingPanelVisibility.Hidden, SlidingPanelVisibleChanged));

    /// <summary>
    /// MouseOverBackgroundBrush
    /// </summary>
    public static readonly DependencyProperty MouseOverBackgroundBrushProperty =
         DependencyProperty.RegisterAttached("MouseOverBackgroundBrush", typeof(Brush), typeof(DependencyExtensions),
         new PropertyMetadata(new SolidColorBrush(Color.FromRgb(73, 71, 86))));

    /// <summary>
    /// MouseOverForegroundBrush
    /// </summary>
    public static readonly DependencyProperty MouseOverForegroundBrushProperty =
         DependencyProperty.RegisterAttached("MouseOverForegroundBrush", typeof(Brush), typeof(DependencyExtensions),
         new PropertyMetadata(new SolidColorBrush(Color.FromRgb(173, 171, 184))));

    /// <summary>
    /// MouseOverIconBrush
    /// </summary>
    public static readonly DependencyProperty MouseOverIconBrushProperty =
         DependencyProperty.RegisterAttached("MouseOverIconBrush", typeof(Brush), typeof(DependencyExtensions),
         new PropertyMetadata(new SolidColorBrush(Color.FromRgb(173, 171, 184))));

    /// <summary>
    /// AddEnabled
    /// </summary>
    public static readonly DependencyProperty AddEnabledProperty =
        DependencyProperty.RegisterAttached("AddEnabled", typeof(bool), typeof(DependencyExtensions),
        new PropertyMetadata(true));

    /// <summary>
    /// EditEnabled
    /// </summary>
    public static readonly DependencyProperty EditEnabledProperty =
        DependencyProperty.RegisterAttached("EditEnabled", typeof(bool), typeof(DependencyExtensions),
        new PropertyMetadata(true));

    /// <summary>
    /// DeleteEnabled
    /// </summary>
    public static readonly DependencyProperty DeleteEnabledProperty =
        DependencyProperty.RegisterAttached("DeleteEnabled", typeof(bool), typeof(DependencyExtensions),
        new PropertyMetadata(true));

    /// <summary>
    /// ResetEnabled
    /// </summary>
    public static readonly DependencyProperty ResetEnabledProperty =
        DependencyProperty.RegisterAttached("ResetEnabled", typeof(bool), typeof(DependencyExtensions),
        new PropertyMetadata(true));

    /// <summary>CornerRadius</summary>
    public static readonly DependencyProperty CornerRadiusProperty =
         DependencyProperty.RegisterAttached("CornerRadius", typeof(CornerRadius), typeof(DependencyExtensions),
         new PropertyMetadata(default(CornerRadius)));

    /// <summary>LabelAlternateContentProperty</summary>
    public static readonly DependencyProperty LabelAlternateContentProperty =
         DependencyProperty.RegisterAttached("LabelAlternateContent", typeof(string), typeof(DependencyExtensions),
         new PropertyMetadata(null));

    /// <summary>PasswordValueProperty</summary>
    public static readonly DependencyProperty PasswordValueProperty =
         DependencyProperty.RegisterAttached("PasswordValue", typeof(string), typeof(DependencyExtensions),
         new FrameworkPropertyMetadata(null, PasswordValueChanged) { BindsTwoWayByDefault = true });

    /// <summary>
    /// PanelWidth
    /// </summary>
    public static readonly DependencyProperty PanelWidthProperty =
        DependencyProperty.RegisterAttached("PanelWidth", typeof(int), typeof(DependencyExtensions),
        new PropertyMetadata(0));

    /// <summary>
    /// PanelHeight
    /// </summary>
    public static readonly DependencyProperty PanelHeightProperty =
    DependencyProperty.RegisterAttached("PanelHeight", typeof(int), typeof(DependencyExtensions),
    new PropertyMetadata(0));

    /// <summary>
    /// IconIndex
    /// </summary>
    public static readonly DependencyProperty IconIndexProperty =
        DependencyProperty.RegisterAttached("IconIndex", typeof(int), typeof(DependencyExtensions),
        new PropertyMetadata(0));

    /// <summary>
    /// ImageSource
    /// </summary>
    public static readonly DependencyProperty ImageSourceProperty =
         DependencyProperty.RegisterAttached("ImageSource", typeof(string), typeof(DependencyExtensions),
         new PropertyMetadata(null));

    /// <summary>
    /// IconSource
    /// </summary>
    public static readonly DependencyProperty SourceProperty =
        DependencyProperty.RegisterAttached("Source", typeof(Uri), typeof(DependencyExtensions),
        new PropertyMetadata(null));

    /// <summary>
    /// IconStyle
    /// </summary>
    public static readonly DependencyProperty IconStyleProperty =
        DependencyProperty.RegisterAttached("IconStyle", typeof(Style), typeof(DependencyExtensions),
        new PropertyMetadata(null));

    /// <summary>
    /// IconSourceWidth
    /// </summary>
    public static readonly DependencyProperty SourceWidthProperty =
        DependencyProperty.RegisterAttached("SourceWidth", typeof(double), typeof(DependencyExtensions),
        new PropertyMetadata(0D));

    /// <summary>
    /// IconSourceHeight
    /// </summary>
    public static readonly DependencyProperty SourceHeightProperty =
        DependencyProperty.RegisterAttached("SourceHeight", typeof(double), typeof(DependencyExtensions),
        new PropertyMetadata(0D));

    /// <summary>
    /// LabelPosition
    /// </summary>
    public static readonly DependencyProperty LabelPositionProperty =
        DependencyProperty.RegisterAttached("LabelPosition", typeof(string), typeof(DependencyExtensions),
        new PropertyMetadata("Top"));

    /// <summary>
    /// TabPanelHorizontalAlignment
    /// </summary>
    public static readonly DependencyProperty TabPanelHorizontalAlignmentProperty =
        DependencyProperty.RegisterAttached("TabPanelHorizontalAlignment", typeof(HorizontalAlignment), typeof(DependencyExtensions),
        new PropertyMetadata(HorizontalAlignment.Left));

    /// <summary>
    /// TabPanelHeaderMargin
    /// </summary>
    public static readonly DependencyProperty TabPanelHeaderMarginProperty =
        DependencyProperty.RegisterAttached("TabPanelHeaderMargin", typeof(Thickness), typeof(DependencyExtensions),
        new PropertyMetadata(new Thickness(0)));

    #endregion

    #region SlidingPanel

    /// <summary>
    /// Both storyboards are static, and are built again for each element or width they slide.
    /// </summary>
    private static Storyboard _slidingAnimationStoryboardLeft;
    /// <summary>
    /// Counterpart of the left storyboard: it runs X from 0 to the width captured at build time and
    /// is started when the value becomes Hidden. It is always rebuilt together with the left one,
    /// so both hold the same target and width.
    /// </summary>
    private static Storyboard _slidingAnimationStoryboardRight;

    #region IconHeight property

    /// <summary>
    /// Icon sizes are stored as int and default to 14 when never set, so a template reading them on
    /// a plain element still gets 14 rather than 0.
    /// </summary>
    public static void SetIconHeight(UIElement element, int value)
    {
      element.SetValue(IconHeightProperty, value);
    }

    public static int GetIconHeight(UIElement element)
    {
      return (int)element.GetValue(IconHeightProperty);
    }

    #endregion

    #region IconWidth property

    public static void SetIconWidth(UIElement element, int value)
    {
      element.SetValue(IconWidthProperty, value);
    }

    public static int GetIconWidth(UIElement element)
    {
      return (int)element.GetValue(IconWidthProperty);
    }

    #endregion

    #region IconMargin property

    /// <summary>
    /// Margin defaults to a zero Thickness; the getter casts the boxed struct back, so it never
    /// returns null.
    /// </summary>
    public static void SetIconMargin(UIElement element, Thickness value)
    {
      element.SetValue(IconMarginProperty, value);
    }

    public static Thickness GetIconMargin(UIElement element)
    {
      return (Thickness)element.GetValue(IconMarginProperty);
    }

    #endregion

    #region ComboboxItemPostfix property

    /// <summary>
    /// Typed as object, so any value, including a string or another element, can be attached as the
    /// postfix; it stays null until set.
    /// </summary>
    public static void SetComboboxItemPostfix(UIElement element, object value)
    {
      element.SetValue(ComboboxItemPostfixProperty, value);
    }

    public static object GetComboboxItemPostfix(UIElement element)
    {
      return element.GetValue(ComboboxItemPostfixProperty);
    }

    #endregion

    #region SlidingPanelVisible property

    /// <summary>
    /// Change callback for SlidingPanelVisible; it filters out anything it cannot animate and hands
    /// the rest to AnimateSlidingPanel.
    /// </summary>
    private static void SlidingPanelVisibleChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
      // A value equal to the old one starts no animation, so setting Hidden on an already hidden
      // panel does not replay the slide.
      if (args.NewValue.Equals(args.OldValue)) return;

      if (args.NewValue is not SlidingPanelVisibility visibility) return;
      // The animation needs ActualWidth, so a DependencyObject that is not a FrameworkElement is
      // ignored without error.
      if (dependencyObject is not FrameworkElement frameworkElement) return;

      AnimateSlidingPanel(frameworkElement, visibility);
    }

    /// <summary>
    /// The property path used below resolves only when the element's RenderTransform is a
    /// TranslateTransform, so the element must carry one before the first change. Example with
    /// ActualWidth 200: Visible runs X from 200 to 0, moving the panel in from the right; Hidden
    /// runs X from 0 to 200, moving it back out.
    /// </summary>
    private static void AnimateSlidingPanel(FrameworkElement frameworkElement, SlidingPanelVisibility visibility)
    {
      // The storyboards are built for the element and the ActualWidth it has now, and built again
      // when another element, or this one at another width, reaches here.
      if (_slidingAnimationStoryboardLeft is null || _slidingAnimationStoryboardRight is null
          || Storyboard.GetTarget(_slidingAnimationStoryboardLeft.Children[0]) != frameworkElement
          || ((DoubleAnimation)_slidingAnimationStoryboardLeft.Children[0]).From != frameworkElement.ActualWidth)
      {
        // ActualWidth is 0 before the first layout pass. If this runs that early, both animations
        // go from 0 to 0 and nothing visibly moves; the next change, after layout, slides.
        var animationLeft = new DoubleAnimation(frameworkElement.ActualWidth, 0, TimeSpan.FromMilliseconds(300));
        // Both animations last 300 ms; the second one is the reverse of the first over the same
        // distance.
        var animationRight = new DoubleAnimation(0, frameworkElement.ActualWidth, TimeSpan.FromMilliseconds(300));

        _slidingAnimationStoryboardLeft = new Storyboard();
        // With an AccelerationRatio of 0.9 the motion speeds up over the first 270 ms and runs at
        // constant speed for the last 30 ms.
        _slidingAnimationStoryboardLeft.AccelerationRatio = .9;
        _slidingAnimationStoryboardLeft.Children.Add(animationLeft);
        Storyboard.SetTarget(animationLeft, frameworkElement);
        // Target and path are set on the animation itself, so Begin() needs no containing element
        // to resolve the target.
        Storyboard.SetTargetProperty(animationLeft, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));

        _slidingAnimationStoryboardRight = new Storyboard();
        _slidingAnimationStoryboardRight.AccelerationRatio = .9;
        _slidingAnimationStoryboardRight.Children.Add(animationRight);
        Storyboard.SetTarget(animationRight, frameworkElement);
        Storyboard.SetTargetProperty(animationRight, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
      }

      // Visible uses the left storyboard, which ends at X = 0, the element's laid-out position.
      if (visibility == SlidingPanelVisibility.Visible)
      {
        _slidingAnimationStoryboardLeft.Begin();
      }
      else if (visibility == SlidingPanelVisibility.Hidden)
      {
        // Hidden uses the right storyboard; any other SlidingPanelVisibility value starts nothing.
        _slidingAnimationStoryboardRight.Begin();
      }
    }

    /// <summary>
    /// Accessors take a FrameworkElement here rather than UIElement, matching the type the change
    /// callback needs for ActualWidth.
    /// </summary>
    public static void SetSlidingPanelVisible(FrameworkElement element, SlidingPanelVisibility value)
    {
      element.SetValue(SlidingPanelVisibleProperty, value);
    }

    public static SlidingPanelVisibility GetSlidingPanelVisible(FrameworkElement element)
    {
      return (SlidingPanelVisibility)element.GetValue(SlidingPanelVisibleProperty);
    }

    #endregion

    #endregion

    #region State

    #region MouseOverBackgroundBrush property

    /// <summary>
    /// Each mouse-over brush defaults to its own SolidColorBrush instance created once at
    /// registration and shared by every element that leaves it unset.
    /// </summary>
    public static void SetMouseOverBackgroundBrush(UIElement element, Brush value)
    {
      element.SetValue(MouseOverBackgroundBrushProperty, value);
    }

    public static Brush GetMouseOverBackgroundBrush(UIElement element)
    {
      return (Brush)element.GetValue(MouseOverBackgroundBrushProperty);
    }

    #endregion

    #region MouseOverForegroundBrush property

    public static void SetMouseOverForegroundBrush(UIElement element, Brush value)
    {
      element.SetValue(MouseOverForegroundBrushProperty, value);
    }

    public static Brush GetMouseOverForegroundBrush(UIElement element)
    {
      return (Brush)element.GetValue(MouseOverForegroundBrushProperty);
    }

    #endregion

    #region MouseOverIconBrush property

    public static void SetMouseOverIconBrush(UIElement element, Brush value)
    {
      element.SetValue(MouseOverIconBrushProperty, value);
    }

    public static Brush GetMouseOverIconBrush(UIElement element)
    {
      return (Brush)element.GetValue(MouseOverIconBrushProperty);
    }

    #endregion

    #region AddEnabled property

    /// <summary>
    /// The Add, Edit, Delete and Reset flags all default to true, so an element only needs the
    /// attached value to turn an action off.
    /// </summary>
    public static void SetAddEnabled(UIElement element, bool value)
    {
      element.SetValue(AddEnabledProperty, value);
    }

    public static bool GetAddEnabled(UIElement element)
    {
      return (bool)element.GetValue(AddEnabledProperty);
    }

    #endregion

    #region EditEnabled property

    public static void SetEditEnabled(UIElement element, bool value)
    {
      element.SetValue(EditEnabledProperty, value);
    }

    public static bool GetEditEnabled(UIElement element)
    {
      return (bool)element.GetValue(EditEnabledProperty);
    }

    #endregion

    #region DeleteEnabled property

    public static void SetDeleteEnabled(UIElement element, bool value)
    {
      element.SetValue(DeleteEnabledProperty, value);
    }

    public static bool GetDeleteEnabled(UIElement element)
    {
      return (bool)element.GetValue(DeleteEnabledProperty);
    }

    #endregion

    #region ResetEnabled property

    public static void SetResetEnabled(UIElement element, bool value)
    {
      element.SetValue(ResetEnabledProperty, value);
    }

    public static bool GetResetEnabled(UIElement element)
    {
      return (bool)element.GetValue(ResetEnabledProperty);
    }

    #endregion

    #endregion

    #region Common

    #region CornerRadius property

    /// <summary>
    /// CornerRadius defaults to default(CornerRadius), which has all four corners at 0.
    /// </summary>
    public static void SetCornerRadius(UIElement element, CornerRadius value)
    {
      element.SetValue(CornerRadiusProperty, value);
    }

    public static CornerRadius GetCornerRadius(UIElement element)
    {
      return (CornerRadius)element.GetValue(CornerRadiusProperty);
    }

    #endregion

    #region LabelAlternateContentProperty

    /// <summary>
    /// Accessors accept only a Label; the stored string stays null until set.
    /// </summary>
    public static void SetLabelAlternateContent(Label element, string value)
    {
      element.SetValue(LabelAlternateContentProperty, value);
    }

    public static string GetLabelAlternateContent(Label element)
    {
      return (string)element.GetValue(LabelAlternateContentProperty);
    }

    #endregion

    #region PasswordValueProperty

    /// <summary>
    /// PasswordBox.Password is not a dependency property and cannot be bound, so this callback
    /// copies the attached value into the box. It acts only on a PasswordBox and a non-null string;
    /// setting the value to null leaves the box unchanged and subscribes nothing.
    /// </summary>
    private static void PasswordValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
      if (dependencyObject is PasswordBox passwordBox && args.NewValue is string newValue)
      {
        // The box's Tag holds the per-box state. A box whose Tag already holds something else has
        // it replaced here, and if Tag is later replaced again, the next change subscribes another
        // handler.
        if (passwordBox.Tag is not PasswordValueData data)
        {
          passwordBox.Tag = data = new PasswordValueData(isSubscribed: true);

          // The handler runs on every keystroke and pushes the box's Password into the attached
          // property, so a two-way binding carries typed text out to the source.
          passwordBox.PasswordChanged += (s, e) =>
          {
            try
            {
              // The flag is raised before SetValue because SetValue runs this callback again
              // within the same call stack.
              data.IsPasswordChanging = true;
              passwordBox.SetValue(PasswordValueProperty, passwordBox.Password);
            }
            finally
            {
              // Reset in finally so an exception from a binding does not leave the flag on and
              // block later updates from the source.
              data.IsPasswordChanging = false;
            }
          };
        }

        // Skipped while the box itself is the source. Example: typing "ab" raises PasswordChanged,
        // SetValue("ab") reenters here with the flag set, and Password is not reassigned over the
        // text being typed. When a binding sets "x" instead, the flag is clear, Password becomes
        // "x", and the handler then writes the same "x" back, which does not change the property
        // again.
        if (data.IsPasswordChanging == false)
          passwordBox.Password = newValue;
      }
    }

    /// <summary>
    /// Workaround because PasswordBox.Select() is not available
    /// </summary>
    private static void SetSelection(PasswordBox passwordBox, int start, int length)
    {
      passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, length });
    }

    /// <summary>Password helper for restricting displaying the value</summary>
    private class PasswordValueData
    {
      public PasswordValueData(bool isSubscribed)
      {
        IsSubscribed = isSubscribed;
      }

      public bool IsSubscribed { get; }
      /// <summary>
      /// True only for the duration of the PasswordChanged handler's SetValue call.
      /// </summary>
      public bool IsPasswordChanging { get; set; }
    }

    /// <summary>
    /// PasswordValue is registered to bind two-way by default, so a binding in XAML needs no Mode
    /// to receive typed text.
    /// </summary>
    public static void SetPasswordValue(PasswordBox element, string value)
    {
      element.SetValue(PasswordValueProperty, value);
    }

    public static string GetPasswordValue(PasswordBox element)
    {
      return (string)element.GetValue(PasswordValueProperty);
    }

    #endregion

    #region PanelWidth property

    /// <summary>
    /// Panel sizes are ints defaulting to 0, and the accessors accept only a Control.
    /// </summary>
    public static void SetPanelWidth(Control element, int value)
    {
      element.SetValue(PanelWidthProperty, value);
    }

    public static int GetPanelWidth(Control element)
    {
      return (int)element.GetValue(PanelWidthProperty);
    }

    #endregion

    #region PanelHeight property

    public static void SetPanelHeight(Control element, int value)
    {
      element.SetValue(PanelHeightProperty, value);
    }

    public static int GetPanelHeight(Control element)
    {
      return (int)element.GetValue(PanelHeightProperty);
    }

    #endregion

    #region IconIndex property

    /// <summary>
    /// Accessors accept only a ContentControl; the index defaults to 0.
    /// </summary>
    public static void SetIconIndex(ContentControl element, int value)
    {
      element.SetValue(IconIndexProperty, value);
    }

    public static int GetIconIndex(ContentControl element)
    {
      return (int)element.GetValue(IconIndexProperty);
    }

    #endregion

    #endregion

    #region Icon

    #region IconSource property

    /// <summary>
    /// ImageSource stores a plain string, unlike Source below, which stores a Uri; neither is
    /// parsed or checked when set.
    /// </summary>
    public static void SetImageSource(UIElement element, string value)
    {
      element.SetValue(ImageSourceProperty, value);
    }

    public static string GetImageSource(UIElement element)
    {
      return (string)element.GetValue(ImageSourceProperty);
    }

    #endregion

    #region Source property

    public static void SetSource(UIElement element, Uri value)
    {
      element.SetValue(SourceProperty, value);
    }

    public static Uri GetSource(UIElement element)
    {
      return (Uri)element.GetValue(SourceProperty);
    }

    #endregion

    #region IconStyle property

    public static void SetIconStyle(UIElement element, Style value)
    {
      element.SetValue(IconStyleProperty, value);
    }

    public static Style GetIconStyle(UIElement element)
    {
      return (Style)element.GetValue(IconStyleProperty);
    }

    #endregion

    #region IconSourceWidth property

    /// <summary>
    /// Source sizes are doubles defaulting to 0, unlike the int-typed IconWidth and IconHeight.
    /// </summary>
    public static void SetSourceWidth(UIElement element, double value)
    {
      element.SetValue(SourceWidthProperty, value);
    }

    public static double GetSourceWidth(UIElement element)
    {
      return (double)element.GetValue(SourceWidthProperty);
    }

    #endregion

    #region IconSourceHeight property

    public static void SetSourceHeight(UIElement element, double value)
    {
      element.SetValue(SourceHeightProperty, value);
    }

    public static double GetSourceHeight(UIElement element)
    {
      return (double)element.GetValue(SourceHeightProperty);
    }

    #endregion

    #endregion

    #region TabControlExtensions

    #region LabelPosition property

    /// <summary>
    /// LabelPosition is a free-form string defaulting to "Top"; any string is stored as given
    /// without checking.
    /// </summary>
    public static void SetLabelPosition(UIElement element, string value)
    {
      element.SetValue(LabelPositionProperty, value);
    }

    public static string GetLabelPosition(UIElement element)
    {
      return (string)element.GetValue(LabelPositionProperty);
    }

    #endregion

    #region TabPanelHorizontalAlignment property

    /// <summary>
    /// Alignment defaults to HorizontalAlignment.Left.
    /// </summary>
    public static void SetTabPanelHorizontalAlignment(UIElement element, HorizontalAlignment value)
    {
      element.SetValue(TabPanelHorizontalAlignmentProperty, value);
    }

    public static HorizontalAlignment GetTabPanelHorizontalAlignment(UIElement element)
    {
      return (HorizontalAlignment)element.GetValue(TabPanelHorizontalAlignmentProperty);
    }

    #endregion

    #region TabPanelHeaderMargin property

    /// <summary>
    /// Header margin defaults to a zero Thickness.
    /// </summary>
    public static void SetTabPanelHeaderMargin(UIElement element, Thickness value)
    {
      element.SetValue(TabPanelHeaderMarginProperty, value);
    }

    public static Thickness GetTabPanelHeaderMargin(UIElement element)
    {
      return (Thickness)element.GetValue(TabPanelHeaderMarginProperty);
    }

    #endregion

    #endregion
  }
}
