/*
 * Entry point. It loads the framework library found under Frameworks two directory levels above
 * the app's base directory, then initializes and runs the AppKit application.
 */
using System;
using AppKit;
using Foundation;

namespace VellaLia
{
	static class MainClass
	{
		static void Main (string[] args)
		{
            var parent = System.IO.Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).ToString();
            var parentgp = System.IO.Directory.GetParent(parent)?.ToString();
            ObjCRuntime.Dlfcn.dlopen(parentgp + "/Frameworks/Sparkle.framework/Sparkle",0);
			NSApplication.Init ();
			NSApplication.Main (args);
		}
	}
}
