/*
 * Declares a gesture recognizer that holds a bindable command and command parameter for a press,
 * set from bindings or code. Nothing in this class runs the command or detects a press.
 */
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace Talreren.App.Forms.Common.Gestures
{
    public class PressedGestureRecognizer : Element, IGestureRecognizer, INotifyPropertyChanged
    {
        /// <summary>
        /// OneWay by default: the parameter only follows its binding source and never writes back
        /// to it.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter),
            typeof(object),
            typeof(PressedGestureRecognizer),
            defaultBindingMode: BindingMode.OneWay);


        /// <summary>
        /// TwoWay by default, unlike the parameter, so a command assigned here can be pushed back
        /// to a bound source property.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command),
            typeof(ICommand),
            typeof(PressedGestureRecognizer),
            defaultBindingMode: BindingMode.TwoWay);

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set
            {
                SetValue(CommandProperty, value);
            }
        }
    }
}
