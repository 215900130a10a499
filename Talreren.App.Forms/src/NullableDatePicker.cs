/*
 * Shows a nullable date on a button and lets the user edit it in a popup. The button text is the
 * date in short form, or "..." when there is no date. A click pushes one popup, which the
 * constructor builds once; it holds a Clear button, a DatePicker, and Done and Cancel buttons.
 * Done and Clear write NullableDate. Its change callback refreshes the text and, when the value is
 * a real date, copies it into the inner picker, so the value and the popup stay in step in both
 * directions.
 */
using System;

using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using Talreren.App.Core.Services;

namespace Talreren.App.Forms
{
    public class NullableDatePicker : Button
    {
        /// <summary>
        /// Binds two-way by default, so a date committed in the popup reaches the bound property
        /// even if the binding sets no mode. The default is null, and a default value raises no
        /// change callback, so the constructor sets the first text itself.
        /// </summary>
        public static readonly BindableProperty NullableDateProperty =
            BindableProperty.Create(
                propertyName: "NullableDate",
                returnType: typeof(DateTime?),
                declaringType: typeof(NullableDatePicker),
                defaultValue: default(DateTime?),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnNullableDateChanged);

        public DateTime? NullableDate
        {
            get { return (DateTime?)GetValue(NullableDateProperty); }
            set { SetValue(NullableDateProperty, value); }
        }

        /// <summary>
        /// Runs after every change of NullableDate, whether it comes from a binding or from the
        /// Clear and Done commands. It reads view.picker, which is assigned only inside
        /// CreatePopup; the constructor calls CreatePopup, so the picker exists by the time any
        /// value changes.
        /// </summary>
        static void OnNullableDateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as NullableDatePicker;

            if (view == null)
            {
                return;
            }

            // A null value refreshes the text and stops here, so the inner picker is not touched.
            if (!(newValue is DateTime))
            {
                view.UpdateText();
                return;
            }

            var date = (DateTime)newValue;

            view.UpdateText();
            // Writing the date into the inner picker makes the next opening start on the current
            // value. When Done made the change, this writes back the date the picker already
            // holds.
            view.picker.Date = date;
        }




        /// <summary>
        /// Both fields are set once by CreatePopup and reused for every opening, so the picker
        /// keeps the date it last showed between openings, including a selection left behind by
        /// Cancel.
        /// </summary>
        DatePicker picker;
        Rg.Plugins.Popup.Pages.PopupPage popup;

        public NullableDatePicker()
        {
            this.BackgroundColor = Color.White;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.BorderColor = Color.Gray;


            // The same popup instance is pushed on every click; the push is not awaited, so the
            // handler returns at once.
            this.Clicked += (object sender, EventArgs e) =>
            {
                this.Navigation.PushPopupAsync(this.popup);
            };

            this.UpdateText();

            this.CreatePopup();
        }


        /// <summary>
        /// ToShortDateString follows the current culture. Both the change callback and the popup's
        /// Disappearing handler call this.
        /// </summary>
        public void UpdateText()
        {
            this.Text = NullableDate != null ? ((DateTime)NullableDate).ToShortDateString() : "...";
        }

        public void CreatePopup()
        {
            Frame frame;
            Button clearButton;
            Button doneButton;
            Button cancelButton;

            this.popup = new Rg.Plugins.Popup.Pages.PopupPage()
            {
                Content = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(20d, 20d, 20d, 20d),
                    HorizontalOptions = LayoutOptions.Center,
                    Children = {
                        (frame = new Frame()
                        {
                            CornerRadius = 6,
                            BackgroundColor = Color.White,
                            HasShadow = true,
                            Content = new StackLayout()
                            {
                                Children =
                                {
                                    //dismiss button
                                    (clearButton = new Button {
                                        Text = Talreren.App.Core.Resx.AppResources.Clear,
                                        HorizontalOptions = LayoutOptions.End,
                                        Command = new Command(async () => {
                                            // Setting null first makes the change callback show
                                            // "..." and leave the inner picker untouched. The
                                            // picker is reset to today only after the popup has
                                            // been popped, so the next opening starts on today
                                            // rather than on the cleared date.
                                            NullableDate = null;
                                            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
                                            picker.Date = DateTime.Now;
                                                })
                                    }),

                                    //Picker
                                    (this.picker = new DatePicker()),

                                    new StackLayout()
                                    {
                                        Orientation = StackOrientation.Horizontal,
                                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                                        Children = {
                                            //dismiss button
                                            (doneButton = new Button {
                                                Text = Talreren.App.Core.Resx.AppResources.Done,
                                                HorizontalOptions = LayoutOptions.Center,
                                                Command = new Command(async () => {
                                                    // The committed value comes straight from the
                                                    // picker. The change callback updates the text
                                                    // before the popup closes.
                                                    NullableDate = this.picker.Date;
                                                    await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
                                                })
                                            }),
                                            new StackLayout() { WidthRequest = 20 },                                            
                                            //dismiss button
                                            (cancelButton = new Button {
                                                Text = Talreren.App.Core.Resx.AppResources.Cancel,
                                                HorizontalOptions = LayoutOptions.Center,
                                                Command = new Command(async () => await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true))
                                            })
                                        }
                                    }
                                }
                            }
                        })
                    }
                }
            };

            //Default
            frame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

            //Top
            clearButton.SetAppThemeColor(Button.BackgroundColorProperty, Color.Black, Color.White);
            // SetAppThemeColor takes the light-theme color first and the dark-theme color second,
            // so the buttons show white text on black in light mode and the reverse in dark mode.
            // These calls override the colors set in the initializers above.
            clearButton.SetAppThemeColor(Button.TextColorProperty, Color.White, Color.Black);

            //Mid
            this.picker.SetAppThemeColor(DatePicker.TextColorProperty, Color.Black, Color.White);
            this.picker.SetAppThemeColor(DatePicker.BackgroundColorProperty, Color.FromHex("#F6F6F6"), Color.FromHex("#2b2a2a"));

            //Bottom
            doneButton.SetAppThemeColor(Button.BackgroundColorProperty, Color.Black, Color.White);
            doneButton.SetAppThemeColor(Button.TextColorProperty, Color.White, Color.Black);
            cancelButton.SetAppThemeColor(Button.BackgroundColorProperty, Color.Black, Color.White);
            cancelButton.SetAppThemeColor(Button.TextColorProperty, Color.White, Color.Black);


            // Every way of closing the popup, including Cancel and a tap outside, refreshes the
            // text.
            this.popup.Disappearing += (s, e) =>
            {
                UpdateText();
            };
        }
    }
}
