using System;
using System.ComponentModel;
using System.Globalization;
using System.Security;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Renderscripts;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using Syncfusion.SfPopupLayout.XForms.Android;
using Syncfusion.XForms.RichTextEditor;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Android.Webkit.WebView;

namespace Syncfusion.XForms.Android.RichTextEditor
{
    /// <summary>
    /// Used to prepare the format to handle rich text editor native rendering.
    /// </summary>
    /// <SfRTEFormatter/>
    [SecuritySafeCritical]
    internal class SfRTEFormatter : IFormatter
    {
        /// <summary>
        /// The function to load data
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        /// <param name="data">load data</param>
        [SecuritySafeCritical]
        public void LoadData(object nativeObject, string data)
        {
            // A null native object makes this a no-op; any other object that is not a WebView
            // yields null from the cast below and throws when posted.
            if (nativeObject != null)
            {
                WebView webView = nativeObject as WebView;
                // The data goes into a backtick template literal, so EscapeScriptString must
                // escape backticks and dollar signs as well as quotes, or markup containing them
                // would end the literal or start an interpolation.
                ScriptRunnable scriptRunnable = new ScriptRunnable(webView, string.Format("javascript: load(`{0}`)", EscapeScriptString(data)));
                // Keeping the runnable on the WebViewExt lets its Dispose remove the pending post
                // if the view is torn down before the script runs.
                if (webView is WebViewExt)
                    (webView as WebViewExt).ScriptRunnable = scriptRunnable;

                // Posting rather than evaluating at once defers the load until the view's message
                // queue runs it, so the call works even before the view is attached.
                webView.Post(scriptRunnable);
            }
        }

        /// <summary>
        /// The function to toggle bold style
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        [SecuritySafeCritical]
        public void ToggleBold(object nativeObject)
        {
            // No null check here: a null or non-WebView object throws at the call below, unlike
            // ToggleStrikethrough, which ignores it.
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: toggleBold()", null);
        }

        /// <summary>
        /// The function to toggle italic style
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        [SecuritySafeCritical]
        public void ToggleItalic(object nativeObject)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: toggleItalic()", null);
        }

