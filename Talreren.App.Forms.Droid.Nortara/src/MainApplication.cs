/*
 * Android application class; its constructor only hands the Java handle and ownership to the base
 * Application.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;

[Application]
public class MainApplication : Application
{
    public MainApplication(IntPtr javaReference, JniHandleOwnership transfer)
        : base(javaReference, transfer)
    {
    }
}
