/*
 * A button shows a nullable time and opens a popup to set, clear or keep it. The constructor
 * builds the popup once, and each click pushes that same instance. The popup holds a Clear button,
 * a picker chosen by platform (Syncfusion SfTimePicker on UWP, Xamarin.Forms TimePicker
 * elsewhere), and Done and Cancel buttons. NullableTime is a two-way bindable property: its change
 * callback refreshes the button text and, for a non-null value, moves the active picker's wheel to
 * that time. Only one of the two picker fields is ever assigned, so every access to them branches
 * on UseWindowsPicker.
 */
using Talreren.App.Core.Resx;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.Pickers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
    public class NullableTimePicker : Button
    {
        /// <summary>
        /// Assigned in CreatePopup only when UseWindowsPicker is true; otherwise it stays null.
        /// </summary>
        private SfTimePicker win_timepicker;
        /// <summary>
        /// Assigned in CreatePopup only when UseWindowsPicker is false; on UWP it stays null.
        /// </summary>
        private TimePicker oth_timepicker;
        /// <summary>
        /// Built once by CreatePopup and pushed again on every click, so the picker inside it keeps
        /// its wheel position between openings.
        /// </summary>
        Rg.Plugins.Popup.Pages.PopupPage popup;

        /// <summary>
        /// Does the same steps as the Clear button's command. It sets the value to null, which only
        /// refreshes the text, then closes the popup and resets the wheel to the current time of
        /// day, so the next opening starts at now.
        /// </summary>
        async void ClearTime()
        {
            NullableTime = null;
            await PopupNavigation.PopAsync(true);

            if (UseWindowsPicker)
            {
                win_timepicker.Time = DateTime.Now.TimeOfDay;
            }
            else
            {
                oth_timepicker.Time = DateTime.Now.TimeOfDay;
            }
        }

        /// <summary>
        /// Copies the wheel's time into NullableTime, which runs OnNullableTimeChanged to update
        /// the text, and then closes the popup.
        /// </summary>
        async void ApplyTime()
        {
            if (UseWindowsPicker)
            {
                NullableTime = win_timepicker.Time;
            }
            else
            {
                NullableTime = oth_timepicker.Time;
            }

            await PopupNavigation.PopAsync(true);

        }

        /// <summary>
        /// Defaults to null, so a new picker shows "...". TwoWay lets a Done or Clear choice flow
        /// back to the bound source.
        /// </summary>
        public static readonly BindableProperty NullableTimeProperty = BindableProperty.Create(
            "NullableTime",
            typeof(TimeSpan?),
            typeof(NullableTimePicker),
            null,
            BindingMode.TwoWay, null,
            NullableTimePicker.OnNullableTimeChanged);

        /// <summary>
        /// Static and read from the runtime platform, so it gives the same answer for every
        /// instance. CreatePopup and every later picker access rely on that, since only the
        /// matching field exists.
        /// </summary>
        public static bool UseWindowsPicker
        {
            get { return Device.RuntimePlatform == Device.UWP; }
        }

        public TimeSpan? NullableTime
        {
            get
            {
                return (TimeSpan?)GetValue(NullableTimeProperty);
            }
            set
            {
                SetValue(NullableTimeProperty, value);
            }
        }

        void Popup_Disappearing(object s, EventArgs e)
        {
            UpdateText();
        }

        /// <summary>
        /// Only a non-null TimeSpan goes on past this check; clearing to null refreshes the text
        /// and leaves the picker's wheel as it was.
        /// </summary>
        private static void OnNullableTimeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // If the cast fails, picker is null and the null-conditional call below does nothing.
            var picker = bindable as NullableTimePicker;

            TimeSpan time;

            // A null value or a non-TimeSpan value takes the else branch.
            if (picker != null && newValue is TimeSpan)
            {
                time = (TimeSpan)newValue;
            }
            else
            {
                picker?.UpdateText();
                return;
            }

            picker.UpdateText();

            // Writing the value to the wheel makes a reopened popup show the stored time. For
            // example, if the binding sets 08:30, the next popup opens at 08:30. This relies on
            // CreatePopup having run, which the constructor does.
            if (UseWindowsPicker)
            {
                picker.win_timepicker.Time = time;
            }
            else
            {
                picker.oth_timepicker.Time = time;
            }
        }

        /// <summary>
        /// UpdateText runs first, so the button shows "..." before any binding is applied.
        /// CreatePopup must follow, because the picker fields it assigns are needed by the change
        /// callback.
        /// </summary>
        public NullableTimePicker()
        {
            this.BackgroundColor = Color.White;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.BorderColor = Color.Gray;

            this.Clicked += NullableTimePicker_Clicked;

            UpdateText();

            CreatePopup();
        }

        public void UpdateText()
        {
            // TimeSpan.ToString uses the constant format, so 8 hours 30 minutes shows as
            // "08:30:00".
            this.Text = NullableTime.HasValue ? NullableTime.Value.ToString() : "...";
        }

        private void NullableTimePicker_Clicked(object sender, EventArgs e)
        {
            // Not awaited, so the click handler returns as soon as the push starts.
            Navigation.PushPopupAsync(popup);
        }

        /// <summary>
        /// Assignment expressions inside the initializer keep references to the three buttons and
        /// the frame. That lets their theme colours be set after the tree is built.
        /// </summary>
        public void CreatePopup()
        {
            Button clearButton = null;
            Button doneButton = null;
            Button cancelButton = null;
            Frame frame = null;

            popup = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(20, 20, 20, 20),
                    HorizontalOptions = LayoutOptions.Center,
                    Children = {
                        (frame = new Frame {
                            CornerRadius= 6,
                            BackgroundColor = Color.White,
                            HasShadow = true,
                            Content = new StackLayout
                            {
                               Children =
                               {
                                     (clearButton = new Button {
                                          Text = AppResources.Clear,
                                          BackgroundColor =   Color.Black,
                                          TextColor = Color.White,
                                          HorizontalOptions = LayoutOptions.End,
                                          Command = new Command( async () => {
                                                // Setting null first means the change callback only
                                                // refreshes the text and leaves the wheel alone. The
                                                // wheel is reset to now only after the popup has
                                                // closed.
                                                NullableTime = null;
                                                await  PopupNavigation.PopAsync(true);

                                                if(UseWindowsPicker)
                                                {
                                                    win_timepicker.Time = DateTime.Now.TimeOfDay;
                                                }
                                                else
                                                {
                                                    this.oth_timepicker.Time = DateTime.Now.TimeOfDay;
                                                }
                                          })
                                      }),
                                     UseWindowsPicker?
                                     (win_timepicker = new  SfTimePicker {
                                            Time  = DateTime.Now.TimeOfDay,
                                            HeaderHeight = 0,
                                            EnableLooping = true,
                                            Format = TimeFormat.HourMinuteSeconds
                                      })
                                     : (View)(oth_timepicker = new TimePicker()),
 
                                      new StackLayout {
                                          Orientation = StackOrientation.Horizontal,
                                          HorizontalOptions = LayoutOptions.CenterAndExpand,
                                          Children =
                                          {
                                              (doneButton = new Button {
                                                  Text = AppResources.Done,
                                                  BackgroundColor = Color.Black,
                                                  TextColor = Color.White,
                                                  HorizontalOptions = LayoutOptions.Center,
                                                  Command = new Command( async () => {

                                                      // Reads whichever picker was created, matching the
                                                      // branch taken in the initializer above.
                                                      if(UseWindowsPicker)
                                                      {
                                                          NullableTime = win_timepicker.Time;
                                                      }
                                                      else
                                                      {
                                                          NullableTime = oth_timepicker.Time;
                                                      }

                                                      // Closing raises Disappearing, which refreshes the
                                                      // text a second time after the change callback.
                                                      await PopupNavigation.PopAsync(true);
                                                  })
                                              }),
                                               new StackLayout
                                               {
                                                  WidthRequest = 20
                                              },
                                              (cancelButton = new Button {
                                                  Text = AppResources.Cancel,
                                                  BackgroundColor = Color.Black,
                                                  TextColor = Color.White,
                                                  HorizontalOptions = LayoutOptions.Center,
                                                  Command = new Command( async () => {
                                                      // Cancel leaves NullableTime unchanged. Any
                                                      // scrolling done on the wheel stays there until the
                                                      // next Clear, Done or bound change.
                                                      await  PopupNavigation.PopAsync(true);
                                                  })
                                              })
                                          }
                                      }
                                   }
                               } //End Stack Popup
                         }) // End Popup
                    }
                }// End Stack
            };


            // SetAppThemeColor takes the light-theme colour first and the dark-theme colour
            // second. These buttons invert from black on white to white on black.
            clearButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.Black, Color.White);
            clearButton.SetAppThemeColor(Button.TextColorProperty, Color.White, Color.Black);

            // On UWP this field is null, so the SfTimePicker gets no theme colours here.
            if (this.oth_timepicker != null)
            {
                this.oth_timepicker.SetAppThemeColor(TimePicker.TextColorProperty, Color.Black, Color.White);
                this.oth_timepicker.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#F6F6F6"), Color.FromHex("#2b2a2a"));
            }

            doneButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.Black, Color.White);
            doneButton.SetAppThemeColor(Button.TextColorProperty, Color.White, Color.Black);

            cancelButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.Black, Color.White);
            cancelButton.SetAppThemeColor(Button.TextColorProperty, Color.White, Color.Black);

            frame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White,Color.Black);

            // Confirm, clear and cancel all close the popup, so the text is refreshed here once
            // more.
            popup.Disappearing += (object s,EventArgs e) => {
                 UpdateText();
           };
        }
    }
}
