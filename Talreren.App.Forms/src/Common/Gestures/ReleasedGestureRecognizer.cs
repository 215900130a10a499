/*
 * Declares a gesture recognizer that holds a bindable command and parameter for a release. This
 * class only stores the two values through bindable properties and never executes the command.
 */
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace Talreren.App.Forms.Common.Gestures
{
    public class ReleasedGestureRecognizer : Element, IGestureRecognizer, INotifyPropertyChanged
    {
        /// <summary>
        /// TwoWay by default, so a bound command can also be written back to its source.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command),
            typeof(ICommand),
            typeof(ReleasedGestureRecognizer),
            defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// OneWay by default, so the parameter follows its source only.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter),
            typeof(object),
            typeof(ReleasedGestureRecognizer),
            defaultBindingMode: BindingMode.OneWay);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set
            {
                SetValue(CommandProperty, value);
            }
        }
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
    }
}
