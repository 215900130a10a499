/*
 * Registers the Android application class; the constructor hands the Java handle to the base.
 */
using System;
using Android.App;
using Android.Runtime;

[Application]
public class MainApplication : Application
{
	public MainApplication(IntPtr javaReference, JniHandleOwnership transfer)
		: base(javaReference, transfer)
	{
	}
}
