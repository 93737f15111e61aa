/*
 * Integer spin box: the Up and Down buttons step Value within Minimum and Maximum, typing is
 * limited to digits, pasting is blocked, and text left in the box is clamped into range when focus
 * leaves. The text box handlers are attached in the Loaded handler, not in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProxmoxDeploymentWizard.View.Layout
{
    public partial class NumericUpDownUserControl : UserControl
    {
        public NumericUpDownUserControl()
        {
            InitializeComponent();
            Loaded += NumericUpDownUserControl_Loaded;
        }

        private void NumericUpDownUserControl_Loaded(object sender, RoutedEventArgs e)
        {

            if (NumericUpDownTextBox != null)
            {
                NumericUpDownTextBox.PreviewTextInput += NumericUpDownTextBox_PreviewTextInput;
                DataObject.AddPastingHandler(NumericUpDownTextBox, DisablePaste);
                NumericUpDownTextBox.PreviewKeyDown += NumericUpDownTextBox_PreviewKeyDown;
                NumericUpDownTextBox.LostFocus += NumericUpDownTextBox_LostFocus;
            }
        }

        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Defaults to 1 and binds two-way unless a binding sets another mode; the default range is
        /// 1 to 15.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(int), typeof(NumericUpDownUserControl), new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public int Minimum
        {
            get => (int)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(int), typeof(NumericUpDownUserControl), new PropertyMetadata(1));

        public int Maximum
        {
            get => (int)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(int), typeof(NumericUpDownUserControl), new PropertyMetadata(15));

        /// <summary>
        /// Steps by one and never goes past Maximum; a Value that is already above Maximum is left
        /// unchanged.
        /// </summary>
        private void Up_Click(object sender, RoutedEventArgs e)
        {
            if (Value < Maximum)
            {
                Value++;
            }
        }

        private void Down_Click(object sender, RoutedEventArgs e)
        {
            if (Value > Minimum)
            {
                Value--;
            }
        }

        private void NumericUpDownTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects each typed chunk that is not an integer, such as a letter or a minus sign,
            // and rejects a 0 typed at the start of the text, so no leading zero can be entered.
            e.Handled = !int.TryParse(e.Text, out var value) || (value == 0 && NumericUpDownTextBox.CaretIndex == 0);
        }

        private void NumericUpDownTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            // Ctrl+V and Shift+Insert are swallowed here, and DisablePaste cancels any other
            // paste, such as one from the context menu.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.V || (Keyboard.Modifiers == ModifierKeys.Shift && e.Key == Key.Insert))
            {
                e.Handled = true;
            }
        }

        private void DisablePaste(object sender, DataObjectPastingEventArgs e)
        {
            e.CancelCommand();
        }

        /// <summary>
        /// Clamps typed text into range. With the defaults 1 to 15, 20 becomes 15 and 0 becomes 1
        /// through the Minimum check; the zero check is reached only when Minimum is 0 or below.
        /// Text that does not parse, such as an empty box, is reset to the current Value.
        /// </summary>
        private void NumericUpDownTextBox_LostFocus(object sender, RoutedEventArgs e)
        {

            if (int.TryParse(NumericUpDownTextBox.Text, out var value))
            {
                if (value < Minimum)
                {
                    Value = Minimum;
                    return;
                }
                if (value > Maximum)
                {
                    Value = Maximum;
                    return;
                }
                if (value == 0)
                {
                    Value = Minimum;
                    return;
                }
                Value = value;
                return;
            }
            NumericUpDownTextBox.Text = Value.ToString();
        }
    }
}
