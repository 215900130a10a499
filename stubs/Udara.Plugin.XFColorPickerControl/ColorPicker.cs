// Stand-in for Udara.Plugin.XFColorPickerControl (not served): a colour picker that keeps the picked colour and raises PickedColorChanged when it changes.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Udara.Plugin.XFColorPickerControl
{
    public class ColorPicker : View
    {
        public static readonly BindableProperty PickedColorProperty =
            BindableProperty.Create(nameof(PickedColor), typeof(Color), typeof(ColorPicker), Color.Default,
                propertyChanged: (b, o, n) => ((ColorPicker)b).PickedColorChanged?.Invoke(b, (Color)n));

        // Raised with the new colour whenever a colour is picked.
        public event EventHandler<Color> PickedColorChanged;

        public Color PickedColor
        {
            get => (Color)GetValue(PickedColorProperty);
            set => SetValue(PickedColorProperty, value);
        }

        public ColorFlowDirection ColorFlowDirection { get; set; }

        public ColorSpectrumStyle ColorSpectrumStyle { get; set; }

        // The colours of the spectrum, as colour strings.
        public IEnumerable BaseColorList { get; set; }

        public double PointerRingBorderUnits { get; set; }

        public double PointerRingDiameterUnits { get; set; }

        public double PointerRingPositionXUnits { get; set; }

        public double PointerRingPositionYUnits { get; set; }
    }

    public enum ColorFlowDirection
    {
        Horizontal,
        Vertical
    }

    public enum ColorSpectrumStyle
    {
        TintToHueToShadeStyle
    }
}
