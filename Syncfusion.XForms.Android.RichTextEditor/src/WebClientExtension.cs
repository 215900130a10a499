/*
 * Once the hosted web page finishes loading, this Android web client pushes the rich text editor's
 * settings into the page through a series of EvaluateJavascript calls. Values read from the editor
 * reached through formWebView become script call strings, in this order: fonts, height, initial
 * content, colors, placeholder, padding, direction, read-only state, sizing mode and word wrap.
 * The only state it keeps is isloaded, so content is loaded on the first completed load, while
 * every other setting is sent again on each completion. With the parameterless constructor
 * formWebView stays null, and progress events do nothing beyond the base call.
 */
using Android.Webkit;
using Syncfusion.XForms.RichTextEditor;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;

namespace Syncfusion.XForms.Android.RichTextEditor
{
    [SecuritySafeCritical]
    internal class WebClientExtension : WebChromeClient
    {
        /// <summary>
        /// Supplies every setting through its SfRichTextEditor; when it is null the progress
        /// handler only calls the base.
        /// </summary>
        private SfRichTextEditorView formWebView;
        /// <summary>
        /// Set after the first completed load, so later loads that reach 100 do not replace the
        /// page content with CurrentString again.
        /// </summary>
        private bool isloaded = false;

        public WebClientExtension(SfRichTextEditorView formWebView)
        {
            this.formWebView = formWebView;
        }

        internal WebClientExtension()
        {
        }

