/*
 * Helpers that let tests drive WinForms windows without a user: a 20 ms WinForms timer closes
 * message boxes as they appear and keeps their text in the shared Messages list, reflection
 * reaches private members, and Pump runs the message loop so that timer and form events get a
 * turn. Parallel tests are off because Messages and the timer are static and shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Test helpers: answers the programs' message boxes (recording their text), reads private
	/// fields, and makes a scratch folder.
	/// </summary>
	static class Ui
	{
		public static List<string> Messages = new List<string>();
		static Timer timer;

		/// <summary>
		/// From now on every message box on this thread is closed as it opens and its text kept.
		/// </summary>
		public static void AnswerMessages()
		{
			Messages.Clear();
			// Dropping the previous timer leaves one tick handler, so each box is recorded once.
			if (timer != null) timer.Dispose();
			timer = new Timer();
			timer.Interval = 20;
			timer.Tick += (s, e) =>
			{
				// ToArray copies the list first, since closing a form changes
				// Application.OpenForms during the loop.
				foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
				{
					if (!f.GetType().Name.Contains("MessageBox")) continue;
					// The message text comes from the non-public field msgbox_text; without it,
					// the caption is kept.
					FieldInfo fi = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					Messages.Add(fi != null ? (string)fi.GetValue(f) : f.Text);
					f.Close();
				}
			};
			timer.Start();
		}

		public static T Get<T>(object o, string field)
		{
			return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).GetValue(o);
		}

		public static void Set(object o, string field, object v)
		{
			// Unlike Get, Set leaves out BindingFlags.Static, so it finds only instance fields.
			o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(o, v);
		}

		public static object Call(object o, string method, params object[] args)
		{
			return o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
		}

		public static string Folder()
		{
			string d = Path.Combine(Path.GetTempPath(), "calnoren-test-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(d);
			return d;
		}

		public static string Write(string folder, string name, string text)
		{
			string p = Path.Combine(folder, name);
			File.WriteAllText(p, text);
			return p;
		}

		public static void Pump()
		{
			for (int i = 0; i < 5; i++) Application.DoEvents();
		}
	}
}
