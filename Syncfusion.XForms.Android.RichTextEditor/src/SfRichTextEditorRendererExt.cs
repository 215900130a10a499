/*
 * Hosts a rich text editor inside an Android web view and ties it to the Xamarin.Forms editor
 * object. The renderer creates or reuses a WebViewExt, loads an embedded HTML page into it,
 * registers a JSBridge under the script name jsBridge, and installs a JavascriptWebViewClient that
 * injects small wrapper functions after each page load. Page scripts call those wrappers, and the
 * bridge copies text, HTML, selection, cursor, link and toolbar state back onto the editor, mostly
 * through the main thread. CustomLayoutListener lowers the editor's maximum height while the soft
 * keyboard covers the screen and restores it afterwards. Two smaller renderers tint an entry by
 * focus and keep a bordered button from taking focus on touch.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Java.Interop;
using Syncfusion.XForms.Android.PopupLayout;
using Syncfusion.XForms.RichTextEditor;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Security;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Syncfusion.XForms.Android.RichTextEditor
{
    /// <summary>
    /// Represents renderer class for <see cref="WebViewExt"/>.
    /// </summary>
    [SecuritySafeCritical]
    internal class SfRichTextEditorRendererExt : ViewRenderer<SfRichTextEditorView, WebViewExt>
    {
        /// <summary>
        /// Inserts the JavaScript function
        /// </summary>
        private const string JavascriptFunction =
            "function invokeCSharpAction(data){jsBridge.invokeAction(data);}"
            + "function invokeCSharpText(data){jsBridge.invokeText(data);}"
            + "function invokeCSharpHtmlText(data){jsBridge.invokeHtmlText(data);}"
            + "function invokeCSharpSelectedValue(data){jsBridge.invokeSelectedText(data);}"
            + "function invokeFormatChange(data){jsBridge.invokeFormatChange(data);}"
            + "function invokeHyperLink(data){jsBridge.invokeHyperLink(data);}"
            + "function invokeTitleText(data){jsBridge.invokeTitleText(data);}"
            + "function invokeHyperlinkEvent(){jsBridge.invokeHyperlinkEvent();}"
            + "function invokeScrollHeightChange(data){jsBridge.invokeScrollHeightChange(data);}"
            + "function invokeGetSelectedTextForHyperLink(data){jsBridge.invokeGetSelectedTextForHyperLink(data);}"
            + "function invokeCursorPosition(data){jsBridge.invokeCursorPosition(data);}";

        /// <summary>
        /// The context field
        /// </summary>
        private Context context;

        /// <summary>
        /// The webView field
        /// </summary>
        private WebViewExt webView;

        /// <summary>
        /// Global layout listener added to the activity's content view when the editor auto sizes
        /// by height; at most one is created per renderer, and Dispose unregisters and releases it.
        /// </summary>
        private CustomLayoutListener layoutListener;

#pragma warning disable SA1201 // Elements should appear in the correct order
        /// <summary>
        /// Initializes a new instance of the <see cref="SfRichTextEditorRendererExt" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public SfRichTextEditorRendererExt(Context context)
            : base(context)
        {
            // Kept for building the native web view on first attach and for finding the activity
            // in GetActivity, both here and in Dispose.
            this.context = context;
            // The popup layout renderer is initialized once per constructed editor renderer.
            SfPopupLayoutRenderer.Init();
        }

        /// <summary>
        /// Gets or sets the SfRichTextEditor View instance.
        /// </summary>
        internal SfRichTextEditorView FormWebView { get; set; }

#pragma warning restore SA1201 // Elements should appear in the correct order
        /// <summary>
        /// Types the initialize.
        /// </summary>
        /// <param name="context">The context.</param>
        public static void Init(Context context)
        {
            // Builds a standalone web view with the same client script, bridge name and page as
            // OnElementChanged, but its client gets a null editor and its bridge has no renderer
            // reference, so every bridge method returns without doing anything.
            WebViewExt webView = new WebViewExt(context, new SfRichTextEditorRendererExt(context));
            // The client prefixes the wrapper functions with the javascript: scheme and evaluates
            // them when each page finishes loading, so page code can call invokeCSharpText and the
            // other wrappers, which forward to jsBridge.
            webView.SetWebViewClient(new JavascriptWebViewClient("javascript: "
                + JavascriptFunction, null));
            webView.Settings.JavaScriptEnabled = true;
            // The interface name must match the object the injected wrappers call, jsBridge.
            webView.AddJavascriptInterface(new JSBridge(), "jsBridge");

            using StreamReader reader = new StreamReader(OpenResource("Syncfusion.XForms.Android.RichTextEditor.Resources.richtexteditor.html"));
            // Reads the whole embedded editor page; the using declaration closes the reader and
            // its stream when Init returns.
            var htmlSource = reader.ReadToEnd();
            // Loading the page from a string with the asset folder as base lets relative
            // references inside the page resolve to app assets.
            webView.LoadDataWithBaseURL("file:///android_asset/", htmlSource, "text/html", null, null);
            // This chrome client is built without an editor, unlike the one set in
            // OnElementChanged.
            webView.SetWebChromeClient(new WebClientExtension());
        }

        /// <summary>
        /// Gets the resource.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Resource object</returns>
        ///<exception cref="ArgumentException">
        ///path is null</exception>
        [SecuritySafeCritical]
        internal static Stream OpenResource(string path)
        {
            // Only a null or empty name is rejected here; an unknown name is not, and
            // GetManifestResourceStream returns null for it.
            if (string.IsNullOrEmpty(path))
            {
                // The path value is passed as the message and "path" as the parameter name.
                throw new ArgumentException(path, "path");
            }

            // Looks the name up in the assembly that holds this renderer, so the name must follow
            // that assembly's manifest resource naming, as the one in Init does.
            return typeof(SfRichTextEditorRendererExt).GetTypeInfo().Assembly.GetManifestResourceStream(path);
        }

        /// <inheritdoc/>
        [SecuritySafeCritical]
        protected override void OnElementChanged(ElementChangedEventArgs<SfRichTextEditorView> e)
        {
            if (e != null)
            {
                // A detach with no new element returns before the base call, so none of the setup
                // below runs for it.
                if (e.NewElement == null)
                {
                    return;
                }

                base.OnElementChanged(e);
                // Every later step reads the editor through FormWebView, so it is set straight
                // after the base call.
                this.FormWebView = e.NewElement;

                var editor = this.FormWebView.SfRichTextEditor;
                // Toolbar choice: with ToolbarOptions None and ToolbarItems holding exactly one
                // entry that is itself ToolbarOptions.None, the parent toolbar is set up empty.
                // Otherwise any non-empty item list builds a custom toolbar, but only while
                // IsToolbarGenerated is false; for example items [None] give the first case, items
                // [Bold, Italic] the second.
                if (editor.ToolbarOptions == ToolbarOptions.None && editor.ToolbarItems != null && editor.ToolbarItems.Count == 1 && editor.ToolbarItems[0] is ToolbarOptions && (ToolbarOptions)editor.ToolbarItems[0] == ToolbarOptions.None)
                {
                    editor.ToolbarHelper.InitializeParentToolbar(ToolbarOptions.None);
                }
                else if (editor.ToolbarItems != null && editor.ToolbarItems.Count > 0 && !editor.IsToolbarGenerated)
                {
                    editor.ToolbarHelper.InitializeCustomToolbar(editor.ToolbarItems);
                }

                // The native web view is created only on the first attach. Later element changes
                // reuse it, give it a client for the new editor and reload the page below.
                if (this.Control == null)
                {
                    // The client gets the current editor so link taps in read-only mode can be
                    // routed through its toolbar helper.
                    this.webView = new WebViewExt(this.context, this);
                    this.webView.SetWebViewClient(new JavascriptWebViewClient("javascript: "
                                + JavascriptFunction, editor));
                    this.SetNativeControl(this.webView);
                    // DisplayDensity is captured only when the control is first created; the reuse
                    // branch below does not refresh it.
                    this.FormWebView.DisplayDensity = this.Control.Resources.DisplayMetrics.Density;
                }
                else
                {
                    // A fresh client replaces the old one so link handling refers to the newly
                    // attached editor rather than the previous element.
                    this.Control.SetWebViewClient(new JavascriptWebViewClient("javascript: "
                                + JavascriptFunction, editor));
                }

                // This is always true here because a null NewElement already returned above. Each
                // attach therefore reloads the page and replaces the Touch handler.
                if (e.NewElement != null || e.OldElement != null)
                {
                    // NativeObject exposes the web view to the shared editor code;
                    // InvokeScrollHeightChange reads it back as a WebViewExt.
                    this.FormWebView.NativeObject = this.Control;

                    using StreamReader reader = new StreamReader(OpenResource(this.FormWebView.Uri));
                    // The page comes from the embedded resource named by FormWebView.Uri, so a
                    // null or empty Uri makes OpenResource throw.
                    var htmlSource = reader.ReadToEnd();
                    // Script must be enabled before loading so the page and the injected wrappers
                    // can run.
                    this.Control.Settings.JavaScriptEnabled = true;
                    // This bridge holds the renderer only weakly, so the web view's script object
                    // does not keep the renderer alive; calls that arrive after it is collected do
                    // nothing.
                    this.Control.AddJavascriptInterface(new JSBridge(this), "jsBridge");
                    // Loading the page fires OnPageFinished in the client set above, which injects
                    // the wrappers into the new page.
                    this.Control.LoadDataWithBaseURL("file:///android_asset/", htmlSource, "text/html", null, null);
                    this.Control.SetWebChromeClient(new WebClientExtension(this.FormWebView));
                    // Removing before adding keeps a single ControlTouch subscription when the
                    // same control is attached again.
                    this.Control.Touch -= this.ControlTouch;
                    this.Control.Touch += this.ControlTouch;
                }

                // The keyboard listener is set up only if height auto sizing is on at attach time,
                // and only once for this renderer.
                if (this.FormWebView.SfRichTextEditor.AutoSize == AutoSizeOption.Height && this.layoutListener == null)
                {
                    global::Android.App.Activity currentActivity = GetActivity(context);
                    if (currentActivity != null)
                    {
                        // The activity's content root is observed because its visible frame
                        // changes when the soft keyboard opens or closes.
                        var root = currentActivity.FindViewById(global::Android.Resource.Id.Content);
                        if (root != null)
                        {
                            this.layoutListener = new CustomLayoutListener(root, this.FormWebView.SfRichTextEditor);
                            root.ViewTreeObserver.AddOnGlobalLayoutListener(this.layoutListener);
                        }
                    }
                }

                // The size handler moves from the old element to the new one, so only the attached
                // element drives fitHeight calls.
                if (e.OldElement != null)
                {
                    e.OldElement.SizeChanged -= this.FormWebView_SizeChanged;
                }

                this.FormWebView.SizeChanged += this.FormWebView_SizeChanged;
            }

            // After an attach, the web view is switched to a software rendering layer.
            this.Control.SetLayerType(LayerType.Software, null);
        }

        /// <inheritdoc/>
        protected override void OnCreateContextMenu(IContextMenu menu)
        {
            base.OnCreateContextMenu(menu);
        }

        /// <inheritdoc/>
        [SecuritySafeCritical]
        protected override void Dispose(bool disposing)
        {
            // The listener is removed from the content root found again through the activity, the
            // same way OnElementChanged found it, and this happens before base disposal.
            var currentActivity = GetActivity(this.context);
            if (currentActivity != null)
            {
                var root = currentActivity.FindViewById(global::Android.Resource.Id.Content);
                if (root != null && this.layoutListener != null)
                {
                    root.ViewTreeObserver.RemoveOnGlobalLayoutListener(this.layoutListener);
                    this.layoutListener.Dispose();
                    this.layoutListener = null;
                }
            }

            // After base disposal the size handler is removed so resizes of the element no longer
            // reach this renderer.
            base.Dispose(disposing);

            if (this.FormWebView != null)
            {
                this.FormWebView.SizeChanged -= this.FormWebView_SizeChanged;
            }

            // Only a web view this renderer created itself is disposed, after which the editor's
            // NativeObject reference is cleared.
            if (this.webView != null)
            {
                this.webView.Dispose();
                if (this.FormWebView != null && this.FormWebView.NativeObject != null)
                {
                    this.FormWebView.NativeObject = null;
                }
            }
        }

        /// <summary>
        /// Gets the activity.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>Returns the Current activity.</returns>
        private static global::Android.App.Activity GetActivity(Context context)
        {
            // Follows BaseContext through nested ContextWrappers until one is an activity; a
            // context that is no wrapper, or a chain with no activity in it, gives null. A Forms
            // context wrapping the activity is resolved in one step.
            for (var formsContext = context as ContextWrapper; formsContext != null; formsContext = formsContext.BaseContext as ContextWrapper)
            {
                if (formsContext is global::Android.App.Activity)
                {
                    return (global::Android.App.Activity)formsContext;
                }
            }

            return null;
        }

        /// <summary>
        /// Controlls the touch.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">An <see cref="global::Android.Views.View.TouchEventArgs"/> that contains the event data.</param>
        private void ControlTouch(object sender, global::Android.Views.View.TouchEventArgs e)
        {
            // On finger down, a vertically scrolling editor asks its parent not to intercept the
            // gesture so the web view keeps the scroll; other orientations pass false and let the
            // parent intercept. Finger up allows interception again.
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    var isRequestAllowed = this.FormWebView.SfRichTextEditor.ScrollOrientation == Syncfusion.XForms.RichTextEditor.ScrollOrientation.Vertical;
                    this.Control.Parent.RequestDisallowInterceptTouchEvent(isRequestAllowed);
                    break;
                case MotionEventActions.Up:
                    this.Control.Parent.RequestDisallowInterceptTouchEvent(false);
                    break;
            }

            // Every event is passed on to the web view itself after the parent request, whatever
            // its action.
            this.Control.OnTouchEvent(e.Event);
        }

        /// <summary>
        /// Handles form web view size changed
        /// </summary>
        private void FormWebView_SizeChanged(object sender, EventArgs e)
        {
            // Without auto sizing, the page is fitted to the element height less two, truncated: a
            // height of 300.6 gives (int)298.6 = 298 and calls fitHeight('298px'). With auto
            // sizing the page height becomes auto and the web view's Runnable is posted to run
            // after 100 ms.
            if (this.FormWebView.SfRichTextEditor.AutoSize == AutoSizeOption.None)
            {
                this.webView.EvaluateJavascript("javascript: fitHeight('" + ((int)(this.FormWebView.Height - 2)).ToString() + "px')", null);
            }
            else
            {
                this.webView.EvaluateJavascript("javascript: fitHeight('auto')", null);
                this.webView.PostDelayed(this.webView.Runnable, 100);
            }
        }
    }

    /// <summary>
    /// Caps the editor's MaximumHeightRequest to the visible space while the soft keyboard is open
    /// and restores the earlier maximum when it closes.
    /// </summary>
    [SecuritySafeCritical]
    internal class CustomLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
    {
        private SfRichTextEditor richTextEditor;

        [SecuritySafeCritical]
        internal CustomLayoutListener(global::Android.Views.View rootView, SfRichTextEditor richTextEditor)
        {
            this.RootView = rootView;
            this.richTextEditor = richTextEditor;
        }

        /// <summary>
        /// Holds the maximum from before the keyboard opened; zero means nothing is saved.
        /// </summary>
        internal double CacheValue { get; set; }

        internal global::Android.Views.View RootView { get; set; }

        /// <summary>
        /// Occurs on global layout
        /// </summary>
        [SecuritySafeCritical]
        public void OnGlobalLayout()
        {
            // The rectangle wraps a Java object and is released when the method ends.
            using (global::Android.Graphics.Rect drawingRect = new global::Android.Graphics.Rect())
            {
                if (this.RootView != null && this.richTextEditor.AutoSize == AutoSizeOption.Height)
                {
                    // Fills the rectangle with the part of the window that stays visible, which
                    // shrinks when the soft keyboard is shown.
                    this.RootView.GetWindowVisibleDisplayFrame(drawingRect);
                    // Bar heights are looked up by framework resource name; when the navigation
                    // bar dimension is not found, both heights stay zero even if a status bar
                    // dimension exists.
                    int navigationBarHeightId = this.RootView.Resources.GetIdentifier("navigation_bar_height", "dimen", "android");
                    int statusBarHeightId = this.RootView.Resources.GetIdentifier("status_bar_height", "dimen", "android");
                    int navigationBarHeight = 0;
                    int statusBarHeight = 0;
                    if (navigationBarHeightId > 0)
                    {
                        navigationBarHeight = this.RootView.Resources.GetDimensionPixelSize(navigationBarHeightId);
                        statusBarHeight = this.RootView.Resources.GetDimensionPixelSize(statusBarHeightId);
                    }

                    var windowHeight = this.RootView.Resources.DisplayMetrics.HeightPixels;
                    var globalRootHeight = this.RootView.RootView.Height;
                    double toolbarHeight = 0;
                    if (this.richTextEditor.ShowToolbar)
                    {
                        toolbarHeight = this.richTextEditor.ToolbarHeight;
                    }

                    // The keyboard counts as open when the visible bottom equals neither the full
                    // root height nor the root height less the navigation bar. The cap is then the
                    // visible height below the status bar, converted from pixels by dividing by
                    // density, plus the shown toolbar height: bottom 1200, status bar 60, density
                    // 2.0 and toolbar 50 give (1200 - 60) / 2.0 + 50 = 620.
                    double keypadHeight = ((globalRootHeight != drawingRect.Bottom) && (globalRootHeight != drawingRect.Bottom + navigationBarHeight)) ?
                        ((drawingRect.Bottom - statusBarHeight) / this.RootView.Resources.DisplayMetrics.Density) + toolbarHeight : 0;
                    if (keypadHeight > 0)
                    {
                        // The cap is only applied when it actually lowers the maximum. A smaller
                        // existing maximum is left alone and not cached, and a cap already cached
                        // keeps the maximum from before the keyboard.
                        if (this.richTextEditor.MaximumHeightRequest > keypadHeight)
                        {
                            if (this.CacheValue == 0.0)
                            {
                                this.CacheValue = this.richTextEditor.MaximumHeightRequest;
                            }

                            this.richTextEditor.MaximumHeightRequest = keypadHeight;
                        }
                    }
                    else
                    {
                        // Once the keyboard closes, a saved maximum is restored and the cache
                        // cleared, so the next opening saves a fresh value.
                        if (this.CacheValue != 0.0)
                        {
                            this.richTextEditor.MaximumHeightRequest = this.CacheValue;
                            this.CacheValue = 0;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Represents the CustomEntryRenderer class.
    /// </summary>
    [SecuritySafeCritical]
    internal class CustomEntryRenderer : Xamarin.Forms.Platform.Android.EntryRenderer
    {
        private CustomEntry customEntry;

        private SfRichTextEditor richTextEditor;

        /// <summary>
        /// Both colours are read from the toolbar settings in OnElementChanged and reused by the
        /// focus handlers below.
        /// </summary>
        private global::Android.Graphics.Color focusColor;

        private global::Android.Graphics.Color defaultColor;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomEntryRenderer"/> class.
        /// </summary>
        /// <param name="context">The Context.</param>
        public CustomEntryRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// On element changed method.
        /// </summary>
        /// <param name="e">The <see cref="ElementChangedEventArgs{Entry}"/> instance containing the event data.</param>
        [SecuritySafeCritical]
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // Returns when no native control exists yet or the entry is being detached.
            if (this.Control == null || (e != null && e.NewElement == null))
            {
                return;
            }

            if (e != null)
            {
                // The new element has to be a CustomEntry, since its RichTextEditor is read on the
                // next line.
                customEntry = e.NewElement as CustomEntry;
            }

            this.richTextEditor = customEntry.RichTextEditor;
            // Focus changes swap the background tint between the default and selection colours set
            // below.
            this.customEntry.Focused += this.CustomEntry_Focused;
            this.customEntry.Unfocused += this.CustomEntry_Unfocused;
            // Colouring only happens when the editor has a theme applied; otherwise the entry
            // keeps its platform look.
            if (this.customEntry != null && this.richTextEditor != null && this.richTextEditor.IsThemeApplied)
            {
                this.defaultColor = this.richTextEditor.ToolbarSettings.TextColor.ToAndroid();
                this.focusColor = this.richTextEditor.ToolbarSettings.ColorButtonSelectionColor.ToAndroid();
                // From Lollipop on, the background is tinted through a single-colour state list;
                // older versions filter the background drawable with SrcAtop, which paints the
                // colour over its opaque pixels only.
                if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Lollipop)
                {
                    this.Control.BackgroundTintList = global::Android.Content.Res.ColorStateList.ValueOf(this.defaultColor);
                }
                else
                {
                    this.Control.Background.SetColorFilter(this.defaultColor, global::Android.Graphics.PorterDuff.Mode.SrcAtop);
                }
            }
        }

        /// <inheritdoc/>
        [SecuritySafeCritical]
        protected override void Dispose(bool disposing)
        {
            // Unsubscribes from the entry captured in OnElementChanged before base disposal.
            this.customEntry.Focused -= this.CustomEntry_Focused;
            this.customEntry.Unfocused -= this.CustomEntry_Unfocused;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Handles Unfocused Event.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event Arguments for the event.</param>
        [SecuritySafeCritical]
        private void CustomEntry_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // Restores the default colour when focus leaves, under the same theme check as at
            // attach.
            if (this.customEntry != null && this.richTextEditor != null && this.richTextEditor.IsThemeApplied)
            {
                if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Lollipop)
                {
                    this.Control.BackgroundTintList = global::Android.Content.Res.ColorStateList.ValueOf(this.defaultColor);
                }
                else
                {
                    this.Control.Background.SetColorFilter(this.defaultColor, global::Android.Graphics.PorterDuff.Mode.SrcAtop);
                }
            }
        }

        /// <summary>
        /// Handles Focused Event.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event Arguments for the event.</param>
        [SecuritySafeCritical]
        private void CustomEntry_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // Switches to the selection colour while the entry holds focus, under the same theme
            // check.
            if (this.customEntry != null && this.richTextEditor != null && this.richTextEditor.IsThemeApplied)
            {
                if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Lollipop)
                {
                    this.Control.BackgroundTintList = global::Android.Content.Res.ColorStateList.ValueOf(this.focusColor);
                }
                else
                {
                    this.Control.Background.SetColorFilter(this.focusColor, global::Android.Graphics.PorterDuff.Mode.SrcAtop);
                }
            }
        }
    }

#pragma warning restore SA1313 // Parameter names should begin with lower-case letter

    /// <summary>
    /// A class describing the SfButton Ext Renderer
    /// </summary>
    internal class SfButtonExtRenderer : Border.SfBorderRenderer
    {
        /// <summary>
        /// Initializes a new instance of the SfButtonExtRenderer class
        /// </summary>
        /// <param name="context">The Context</param>
        public SfButtonExtRenderer(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SfButtonExtRenderer class
        /// </summary>
        /// <param name="context">The Context</param>
        /// <param name="bindableObject">BindableObject</param>
        public SfButtonExtRenderer(Context context, BindableObject bindableObject)
            : base(context)
        {
        }

        /// <inheritdoc/>
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);
            // A touch no longer gives this button focus, so tapping it leaves focus on whatever
            // view already had it.
            this.FocusableInTouchMode = false;
        }
    }

    /// <summary>
    /// Runs a fixed script after each page load and, while the editor is read-only, takes over link
    /// navigation from the web view.
    /// </summary>
    [SecuritySafeCritical]
    internal class JavascriptWebViewClient : WebViewClient
    {
        private string javascript;

        private SfRichTextEditor editor;

        public JavascriptWebViewClient(string javascript, SfRichTextEditor editor)
        {
            this.javascript = javascript;
            this.editor = editor;
        }

        public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);
            if (view != null)
            {
                // Evaluating after loading ends reinstalls the script on every load, including the
                // reloads done below.
                view.EvaluateJavascript(this.javascript, null);
            }
        }

        /// <summary>
        /// The Register attribute binds this override to the Java overload that takes a
        /// WebResourceRequest, which exists from API 24.
        /// </summary>
        [Register("shouldOverrideUrlLoading", "(Landroid/webkit/WebView;Landroid/webkit/WebResourceRequest;)Z", "GetShouldOverrideUrlLoading_Landroid_webkit_WebView_Landroid_webkit_WebResourceRequest_Handler", ApiSince = 24)]
        [SecuritySafeCritical]
        public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, IWebResourceRequest request)
        {
            // In read-only mode the tapped link goes to the toolbar helper instead, with the asset
            // base prefix stripped so a relative link is passed without it; the page is then
            // reloaded.
            if (this.editor.ReadOnly == true)
            {
                if (request != null)
                {
                    this.editor.ToolbarHelper.OpenLink(request.Url.ToString().Replace("file:///android_asset/", string.Empty));
                }

                // CurrentString takes the editor's HtmlText before the reload, and the reload
                // reinstalls the wrappers through OnPageFinished.
                editor.CurrentString = editor.HtmlText;

                if (view != null)
                {
                    view.Reload();
                }

                // Returning true stops the web view from loading the link itself.
                return true;
            }
            else
            {
                // Editable editors keep the default behaviour; KeepAlive holds both arguments
                // until the base call has returned.
                var returnValue = base.ShouldOverrideUrlLoading(view, request);
                GC.KeepAlive(view);
                GC.KeepAlive(request);
                return returnValue;
            }
        }

        /// <summary>
        /// The older string overload handles the same read-only case but passes the URL to OpenLink
        /// without stripping the asset prefix.
        /// </summary>
        [Register("shouldOverrideUrlLoading", "(Landroid/webkit/WebView;Ljava/lang/String;)Z", "GetShouldOverrideUrlLoading_Landroid_webkit_WebView_Ljava_lang_String_Handler")]
        [Obsolete("deprecated")]
        [SecuritySafeCritical]
        public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, string url)
        {
            if (this.editor.ReadOnly == true)
            {
                this.editor.ToolbarHelper.OpenLink(url);
                editor.CurrentString = editor.HtmlText;

                if (view != null)
                {
                    view.Reload();
                }

                return true;
            }
            else
            {
                var returnValue = base.ShouldOverrideUrlLoading(view, url);
                GC.KeepAlive(view);
                return returnValue;
            }
        }
    }

    /// <summary>
    /// Represents a class for invoking dot net methods from javascript.
    /// </summary>
    [SecuritySafeCritical]
    internal class JSBridge : Java.Lang.Object
    {
        /// <summary>
        /// The hybrid web view renderer
        /// </summary>
        private readonly WeakReference<SfRichTextEditorRendererExt> hybridWebViewRenderer;

        /// <summary>
        /// Every exported method first checks that the renderer is still alive through this weak
        /// reference and does nothing otherwise.
        /// </summary>
        public JSBridge(SfRichTextEditorRendererExt hybridRenderer)
        {
            this.hybridWebViewRenderer = new WeakReference<SfRichTextEditorRendererExt>(hybridRenderer);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JSBridge" /> class.
        /// </summary>
        internal JSBridge()
        {
        }

        /// <summary>
        /// Invokes when action details are changed
        /// </summary>
        /// <param name="data">data</param>
        /// <exception cref="ArgumentNullException">data is null</exception>
        [JavascriptInterface]
        [Export("invokeAction")]
        public void InvokeAction(string data)
        {
            SfRichTextEditorRendererExt rendererExt;
            if (this.hybridWebViewRenderer != null && this.hybridWebViewRenderer.TryGetTarget(out rendererExt))
            {
                // The page's JSON is turned into UTF-16 bytes, which DataContractJsonSerializer
                // detects when reading the stream.
                using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(data)))
                {
                    SfToolbarStatus sfToolbarStatus = (SfToolbarStatus)new DataContractJsonSerializer(typeof(SfToolbarStatus)).ReadObject(stream);
                    // A status without a font name falls back to the Roboto font resource, so the
                    // toolbar receives a font name.
                    if (sfToolbarStatus.fontname == null)
                    {
                        sfToolbarStatus.fontname = RichTextEditorResourceManager.RobotoFont;
                    }

                    // Java bridge methods run off the UI thread, so the toolbar is updated on the
                    // main thread.
                    Device.BeginInvokeOnMainThread(() => rendererExt.FormWebView.SfRichTextEditor.ToolbarHelper.UpdateToolbar(sfToolbarStatus));
                }
            }
        }

        /// <summary>
        /// Invokes when text content is changed.
        /// </summary>
        /// <param name="data">data</param>
        [JavascriptInterface]
        [Export("invokeText")]
        public void InvokeText(string data)
        {
            SfRichTextEditorRendererExt rendererExt;
            if (this.hybridWebViewRenderer != null && this.hybridWebViewRenderer.TryGetTarget(out rendererExt))
            {
                // Java bridge methods run off the UI thread, so the text is set and TextChanged
                // raised on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var editor = rendererExt.FormWebView.SfRichTextEditor;
                    // Text and RawString both take the plain text from the page before TextChanged
                    // is raised with that same text.
                    editor.Text = editor.RawString = data;
                    var textChangedEventArgs = new Syncfusion.XForms.RichTextEditor.TextChangedEventArgs(data);
                    editor.OnTextChanged(textChangedEventArgs);
                });
            }
        }

        /// <summary>
        /// Invokes when html content is changed.
        /// </summary>
        /// <param name="data">data</param>
        [JavascriptInterface]
        [Export("invokeHtmlText")]
        public void InvokeHtmlText(string data)
        {
            SfRichTextEditorRendererExt rendererExt;
            if (this.hybridWebViewRenderer != null && this.hybridWebViewRenderer.TryGetTarget(out rendererExt))
            {
                var nativeControl = rendererExt.Control;
                // The update is skipped when the control is gone, has no runnable, or its Java
                // handle is already released.
                if (nativeControl != null && nativeControl.Runnable != null && nativeControl.Handle != IntPtr.Zero)
                {
                    rendererExt.Control.Post(rendererExt.Control.Runnable);
                    var editor = rendererExt.FormWebView.SfRichTextEditor;
                    // HtmlString, HtmlText and RawString all receive the same value. The runnable
                    // is posted before they are set, and they are set on the main thread.
                    Device.BeginInvokeOnMainThread(() => editor.HtmlString = editor.HtmlText = editor.RawString = data);
                }
            }
        }

        /// <summary>
        /// Invokes when selected text is changed
        /// </summary>
        /// <param name="data">data</param>
        [JavascriptInterface]
        [Export("invokeSelectedText")]
        public void InvokeSelectedText(string data)
        {
            SfRichTextEditorRendererExt rendererExt;
            if (this.hybridWebViewRenderer != null && this.hybridWebViewRenderer.TryGetTarget(out rendererExt))
            {
                // Unlike the handlers above, this one and the link, title, cursor and
                // hyperlink-selection setters assign directly on the bridge thread.
                rendererExt.FormWebView.SfRichTextEditor.SelectedText = data;
            }
        }

        /// <summary>
        /// Invokes when url is changed
        /// </summary>
        /// <param name="data">data</param>
        [JavascriptInterface]
        [Export("invokeHyperLink")]
        public void InvokeHyperLink(string data)
        {
            SfRichTextEditorRendererExt rendererExt;
            if (this.hybridWebViewRenderer != null && this.hybridWebViewRenderer.TryGetTarget(out rendererExt))
            {
                // InvokeHyperlinkEvent reads URLString back, so the page has to report the link
                // before raising that event.
                rendererExt.FormWebView.SfRichTextEditor.URLString = data;
            }
        }

        /// <summary>
        /// Invokes when url text is changed
        /// </summary>
        /// <param name="data">data</param>
        [JavascriptInterface]
        [Export("invokeTitleText")]
        public void InvokeTitleText(string data)
        {
            SfRichTextEditorRendererExt rendererExt;
            if (this.hybridWebViewRenderer != null && this.hybridWebViewRenderer.TryGetTarget(out rendererExt))
            {
                // TitleText becomes the title passed with HyperlinkSelected.
                rendererExt.FormWebView.SfRichTextEditor.TitleText = data;
            }
        }

        /// <summary>
        /// Invokes when style is changed
        /// </summary>
        /// <param name="data">data</param>
        /// <exception cref="ArgumentNullException">data is null</exception>
        [JavascriptInterface]
        [Export("invokeFormatChange")]
        public void InvokeFormatChange(string data)
        {
            SfRichTextEditorRendererExt hybridRenderer;
            SfToolbarStatus toolbarStatus;
            if (this.hybridWebViewRenderer != null && this.hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
            {
                // Deserializing happens on the bridge thread; the default font is filled in and
                // FormatChanged raised on the main thread.
                using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(data)))
                {
                    var serializer = new DataContractJsonSerializer(typeof(SfToolbarStatus));
                    toolbarStatus = (SfToolbarStatus)serializer.ReadObject(stream);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var editor = hybridRenderer.FormWebView.SfRichTextEditor;
                        if (toolbarStatus.fontname == null)
                        {
                            toolbarStatus.fontname = RichTextEditorResourceManager.RobotoFont;
                        }

                        var formatChangedEventArgs = new FormatChangedEventArgs(toolbarStatus);
                        editor.OnFormatChanged(formatChangedEventArgs);
                    });
                }
            }
        }

        /// <summary>
        /// Invokes when mouse down event is occurred
        /// </summary>
        [JavascriptInterface]
        [Export("invokeHyperlinkEvent")]
        public void InvokeHyperlinkEvent()
        {
            SfRichTextEditorRendererExt rendererExt;
            // The renderer and its element are checked here, the editor and URL on the main
            // thread; an empty URLString raises nothing.
            if (this.hybridWebViewRenderer != null && this.hybridWebViewRenderer.TryGetTarget(out rendererExt) &&
                rendererExt != null && rendererExt.FormWebView != null)
            {
                var rte = rendererExt.FormWebView.SfRichTextEditor;
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (rte != null && !string.IsNullOrEmpty(rte.URLString))
                    {
                        var hyperlinkEventArgs = new HyperlinkSelectedEventArgs(rte.URLString, rte.TitleText);
                        rte.OnHyperlinkSelected(hyperlinkEventArgs);
                    }
                });
            }
        }

        /// <summary>
        /// Invokes when content height is changed while entering the text.
        /// </summary>
        [JavascriptInterface]
        [Export("invokeScrollHeightChange")]
        public void InvokeScrollHeightChange(string data)
        {
            SfRichTextEditorRendererExt hybridRenderer;
            if (this.hybridWebViewRenderer != null && this.hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var editor = hybridRenderer.FormWebView.SfRichTextEditor;
                    var contentHeight = Convert.ToDouble(data);
                    editor.ContentHeightRequest = contentHeight;

                    // With a minimum height and height auto sizing, the minimum becomes the editor
                    // height without the toolbar, e.g. 400 - 50 = 350, and FitRunnable gets the
                    // same value before being posted to the web view.
                    if (editor.HaveMinimumHeight && editor.AutoSize == AutoSizeOption.Height)
                    {
                        var control = editor.SFRTEView.NativeObject as WebViewExt;

                        if (control != null && control.FitRunnable != null)
                        {
                            control.FitRunnable.Height = editor.MinimumHeightRequest = editor.Height - editor.ToolbarHeight;
                            control.Post(control.FitRunnable);
                        }
                    }

                    // Invalidate is called on every path of the main-thread action, whether or not
                    // the minimum height changed.
                    editor.Invalidate();
                });
            }
        }

        /// <summary>
        /// Invokes when the cursor position changed
        /// </summary>
        [JavascriptInterface]
        [Export("invokeCursorPosition")]
        public void InvokeCursorPosition(string data)
        {
            SfRichTextEditorRendererExt hybridRenderer;
            if (this.hybridWebViewRenderer != null && this.hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
            {
                var editor = hybridRenderer.FormWebView.SfRichTextEditor;
                // Both cursor properties get the same offset; Convert.ToInt32 throws on
                // non-numeric text and gives 0 for null.
                editor.CursorPosition = editor.InternalCursorPosition = Convert.ToInt32(data);
            }
        }

        /// <summary>
        /// Handles the selected text to set for hyperlink url.
        /// </summary>
        [JavascriptInterface]
        [Export("invokeGetSelectedTextForHyperLink")]
        public void InvokeGetSelectedTextForHyperLink(string data)
        {
            SfRichTextEditorRendererExt hybridRenderer;
            if (this.hybridWebViewRenderer != null && this.hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
            {
                hybridRenderer.FormWebView.SfRichTextEditor.SelectedTextForHyperLink = data;
            }
        }
    }
}
