// Stand-in for HandyControl's NumericUpDown (HandyControl is served by no package registry): a text
// box to type the number in and two buttons that step it by one.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using HandyControl.Data;

namespace HandyControl.Controls
{
    /// <summary>
    /// A number box whose Value is kept within Minimum..Maximum. Each change of Value raises
    /// ValueChanged.
    /// </summary>
    public class NumericUpDown : UserControl
    {
        private readonly TextBox _textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
        private double _value;
        private double _minimum = double.MinValue;
        private double _maximum = double.MaxValue;

        public event EventHandler<FunctionEventArgs<double>> ValueChanged;

        public NumericUpDown()
        {
            var upButton = new RepeatButton { Content = "+", Width = 20 };
            var downButton = new RepeatButton { Content = "-", Width = 20 };
            upButton.Click += (sender, e) => Value += 1;
            downButton.Click += (sender, e) => Value -= 1;
            _textBox.LostFocus += (sender, e) => ApplyText();
            _textBox.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Enter)
                    ApplyText();
            };

            var panel = new DockPanel();
            DockPanel.SetDock(upButton, Dock.Right);
            DockPanel.SetDock(downButton, Dock.Right);
            panel.Children.Add(upButton);
            panel.Children.Add(downButton);
            panel.Children.Add(_textBox);
            Content = panel;
            ShowValue();
        }

        public double Value
        {
            get => _value;
            set
            {
                var newValue = Math.Max(_minimum, Math.Min(_maximum, value));
                if (newValue != _value)
                {
                    _value = newValue;
                    ValueChanged?.Invoke(this, new FunctionEventArgs<double>(newValue));
                }
                ShowValue();
            }
        }

        public double Minimum
        {
            get => _minimum;
            set
            {
                _minimum = value;
                Value = _value;
            }
        }

        public double Maximum
        {
            get => _maximum;
            set
            {
                _maximum = value;
                Value = _value;
            }
        }

        /// <summary>
        /// Takes the typed number; text that is no number puts the current value back.
        /// </summary>
        private void ApplyText()
        {
            if (double.TryParse(_textBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var typed))
                Value = typed;
            else
                ShowValue();
        }

        private void ShowValue()
        {
            _textBox.Text = _value.ToString(CultureInfo.CurrentCulture);
        }
    }
}
