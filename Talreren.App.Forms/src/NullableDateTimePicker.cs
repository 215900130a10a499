/*
 * Shows a nullable date and time on a button and lets the user edit it in a popup with a date
 * picker and one time picker. When the popup is built, NullableTimePicker.UseWindowsPicker chooses
 * between a Syncfusion SfTimePicker and a Xamarin.Forms TimePicker. The change callback and the
 * Clear and Done commands read that flag again and assume only the matching field was assigned.
 * Done joins the picked date and time into NullableDate. The change callback splits any new value
 * back into both pickers and refreshes the text. Clear sets null and resets both pickers to now.
 */
using System;

using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using Talreren.App.Core.Services;

namespace Talreren.App.Forms
{
    public class NullableDateTimePicker : Button
    {
        /// <summary>
        /// Two-way by default, so Done and Clear write back through a binding that sets no mode.
        /// The null default raises no change callback, which is why the constructor sets the first
        /// text itself.
        /// </summary>
        public static readonly BindableProperty NullableDateProperty =
            BindableProperty.Create(
                propertyName: "NullableDate",
                returnType: typeof(DateTime?),
                declaringType: typeof(NullableDateTimePicker),
                defaultValue: default(DateTime?),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnNullableDateChanged);

        public DateTime? NullableDate
        {
            get { return (DateTime?)GetValue(NullableDateProperty); }
            set { SetValue(NullableDateProperty, value); }
        }

        /// <summary>
        /// Runs for every change of NullableDate, whether from a binding or from Done and Clear.
        /// The pickers it writes are assigned in CreatePopup, which the constructor calls, so they
        /// exist once construction ends.
        /// </summary>
        static void OnNullableDateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as NullableDateTimePicker;

            if (view == null)
            {
                return;
            }

            // A null value refreshes the text and returns before any picker is touched.
            if (!(newValue is DateTime))
            {
                view.UpdateText();
                return;
            }

            var date = (DateTime)newValue;

            view.UpdateText();
            // The value is split between the two pickers. For a value of 14:30 on some day, the
            // date picker gets that day at midnight and the time picker gets 14:30.
            view.picker.Date = date.Date;

            // Only the time picker that CreatePopup built is non-null, so this branch must agree
            // with the flag's value at construction.
            if (NullableTimePicker.UseWindowsPicker)
            {
                view.win_timepicker.Time = date.TimeOfDay;
            }
            else
            {
                view.oth_timepicker.Time = date.TimeOfDay;
            }
        }




        /// <summary>
        /// CreatePopup assigns only one of the two time-picker fields, and the other stays null for
        /// the life of the control. The Syncfusion picker starts at the current time, with a
        /// 24-hour HHmm format, looping lists and no header.
        /// </summary>
        DatePicker picker;
        Syncfusion.XForms.Pickers.SfTimePicker win_timepicker;
        Xamarin.Forms.TimePicker oth_timepicker;
        Rg.Plugins.Popup.Pages.PopupPage popup;


        public NullableDateTimePicker()
        {
            this.BackgroundColor = Color.White;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.BorderColor = Color.Gray;


            // The single popup from CreatePopup is pushed on every click, so the pickers keep
            // their last values between openings, including a selection abandoned with Cancel.
            this.Clicked += (object sender, EventArgs e) =>
            {
                this.Navigation.PushPopupAsync(this.popup);
            };

            this.UpdateText();

            this.CreatePopup();
        }


        public void UpdateText()
        {
            // Passing LocalizationManager.DateCulture as the format provider gives that culture's
            // general pattern, which includes both date and time; a null value gives "...".
            this.Text = NullableDate != null ? ((DateTime)NullableDate).ToString(LocalizationManager.DateCulture) : "...";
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
                    Padding = new Thickness(20d,20d,20d,20d),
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
                                            // "..." without touching the pickers. Both pickers are
                                            // reset to the current date and time only after the
                                            // pop, so the next opening starts at now.
                                            NullableDate = null;
                                            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
                                            this.picker.Date = DateTime.Now;

                                            if (NullableTimePicker.UseWindowsPicker)
                                            {
                                                this.win_timepicker.Time = DateTime.Now.TimeOfDay;
                                            }
                                            else
                                            {
                                                this.oth_timepicker.Time = DateTime.Now.TimeOfDay;
                                            }
                                        })
                                    }),

                                    //Picker
                                    (this.picker = new DatePicker()),

                                    NullableTimePicker.UseWindowsPicker ?
                                        (Xamarin.Forms.View)(this.win_timepicker = new Syncfusion.XForms.Pickers.SfTimePicker() {
                                            Time = DateTime.Now.TimeOfDay, 
                                            HeaderHeight = 0d, 
                                            EnableLooping = true,
                                            Format = Syncfusion.XForms.Pickers.TimeFormat.HHmm
                                        }) 
                                        : 
                                        (Xamarin.Forms.View)(this.oth_timepicker = new Xamarin.Forms.TimePicker()),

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

                                                    // Done builds the value from the date picker's day
                                                    // plus the selected time. Adding the TimeSpan to a
                                                    // DateTimeOffset and taking .DateTime gives the
                                                    // plain clock value. For example, a day at midnight
                                                    // plus 09:15 gives that day at 09:15, with
                                                    // DateTimeKind.Unspecified.
                                                    var d = new DateTimeOffset(this.picker.Date);

                                                    if (NullableTimePicker.UseWindowsPicker)
                                                    {
                                                        this.NullableDate = d.Add(this.win_timepicker.Time).DateTime;
                                                    }
                                                    else
                                                    {
                                                        this.NullableDate = d.Add(this.oth_timepicker.Time).DateTime;
                                                    }

                                                    // The value is set before the pop, so the change
                                                    // callback has already updated the text and the
                                                    // pickers by the time Disappearing fires.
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
            // The light color comes first and the dark one second, so the buttons and pickers
            // switch between dark-on-light and light-on-dark with the app theme.
            clearButton.SetAppThemeColor(Button.TextColorProperty, Color.White, Color.Black);

            //Mid
            this.picker.SetAppThemeColor(DatePicker.TextColorProperty, Color.Black, Color.White);
            this.picker.SetAppThemeColor(DatePicker.BackgroundColorProperty, Color.FromHex("#F6F6F6"), Color.FromHex("#2b2a2a"));
            // Only the Xamarin.Forms TimePicker gets theme colors. When the Syncfusion picker was
            // built, this field is null and that picker keeps its own colors.
            if (this.oth_timepicker != null)
            {
                this.oth_timepicker.SetAppThemeColor(TimePicker.TextColorProperty, Color.Black, Color.White);
                this.oth_timepicker.SetAppThemeColor(TimePicker.BackgroundColorProperty, Color.FromHex("#F6F6F6"), Color.FromHex("#2b2a2a"));
            }

            //Bottom
            doneButton.SetAppThemeColor(Button.BackgroundColorProperty, Color.Black, Color.White);
            doneButton.SetAppThemeColor(Button.TextColorProperty, Color.White, Color.Black);
            cancelButton.SetAppThemeColor(Button.BackgroundColorProperty, Color.Black, Color.White);
            cancelButton.SetAppThemeColor(Button.TextColorProperty, Color.White, Color.Black);
            

            // Cancel and a tap outside close the popup without changing NullableDate, so no change
            // callback runs on those paths and this handler is what refreshes the text.
            this.popup.Disappearing += (s, e) =>
            {
                UpdateText();
            };
        }
    }
}
