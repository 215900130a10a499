using System;
using System.Globalization;
using System.Security;
using System.Threading;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.Webkit;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Java.Interop;
using Syncfusion.XForms.RichTextEditor;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Javax.Xml.Validation;
using Android.Renderscripts;
using Java.Lang;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Java.Text;
using Syncfusion.SfPopupLayout.XForms.Android;
using Android.Text;
using Syncfusion.Core.XForms.Android;
using Syncfusion.XForms.Platform.RichTextEditor;
using Android.Content.Res;
using Arrow = Syncfusion.SfPopupLayout.XForms.Android.Arrow;
using Android.Views.InputMethods;
using WebView = Android.Webkit.WebView;
namespace Syncfusion.XForms.Android.RichTextEditor
{
    /// <summary>
    /// Class to Create the RichTextEditor and add custom data to Launch.
    /// </summary>
    /// <Syncfusion.XForms.Android.RichTextEditor/>
    [SecuritySafeCritical]
    public class SfRichTextEditorRenderer
    {
        /// <summary>
        /// Initializes the rich text editor renderer.
        /// </summary>
        public static void Init(Context context)
        {
            SfRichTextEditorRendererExt.Init(context);
        }
    }

    /// <summary>
    /// The class to add a resource value based on the CurrentCulture
    /// </summary>
    internal class AndroidResource : Syncfusion.XForms.RichTextEditor.IResource
    {
        /// <summary>
        /// The Function to identify the current culture
        /// </summary>
        /// <returns>The Current Culture</returns>
        public CultureInfo GetCulture()
        {
            // The UI culture, not the formatting culture, drives resource lookup, and it is read
            // from whichever thread calls this.
            return System.Threading.Thread.CurrentThread.CurrentUICulture;
        }
    }

    /// <summary>
    /// The class to execute the javascript functions in webview after webview loaded
    /// </summary>
    /// <seealso cref="Java.Lang.Object" />
    /// <seealso cref="Java.Lang.IRunnable" />
    [SecuritySafeCritical]
    internal class PostRunnable : Java.Lang.Object, Java.Lang.IRunnable
    {
        private SfRichTextEditorRendererExt richTextRender;
        internal PostRunnable(SfRichTextEditorRendererExt richTextRender)
        {
            this.richTextRender = richTextRender;
        }

        /// <summary>
        /// Function to be called in the thread.
        /// </summary>
        [SecuritySafeCritical]
        public void Run()
        {
            // Clear drops the renderer reference, so a run after disposal does nothing instead of
            // touching a released control.
            if (this.richTextRender != null && this.richTextRender.Control != null)
            {
                this.richTextRender.Control.EvaluateJavascript("javascript: getScrollHeight()", null);
            }
        }

        internal void Clear()
        {
            this.richTextRender = null;
        }
    }

    /// <summary>
    /// The class to execute the javascript functions in webview
    /// </summary>
    /// <seealso cref="Java.Lang.Object" />
    /// <seealso cref="Java.Lang.IRunnable" />
    [SecuritySafeCritical]
    internal class FitRunnable : Java.Lang.Object, Java.Lang.IRunnable
    {
        private SfRichTextEditorRendererExt richTextRender;
        internal FitRunnable(SfRichTextEditorRendererExt richTextRender)
        {
            this.richTextRender = richTextRender;
        }

        internal double Height { get; set; }
        
        /// <summary>
        /// Function to be called in the thread.
        /// </summary>
        [SecuritySafeCritical]
        public void Run()
        {
            if (this.richTextRender != null && this.richTextRender.Control != null)
            {
                // The minimum height is set two pixels below the stored Height and truncated; a
                // Height of 300.9 sends "298px".
                this.richTextRender.Control.EvaluateJavascript("javascript: minHeight('" + (int)(this.Height - 2) + "px')", null);
            }
        }

        internal void Clear()
        {
            this.richTextRender = null;
        }
    }

    /// <summary>
    /// The class to execute the given script in webview
    /// </summary>
    /// <seealso cref="Java.Lang.Object" />
    /// <seealso cref="Java.Lang.IRunnable" />
    [SecuritySafeCritical]
    internal class ScriptRunnable : Java.Lang.Object, Java.Lang.IRunnable
    {
        private WebView webView;

        private string script;
        public ScriptRunnable(WebView webView, string script)
        {
            this.webView = webView;
            this.script = script;
        }

        /// <summary>
        /// Function to be called in the thread.
        /// </summary>
        public void Run()
        {
            // After Clear sets the view to null, a run that still fires becomes a no-op.
            if (this.webView != null)
            {
                this.webView.EvaluateJavascript(script, null);
            }
        }
        internal void Clear()
        {
            webView = null;
        }
    }

    /// <summary>
    /// The class to add custom touch and scroll functionality for webview
    /// </summary>
    /// <seealso cref="Android.Webkit.WebView" />
    internal class WebViewExt : global::Android.Webkit.WebView
    {
        /// <summary>
        /// Initializes a new instance of webview (RTE).
        /// </summary>
        /// <param name="context"></param>
        /// <param name="richTextEditorRenderer"></param>
        public WebViewExt(Context context, SfRichTextEditorRendererExt richTextEditorRenderer) : base(context)
        {
            // These runnables are created once per view and reused, so Dispose can remove exactly
            // the instances that may still be queued.
            this.Runnable = new PostRunnable(richTextEditorRenderer);
            this.FitRunnable = new FitRunnable(richTextEditorRenderer);
        }
        /// <summary>
        /// The JNI constructor leaves all three runnables null, which Dispose tolerates through its
        /// null checks.
        /// </summary>
        public WebViewExt(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
        internal PostRunnable Runnable { get; set; }

        internal FitRunnable FitRunnable { get; set; }

        internal ScriptRunnable  ScriptRunnable { get; set; }
        /// <summary>
        /// Dispose the content. 
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The handle check skips runnables whose Java peer is already gone, since
            // RemoveCallbacks needs a live peer.
            if (Runnable != null && Runnable.Handle != System.IntPtr.Zero)
            {
                this.RemoveCallbacks(Runnable);
                Runnable.Clear();
                Runnable = null;
            }
            if (this.FitRunnable != null && this.FitRunnable.Handle != System.IntPtr.Zero)
            {
                this.RemoveCallbacks(this.FitRunnable);
                this.FitRunnable.Clear();
                this.FitRunnable = null;
            }
            if (this.ScriptRunnable != null && this.ScriptRunnable.Handle != System.IntPtr.Zero)
            {
                this.RemoveCallbacks(this.ScriptRunnable);
                this.ScriptRunnable.Clear();

                this.ScriptRunnable = null;
            }
            // Pending callbacks are removed before the base dispose so none can run against a
            // released WebView.
            base.Dispose(disposing);
        }
    }
}
