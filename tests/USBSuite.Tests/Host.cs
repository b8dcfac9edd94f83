using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using USB_Suite;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace USBSuite.Tests
{
	/// <summary>
	/// A PC with its USB drive for one test, laid out as zLaunch lays them: the working directory
	/// stands for the PC, its folder "C:" for the PC's drive C:\ and "E:" for the USB drive E:\.
	/// The program's folder is the test host's (Application.StartupPath): it gets the program's
	/// config and path.txt naming the drive, both removed at the end.
	/// </summary>
	public class Host : IDisposable
	{
		public readonly string Pc;
		public readonly string Drive;
		private readonly string config = Path.Combine(Application.StartupPath, "USBSuite.exe.config");

		public Host()
		{
			Pc = Path.Combine(Path.GetTempPath(), "usbsuite-" + Guid.NewGuid().ToString("N"));
			Drive = Path.Combine(Pc, "E:");
			Directory.CreateDirectory(Path.Combine(Drive, "USBSuite"));
			Directory.CreateDirectory(Path.Combine(Pc, "C:"));
			Environment.CurrentDirectory = Pc;
			string windir = Path.Combine(Pc, "Windows"), programFiles = Path.Combine(Pc, "Program Files");
			Environment.SetEnvironmentVariable("windir", windir);
			Environment.SetEnvironmentVariable("ProgramFiles", programFiles);
			Environment.SetEnvironmentVariable("programfiles", programFiles);
			Environment.SetEnvironmentVariable("HOST_PROGRAM_LOG", Path.Combine(Pc, "host-programs.log"));
			Environment.SetEnvironmentVariable("OUTLOOK_STANDIN_MAILBOX", Path.Combine(Pc, "mailbox.xml"));
			string framework = windir + "/Microsoft.NET/Framework/v1.1.4322/";
			foreach (string program in new[] { framework + "gacutil.exe", framework + "regasm.exe", windir + "/System32/regsvr32.exe",
				windir + "/Temporaryfiles/USBSuite/showbar.exe", programFiles + "/Internet Explorer/iexplore.exe", programFiles + "/Internet Explorer/IExplore.exe" })
			{
				Directory.CreateDirectory(Path.GetDirectoryName(program));
				File.Copy(Path.Combine(Repo, "stubs/hostprogram"), program);
			}
			File.WriteAllText(Path.Combine(Application.StartupPath, "path.txt"), "E:\\\n");
			File.Copy(Path.Combine(Output, "USBSuite.exe.config"), config, true);
			MDIParent.panelHash.Clear();
			MDIParent.formTab = 8;
			MDIParent.USBDrive = "E:\\";
			OptionForm.USBDrive = "E:\\";
			Form1.USBpassword = "";
			MDIParent.objVaultOptions = null;
			MDIParent.pmo = null;
			MDIParent.objOutlookMain = null;
			MDIParent.objCreateJob = null;
			MDIParent.sync = null;
			MDIParent.frm = null;
			MDIParent.objOutlookPort = null;
			MDIParent.objOutlookSync = null;
		}

		/// <summary>The folder the tests and the program were built into.</summary>
		public static string Output
		{
			get { return Path.GetDirectoryName(typeof(Host).Assembly.Location); }
		}

		public static string Repo
		{
			get
			{
				string dir = Output;
				while (!File.Exists(Path.Combine(dir, "stubs/hostprogram")))
					dir = Path.GetDirectoryName(dir);
				return dir;
			}
		}

		/// <summary>
		/// What the stand-ins of the host's programs were asked to do, once it holds the call
		/// expected (they run on their own, so this waits up to five seconds for it).
		/// </summary>
		public string ProgramLog(string expected)
		{
			string log = Path.Combine(Pc, "host-programs.log"), text = "";
			for (int i = 0; i < 100 && !text.Contains(expected); i++)
			{
				System.Threading.Thread.Sleep(50);
				text = File.Exists(log) ? File.ReadAllText(log) : "";
			}
			return text;
		}

		public string At(string path)
		{
			return Path.Combine(Pc, path);
		}

		/// <summary>The main window, started as the program starts it.</summary>
		public MDIParent Start()
		{
			MDIParent parent = new MDIParent();
			parent.Show();
			Application.DoEvents();
			return parent;
		}

		public void Dispose()
		{
			foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
				form.Dispose();
			File.Delete(config);
			File.Delete(Path.Combine(Application.StartupPath, "path.txt"));
			Environment.CurrentDirectory = Path.GetTempPath();
			// The host programs' stand-ins may still be writing their log, so the delete is retried.
			for (int i = 0; ; i++)
			{
				try { Directory.Delete(Pc, true); break; }
				catch (IOException) when (i < 50) { System.Threading.Thread.Sleep(100); }
			}
		}
	}

	public static class Ui
	{
		/// <summary>
		/// Runs the action; each dialog that opens meanwhile (a modal form, or one that which picks)
		/// is handed to answer once. Gives the texts of the dialogs seen, in order.
		/// </summary>
		public static List<string> Answer(Action action, Action<Form> answer, Func<Form, bool> which = null)
		{
			List<string> seen = new List<string>();
			HashSet<Form> handled = new HashSet<Form>();
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
				{
					if ((form.Modal || (which != null && which(form))) && handled.Add(form))
					{
						seen.Add(TextOf(form));
						// Answered outside the tick, since Mono holds the timer while a tick runs.
						Form dialog = form;
						// A dialog shown again afterwards (SYNC reuses its Form2) is answered again.
						form.BeginInvoke((MethodInvoker)delegate { answer(dialog); handled.Remove(dialog); });
					}
				}
			};
			timer.Start();
			try
			{
				action();
			}
			finally
			{
				timer.Stop();
				timer.Dispose();
			}
			return seen;
		}

		/// <summary>Answers the dialogs with these buttons in turn; the last one answers the rest.</summary>
		public static Action<Form> Buttons(params string[] texts)
		{
			int next = 0;
			return delegate(Form form)
			{
				string text = texts[Math.Min(next++, texts.Length - 1)];
				Controls(form).OfType<Button>().First(b => b.Text == text).PerformClick();
			};
		}

		public static IEnumerable<Control> Controls(Control parent)
		{
			foreach (Control child in parent.Controls)
			{
				yield return child;
				foreach (Control inner in Controls(child))
					yield return inner;
			}
		}

		private static string TextOf(Form form)
		{
			FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			return text != null ? (string)text.GetValue(form) : form.Text;
		}

		public static T Field<T>(object target, string name)
		{
			return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);
		}

		/// <summary>Calls a handler or another method of the program that is not public.</summary>
		public static object Call(object target, string name, params object[] args)
		{
			Type type = target as Type ?? target.GetType();
			MethodInfo method = type.GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
				.First(m => m.Name == name && m.GetParameters().Length == args.Length);
			return method.Invoke(target is Type ? null : target, args);
		}

		public static object Click(object form, string handler)
		{
			return Call(form, handler, form, EventArgs.Empty);
		}
	}
}
