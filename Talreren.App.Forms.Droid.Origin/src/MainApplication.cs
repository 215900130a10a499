/*
 * Registers the Android application class, whose constructor just passes the Java handle to its
 * base.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;

[Application]
public class MainApplication : Application
{
    public MainApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }

}