        /// <summary>
        /// The function to toggle underline style
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        [SecuritySafeCritical]
        public void ToggleUnderline(object nativeObject)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: toggleUnderline()", null);
        }

        /// <summary>
        /// The function to toggle strikethrough style
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        [SecuritySafeCritical]
        public void ToggleStrikethrough(object nativeObject)
        {
            // This and SetParagraphFormat and SetFontSize silently ignore anything that is not a
            // WebView.
            WebView webView = nativeObject as WebView;
            if (webView != null)
            {
                webView.EvaluateJavascript("javascript: toggleStrikethrough()", null);
            }
        }

        /// <summary>
        /// The function to toggle NumberList formation
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        [SecuritySafeCritical]
        public void ToggleNumberedList(object nativeObject)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: toggleNumberedList()", null);
        }

        /// <summary>
        /// The function to toggle BulletList formation
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        [SecuritySafeCritical]
        public void ToggleBulletList(object nativeObject)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: toggleBulletList()", null);
        }

        /// <summary>
        /// The function to set paragraph style
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        /// <param name="heading">Paragraph tag</param>
        [SecuritySafeCritical]
        public void SetParagraphFormat(object nativeObject, string heading)
        {
            var webView = nativeObject as WebView;
            if (webView != null)
            {
                // The heading is placed inside single quotes, so it is escaped to keep a quote in
                // it from ending the argument early.
                webView.EvaluateJavascript("javascript: setParagraphFormat('" + EscapeScriptString(heading) + "')", null);
            }
        }

        /// <summary>
        /// The function to clear content style
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        [SecuritySafeCritical]
        public void ClearFormat(object nativeObject)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: clearFormat()", null);
        }

        /// <summary>
        /// The function to set the font size
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        /// <param name="value">font size</param>
        [SecuritySafeCritical]
        public void SetFontSize(object nativeObject, string value)
        {
            WebView webView = nativeObject as WebView;
            if (webView != null)
            {
                webView.EvaluateJavascript("javascript: setFontSize('" + EscapeScriptString(value) + "')", null);
            }
        }

        /// <summary>
        /// The function to set the font color
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        /// <param name="color">font color</param>
        [SecuritySafeCritical]
        public void SetFontColor(object nativeObject, string color)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: setFontColor('" + EscapeScriptString(color) + "')", null);
        }

        /// <summary>
        /// The function to insert image to editor
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        /// <param name="base64String">base64 string</param>
        /// <param name="height">image height</param>
        /// <param name="width">image width</param>
        /// <param name="isBase64"> Indicates whether the image string is base64 or URL</param>
        [SecuritySafeCritical]
        public void InsertImageSource(object nativeObject, string base64String, string height, string width, bool isBase64)
        {
            // All three strings go into single-quoted arguments; the flag is lowered to "true" or
            // "false" so the script receives a JavaScript boolean spelling as a string.
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript(
                "javascript: insertImage('" + EscapeScriptString(base64String) + "','" + EscapeScriptString(height) + "','" + EscapeScriptString(width) + "','" + isBase64.ToString().ToLower(CultureInfo.CurrentCulture) + "')",
                null);
        }

        /// <summary>
        /// The function to scroll to the current cursor position
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        [SecuritySafeCritical]
        public void Focus(object nativeObject)
        {
            // Focus is requested before the keyboard is shown so the soft input targets this
            // view, and the script call comes last to move the caret once the view owns focus.
            var webview = nativeObject as WebView;
            webview.RequestFocus();
            var inputMethodManager = (webview.Context.GetSystemService("input_method") as InputMethodManager);
            // ShowSoftInput only shows the keyboard, so it stays up when it is already shown.
            inputMethodManager.ShowSoftInput(webview, ShowFlags.Forced);
            webview.EvaluateJavascript("javascript: onFocus()", null);
        }

        /// <summary>
        /// The function to remove focus in webview
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        [SecuritySafeCritical]
        public void Unfocus(object nativeObject)
        {
            var webView = nativeObject as WebView;
            // HideSoftInputFromWindow only hides the keyboard, so it stays down when it is
            // already hidden.
            var inputMethodManager = webView.Context.GetSystemService("input_method") as InputMethodManager;
            inputMethodManager.HideSoftInputFromWindow(webView.WindowToken, HideSoftInputFlags.None);
            webView.EvaluateJavascript("javascript: unFocus()", null);
        }

        /// <summary>
        /// The function to set placeholder
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        /// <param name="data">placeholder value</param>
        [SecuritySafeCritical]
        public void PlaceHolder(object nativeObject, string data)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: placeHolder('" + EscapeScriptString(data) + "')", null);
        }

        /// <summary>
        /// The function to set the font color for placeholder
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        /// <param name="color">placeholder font color</param>
        [SecuritySafeCritical]
        public void SetPlaceHolderFontColor(object nativeObject, string color)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: setPlaceHolderfontColor('" + EscapeScriptString(color) + "')", null);
        }

        /// <summary>
        /// The function to set the font family for placeholder
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        /// <param name="fontfamily">placeholder font family</param>
        /// <param name="fontStream">font in byte array string</param>
        [SecuritySafeCritical]
        public void SetPlaceHolderFontFamily(object nativeObject, string fontfamily, string fontStream)
        {
            // The font face is registered before the placeholder family refers to it; reversing
            // the two calls would name a font the page does not yet know.
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: setFontFace('" + EscapeScriptString(fontfamily) + "','" + EscapeScriptString(fontStream) + "')", null);
            webView.EvaluateJavascript("javascript: setPlaceHolderfontFamily('" + EscapeScriptString(fontfamily) + "')", null);
        }

        /// <summary>
        /// The function to set the font size
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        /// <param name="size"> placeholder font size</param>
        [SecuritySafeCritical]
        public void SetPlaceHolderFontSize(object nativeObject, double size)
        {
            var webView = nativeObject as WebView;
            // The size is formatted with the current culture, so in a culture using a comma
            // decimal separator 12.5 is sent as "12,5".
            webView.EvaluateJavascript("javascript: setPlaceHolderfontSize('" + size.ToString() + "')", null);
        }

        /// <summary>
        /// The function to set the highlight color
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        /// <param name="color">highlight color</param>
        [SecuritySafeCritical]
        public void HighlightColor(object nativeObject, string color)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: highlightColor('" + EscapeScriptString(color) + "')", null);
        }

        /// <summary>
        /// The function to align paragraph left
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        [SecuritySafeCritical]
        public void AlignLeft(object nativeObject)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: alignLeft()", null);
        }

        /// <summary>
        /// The function to align paragraph center
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        [SecuritySafeCritical]
        public void AlignCenter(object nativeObject)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: alignCenter()", null);
        }

        /// <summary>
        /// The function to align paragraph right
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        [SecuritySafeCritical]
        public void AlignRight(object nativeObject)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: alignRight()", null);
        }

        /// <summary>
        /// The function to align paragraph Justify
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        [SecuritySafeCritical]
        public void AlignFull(object nativeObject)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: alignFull()", null);
        }

        /// <summary>
        /// The function to increase paragraph indentation
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        [SecuritySafeCritical]
        public void IncreaseIndent(object nativeObject)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: increaseIndent()", null);
        }

        /// <summary>
        /// The function to decrease paragraph indentation
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        [SecuritySafeCritical]
        public void DecreaseIndent(object nativeObject)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: decreaseIndent()", null);
        }

        /// <summary>
        /// The function to undo the editors action
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        [SecuritySafeCritical]
        public void Undo(object nativeObject)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: undo()", null);
        }

        /// <summary>
        /// The function to redo the editors action
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        [SecuritySafeCritical]
        public void Redo(object nativeObject)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: redo()", null);
        }

        /// <summary>
        /// The function to enable the right to left
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        /// <param name="data">enableRTL</param>
        [SecuritySafeCritical]
        public void EnableRTL(object nativeObject, bool data)
        {
            var webView = nativeObject as WebView;
            // The boolean is emitted unquoted, giving a JavaScript literal true or false rather
            // than a string, unlike InsertImageSource.
            webView.EvaluateJavascript("javascript: enableRTL(" + data.ToString().ToLower(CultureInfo.CurrentCulture) + ")", null);
        }

        /// <summary>
        /// The function to insert hyperlink
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        /// <param name="url">url string</param>
        /// <param name="text">input text</param>
        [SecuritySafeCritical]
        public void InsertHyperlink(object nativeObject, string url, string text)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript(
                "javascript: insertHyperlink('" + EscapeScriptString(url) + "','" + EscapeScriptString(text) + "')",
                null);
        }

        /// <summary>
        /// The function to edit hyperlink
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        /// <param name="url">url string</param>
        /// <param name="text">input text</param>
        [SecuritySafeCritical]
        public void EditHyperlink(object nativeObject, string url, string text)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: editHyperlink('" + EscapeScriptString(url) + "','" + EscapeScriptString(text) + "')", null);
        }

        /// <summary>
        /// The function to set read only
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        /// <param name="data">Set read only</param>
        [SecuritySafeCritical]
        public void ReadOnly(object nativeObject, bool data)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: readonly(" + data.ToString().ToLower(CultureInfo.CurrentCulture) + ")", null);
        }

        /// <summary>
        /// The function to set the background Color
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        /// <param name="color">set background color</param>
        [SecuritySafeCritical]
        public void BackgroundColor(object nativeObject, string color)
        {
            var webView = nativeObject as WebView;
            // ParseColor throws for any string Android cannot parse, so the page script never runs
            // for such a colour.
            webView.SetBackgroundColor(global::Android.Graphics.Color.ParseColor(color));
            webView.EvaluateJavascript("javascript: setBackgroundColor('" + EscapeScriptString(color) + "')", null);
        }

        /// <summary>
        /// The function to preserve the current selection range
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        [SecuritySafeCritical]
        public void PreserveRange(object nativeObject)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: preserveRange()", null);
        }

        /// <summary>
        /// The function to remove hyperlink
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        [SecuritySafeCritical]
        public void RemoveHyperlink(object nativeObject)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: removeHyperlink()", null);
        }

        /// <summary>
        /// The function to get the scrollHeight of the webview
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        [SecuritySafeCritical]
        public void GetScrollHeight(object nativeObject)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: getScrollHeight()", null);
        }

        /// <summary>
        /// The function to show and hide the toolbar
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        /// <param name="newValue"> enable if true else false boolean</param>
        [SecuritySafeCritical]
        public void ShowToolbar(object nativeObject, bool newValue)
        {
            // This event is not supported by default for android platform
        }

        /// <summary>
        /// The function to show and hide the toolbar
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        /// <param name="newValue"> enable if true else false boolean</param>
        [SecuritySafeCritical]
        public void HideToolbar(object nativeObject, bool newValue)
        {
            // This event is not supported by default for android platform
        }

        /// <summary>
        /// The function to set minimum height of the webview
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        /// <param name="webViewHeight"> Webview height to be changed</param>
        [SecuritySafeCritical]
        public void SetMinimumHeight(object nativeObject, double webViewHeight)
        {
            (nativeObject as WebViewExt).EvaluateJavascript("javascript: minHeight('" + ((int)webViewHeight) + "px')", null);
        }

        /// <summary>
        /// The function to apply native font
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        /// <param name="fontName">Web Font Name</param>
        [SecuritySafeCritical]
        public void ApplyFont(object nativeObject, string fontName)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: setFontName('" + EscapeScriptString(fontName) + "')", null);
        }

        /// <summary>
        /// The function to apply web font
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        /// <param name="fontName">Native Font Name</param>
        /// <param name="fontStream">font in byte array string</param>
        [SecuritySafeCritical]
        public void SetFont(object nativeObject, string fontName, string fontStream)
        {
            // As with the placeholder font, the face must be defined before setFontName selects
            // it.
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: setFontFace('" + EscapeScriptString(fontName) + "','" + EscapeScriptString(fontStream) + "')", null);
            webView.EvaluateJavascript("javascript: setFontName('" + EscapeScriptString(fontName) + "')", null);
        }

        /// <summary>
        /// The function to apply web font
        /// </summary>
        /// <param name="nativeObject">Native webview</param>
        /// <param name="fontName">Native Font Name</param>
        /// <param name="fontStream">font in byte array string</param>
        [SecuritySafeCritical]
        public void SetDefaultFont(object nativeObject, string fontName, string fontStream)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: setFontFace('" + EscapeScriptString(fontName) + "','" + EscapeScriptString(fontStream) + "')", null);
            webView.EvaluateJavascript("javascript: setDefaultFontName('" + EscapeScriptString(fontName) + "')", null);
        }

        /// <summary>
        /// The function to set padding.
        /// </summary>
        /// <param name="nativeObject">Native WebView.</param>
        /// <param name="thickness">Padding value.</param>
        [SecuritySafeCritical]
        public void SetContentPadding(object nativeObject, Thickness thickness)
        {
            var webView = nativeObject as WebView;
            // Thickness values use the current culture's number format; 1.5 becomes "1,5px" in
            // cultures with a comma decimal separator.
            webView.EvaluateJavascript("javascript: setPadding( '" + thickness.Left + "px' ,'" + thickness.Top + "px' ,'" + thickness.Right + "px' ,'" + thickness.Bottom + "px' )", null);
        }

        /// <summary>
        /// The function to set default content font color.
        /// </summary>
        /// <param name="nativeObject">Native WebView.</param>
        /// <param name="fontColor">Default font color.</param>
        [SecuritySafeCritical]
        public void SetDefaultFontColor(object nativeObject, string fontColor)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: setDefaultFontColor('" + EscapeScriptString(fontColor) + "')", null);
        }

        /// <summary>
        /// The function to set default content font size.
        /// </summary>
        /// <param name="nativeObject">Native WebView.</param>
        /// <param name="fontSize">Default font size.</param>
        [SecuritySafeCritical]
        public void SetDefaultFontSize(object nativeObject, double fontSize)
        {
            var webView = nativeObject as WebView;
            // The double is concatenated with the current culture, so 14.5 may arrive as "14,5" in
            // some locales.
            webView.EvaluateJavascript("javascript:setDefaultFontSize('" + fontSize + "')", null);
        }

        /// <summary>
        /// The function to set toolbar view settings.
        /// </summary>
        /// <param name="nativeObject">Native WebView</param>
        public void SetToolbarSettings(object nativeObject)
        {
        }

        /// <summary>
        /// The function to select current range.
        /// </summary>
        /// <param name="nativeObject">Native WebView.</param>
        [SecuritySafeCritical]
        public void SelectRange(object nativeObject)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: selectRange()", null);
        }

        /// <summary>
        /// The function to insert text in RTE.
        /// </summary>
        /// <param name="nativeObject">Native WebView.</param>
        /// <param name="text">Text to be inserted.</param>
        [SecuritySafeCritical]
        public void InsertText(object nativeObject, string text)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript(
                "javascript: insertText('" + EscapeScriptString(text) + "')",
                null);
        }

        /// <summary>
        /// The function to set toolbar position.
        /// </summary>
        /// <param name="nativeObject">Native WebView.</param>
        public void SetToolbarPosition(object nativeObject)
        {
        }

        /// <summary>
        /// The function to toggle superscript.
        /// </summary>
        /// <param name="nativeObject">Native WebView.</param>
        public void ToggleSuperScript(object nativeObject)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: toggleSuperscript()", null);
        }

        /// <summary>
        /// The function to toggle subscript.
        /// </summary>
        /// <param name="nativeObject">Native WebView.</param>
        public void ToggleSubScript(object nativeObject)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: toggleSubscript()", null);
        }

        /// <summary>
        /// The function to set current cursor position.
        /// </summary>
        /// <param name="nativeObject">Native webview.</param>
        /// <param name="cursorPosition">Cursor position.</param>
        public void SetCursorPosition(object nativeObject, string cursorPosition)
        {
            var webView = nativeObject as WebView;
            webView.EvaluateJavascript("javascript: setCursorPosition('" + EscapeScriptString(cursorPosition) + "')", null);
        }

        /// <summary>
        /// The function to update toolbar
        /// </summary>
        /// <param name="nativeObject">Native WebView.</param>
        public void UpdateToolbar(object nativeObject)
        {
        }

        /// <summary>
        /// The function to update the toolbar items with background color.
        /// </summary>
        /// <param name="nativeObject">Native WebView.</param>
        public void UpdateToolbarItems(object nativeObject)
        {
        }

        /// <summary>
        /// The function to update word wrap.
        /// </summary>
        /// <param name="nativeObject">Native WebView.</param>
        /// <param name="wordWrap">Word wrap.</param>
        [SecuritySafeCritical]
        public void UpdateWordWrapMode(object nativeObject, WordWrap wordWrap)
        {
            if (nativeObject != null)
            {
                var webView = nativeObject as WebView;
                // Any value other than WordWrap.On disables wrapping.
                if (wordWrap == WordWrap.On)
                    webView.EvaluateJavascript("javascript: enableWordWrap()", null);
                else
                    webView.EvaluateJavascript("javascript: disableWordWrap()", null);
            }
        }

        /// <summary>
        /// Escapes a value so that it can be placed inside a quoted or template JavaScript string literal.
        /// </summary>
        /// <param name="value">Value to escape.</param>
        /// <returns>The escaped value.</returns>
        internal static string EscapeScriptString(string value)
        {
            // Null and empty strings come back as they are, so a null argument is concatenated as
            // nothing and the script receives an empty string.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // Capacity is a lower bound only; each escaped character adds one or more extra
            // characters.
            var builder = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    // The backslash is escaped too, otherwise a trailing backslash in the input
                    // would escape the closing quote the caller appends.
                    case '\\': builder.Append("\\\\"); break;
                    case '\'': builder.Append("\\'"); break;
                    case '"': builder.Append("\\\""); break;
                    // Backtick and dollar are escaped for the template literal used by LoadData;
                    // in single-quoted strings the extra backslash is harmless.
                    case '`': builder.Append("\\`"); break;
                    case '$': builder.Append("\\$"); break;
                    // Raw line breaks, including U+2028 and U+2029, would end a JavaScript string
                    // literal, so they are written as escape sequences.
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\u2028': builder.Append("\\u2028"); break;
                    case '\u2029': builder.Append("\\u2029"); break;
                    default: builder.Append(c); break;
                }
            }

            return builder.ToString();
        }
    }
}
