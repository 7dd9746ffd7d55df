// Stand-in for Telerik's WPF controls, which no registry serves: the two controls the views use,
// with only the members they set, under the XAML namespace the views name.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Shows its content and, while IsBusy, BusyContent on a shade over it.
    /// </summary>
    public class RadBusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(RadBusyIndicator));

        public static readonly DependencyProperty BusyContentProperty =
            DependencyProperty.Register("BusyContent", typeof(object), typeof(RadBusyIndicator));

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public object BusyContent
        {
            get { return GetValue(BusyContentProperty); }
            set { SetValue(BusyContentProperty, value); }
        }

        static RadBusyIndicator()
        {
            var shade = new FrameworkElementFactory(typeof(Border));
            shade.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0xFF, 0xFF, 0xFF)));
            shade.SetBinding(VisibilityProperty, new Binding("IsBusy") { RelativeSource = RelativeSource.TemplatedParent, Converter = new BooleanToVisibilityConverter() });
            var busyContent = new FrameworkElementFactory(typeof(ContentPresenter));
            busyContent.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            busyContent.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            busyContent.SetBinding(ContentPresenter.ContentProperty, new Binding("BusyContent") { RelativeSource = RelativeSource.TemplatedParent });
            shade.AppendChild(busyContent);
            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            grid.AppendChild(shade);
            TemplateProperty.OverrideMetadata(typeof(RadBusyIndicator), new FrameworkPropertyMetadata(new ControlTemplate(typeof(RadBusyIndicator)) { VisualTree = grid }));
        }
    }

    /// <summary>
    /// A text box for a date and time, written and read in Culture's short date and time patterns.
    /// </summary>
    public class RadDateTimePicker : TextBox
    {
        public static readonly DependencyProperty SelectedValueProperty =
            DependencyProperty.Register("SelectedValue", typeof(DateTime?), typeof(RadDateTimePicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((RadDateTimePicker)d).ShowValue()));

        public DateTime? SelectedValue
        {
            get { return (DateTime?)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;

        private void ShowValue()
        {
            if (IsKeyboardFocusWithin) return;
            var format = Culture.DateTimeFormat;
            Text = SelectedValue.HasValue ? SelectedValue.Value.ToString(format.ShortDatePattern + " " + format.ShortTimePattern, Culture) : "";
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            DateTime value;
            if (DateTime.TryParse(Text, Culture, DateTimeStyles.None, out value))
                SelectedValue = value;
            ShowValue();
        }
    }
}
