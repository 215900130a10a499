/*
 * Extends NavigationPage with a bindable Command and CommandParameter held as bindable properties.
 * Neither value is used anywhere in this class.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Talreren.App.Forms.Common.Layouts
{
    public class CustomNavigationPage : NavigationPage
    {
        public CustomNavigationPage() { }
        /// <summary>
        /// Passes the root page to NavigationPage, which shows it as the first page.
        /// </summary>
        public CustomNavigationPage(Page root) : base(root) { }

        /// <summary>
        /// TwoWay by default, so a value set here can be written back to the bound source.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command),
            typeof(ICommand),
            typeof(CustomNavigationPage),
            defaultBindingMode: BindingMode.TwoWay);


        /// <summary>
        /// OneWay by default, unlike the command.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter),
            typeof(object),
            typeof(CustomNavigationPage),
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