        [SecuritySafeCritical]
        public override void OnProgressChanged(WebView view, int newProgress)
        {
            base.OnProgressChanged(view, newProgress);
            // Intermediate progress values are ignored; all the setup runs only when progress
            // reaches 100.
            if (view != null && newProgress == 100 && formWebView != null)
            {
                Xamarin.Forms.Color webViewColor = formWebView.SfRichTextEditor.BackgroundColor;
                var hexCode = formWebView.SfRichTextEditor.GetHexString(webViewColor);
                Xamarin.Forms.Color fontColor = formWebView.SfRichTextEditor.DefaultFontColor;
                var fontHexcode = formWebView.SfRichTextEditor.GetHexString(fontColor);
                var fontname = formWebView.SfRichTextEditor.DefaultFont;
                var defaultBase64 = formWebView.SfRichTextEditor.DefaultBase64string;
                // An unconstrained measure of the button gives the size applied to custom toolbar
                // items.
                var size = formWebView.SfRichTextEditor.DummyButton.Measure(double.PositiveInfinity, double.PositiveInfinity).Request;
                formWebView.SfRichTextEditor.ToolbarHelper.SetCustomToolbarItemSize(size);

                formWebView.SfRichTextEditor.ToolbarHelper.UpdateFontCollection();

                // Each font stream is converted and registered in the page under its key before
                // any default font name is set, so the default can name one of these fonts.
                foreach (KeyValuePair<string, Stream> fontStream in formWebView.SfRichTextEditor.FontEventArgs.FontStreamCollection)
                {
                    var streamString = formWebView.SfRichTextEditor.ConvertStreamToString(fontStream.Value, "ttf");
                    view.EvaluateJavascript("javascript: setFontFace('" + fontStream.Key + "','" + streamString + "')", null);
                }

                // A base64 default font comes first. Otherwise, a DefaultFont containing ".ttf" or
                // ".TTF" is swapped for DefaultFontName with its embedded DefaultFontString, and
                // any other name is passed through as a family name.
                if (defaultBase64 != null)
                {
                    string fontName = formWebView.SfRichTextEditor.DefaultBase64FontName;
                    view.EvaluateJavascript("javascript: setFontFace('" + fontName + "','" + formWebView.SfRichTextEditor.DefaultBase64string + "')", null);
                    view.EvaluateJavascript("javascript: setDefaultFontName('" + fontName + "')", null);
                }
                else if (fontname != null)
                {
                    if (fontname.Contains(".ttf") || fontname.Contains(".TTF"))
                    {
                        fontname = formWebView.SfRichTextEditor.DefaultFontName;
                        view.EvaluateJavascript("javascript: setFontFace('" + fontname + "','" + formWebView.SfRichTextEditor.DefaultFontString + "')", null);
                        view.EvaluateJavascript("javascript: setDefaultFontName('" + fontname + "')", null);
                    }
                    else
                    {
                        view.EvaluateJavascript("javascript: setDefaultFontName('" + fontname + "')", null);
                    }
                }

                // The view height is converted from pixels to density-independent units, less 2.
                // For example, 902 px at density 2.0 gives 449px.
                view.EvaluateJavascript("javascript: fitHeight('" + ((int)(view.Height / view.Resources.DisplayMetrics.Density - 2)).ToString() + "px')", null);

                if (!isloaded)
                {
                    // The content is passed inside a script template literal, after
                    // FormatInputValue has processed it.
                    view.EvaluateJavascript("javascript: load(`" + formWebView.SfRichTextEditor.FormatInputValue(formWebView.SfRichTextEditor.CurrentString) + "`)", null);
                }

                // Set whether or not content was loaded just now, so only the first completion
                // loads it.
                isloaded = true;

                view.EvaluateJavascript("javascript: setBackgroundColor('" + hexCode + "')", null);
                view.EvaluateJavascript("javascript: placeHolder('" + SfRTEFormatter.EscapeScriptString(formWebView.SfRichTextEditor.PlaceHolder) + "')", null);
                view.EvaluateJavascript("javascript: setDefaultFontColor('" + fontHexcode + "')", null);
                view.EvaluateJavascript("javascript: setDefaultFontSize('" + formWebView.SfRichTextEditor.DefaultFontSize.ToString() + "')", null);
                view.EvaluateJavascript("javascript: setPlaceHolderfontColor('" + formWebView.SfRichTextEditor.GetHexString(formWebView.SfRichTextEditor.PlaceHolderFontColor) + "')", null);
                view.EvaluateJavascript("javascript: setPlaceHolderfontSize('" + formWebView.SfRichTextEditor.PlaceHolderFontSize.ToString() + "')", null);
                var placeHolderBase64String = formWebView.SfRichTextEditor.PlaceHolderBase64String;
                var placeholderFontFamily = formWebView.SfRichTextEditor.PlaceHolderFontFamily;
                // The placeholder font follows the same precedence as the default font. An
                // embedded font is registered under the fixed name "PlaceHolderFont".
                if (placeHolderBase64String != null)
                {
                    string placeholderfontName = "PlaceHolderFont";
                    view.EvaluateJavascript("javascript: setFontFace('" + placeholderfontName + "','" + placeHolderBase64String + "')", null);
                    view.EvaluateJavascript("javascript: setPlaceHolderfontFamily('" + placeholderfontName + "')", null);
                }
                else if (placeholderFontFamily != null)
                {
                    if (placeholderFontFamily.Contains(".ttf") || placeholderFontFamily.Contains(".TTF"))
                    {
                        string placeholderfontName = "PlaceHolderFont";
                        view.EvaluateJavascript("javascript: setFontFace('" + placeholderfontName + "','" + formWebView.SfRichTextEditor.PlaceHolerFontString + "')", null);
                        view.EvaluateJavascript("javascript: setPlaceHolderfontFamily('" + placeholderfontName + "')", null);
                    }
                    else
                    {
                        view.EvaluateJavascript("javascript: setPlaceHolderfontFamily('" + placeholderFontFamily + "')", null);
                    }
                }
                // Only padding other than a uniform 16 is sent, with each side suffixed with px.
                // For example, Thickness(8,4,8,4) produces setPadding( '8px' ,'4px' ,'8px' ,'4px'
                // ).
                if (formWebView.SfRichTextEditor.Padding != new Xamarin.Forms.Thickness(16))
                {
                    Xamarin.Forms.Thickness padding = formWebView.SfRichTextEditor.Padding;
                    view.EvaluateJavascript("javascript: setPadding( '" + padding.Left.ToString() + "px'" + " ,'" + padding.Top.ToString() + "px'" + " ,'" + padding.Right.ToString() + "px'" + " ,'" + padding.Bottom.ToString() + "px'" + " )", null);
                }
                if (formWebView.SfRichTextEditor.EffectiveFlowDirection == Xamarin.Forms.EffectiveFlowDirection.RightToLeft)
                {
                    // Only right-to-left is sent here; left-to-right sends no call.
                    view.EvaluateJavascript("javascript: enableRTL(true)", null);
                }
                // The boolean is lowercased so the script receives the literal true or false.
                view.EvaluateJavascript("javascript: readonly(" + formWebView.SfRichTextEditor.ReadOnly.ToString().ToLower(CultureInfo.CurrentCulture) + ")", null);
                // In Auto mode the page height follows its content. The view is cast to WebViewExt
                // to reach its Runnable, which is posted to run after 100 ms.
                if (formWebView.SfRichTextEditor.AutoSize == AutoSizeOption.Auto)
                {
                    view.EvaluateJavascript("javascript: fitHeight('auto')", null);
                    view.PostDelayed((view as WebViewExt).Runnable, 100);
                }
                else
                {
                    // With a fixed size, the native view takes the same background color, the
                    // pixel height is sent again, and the page is asked for its scroll height.
                    view.SetBackgroundColor(global::Android.Graphics.Color.ParseColor(hexCode));

                    view.EvaluateJavascript("javascript: fitHeight('" + ((int)(view.Height / view.Resources.DisplayMetrics.Density - 2)).ToString() + "px')", null);

                    view.EvaluateJavascript("javascript: getScrollHeight()", null);
                }
                // Exactly one of the two word-wrap calls runs on every completed load.
                if (formWebView.SfRichTextEditor.WordWrap == Syncfusion.XForms.RichTextEditor.WordWrap.Enable)
                {
                    view.EvaluateJavascript("javascript: enableWordWrap()", null);
                }
                else
                {
                    view.EvaluateJavascript("javascript: disableWordWrap()", null);
                }
            }
        }
    }
}
