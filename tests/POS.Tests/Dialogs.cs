using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace POS.Tests
{
	/// <summary>
	/// Answers the modal windows a job opens, from a WinForms timer that ticks inside their message
	/// loops: message boxes are recorded and answered (OK or Yes unless Answer says otherwise), other
	/// dialogs are handed to the action registered for their type.
	/// </summary>
	public sealed class Dialogs : IDisposable
	{
		public readonly List<string> Messages = new List<string>();
		public Func<string, DialogResult> Answer = text => DialogResult.None;
		private readonly Dictionary<Type, Action<Form>> actions = new Dictionary<Type, Action<Form>>();
		private readonly HashSet<Form> seen = new HashSet<Form>();
		private readonly Timer timer = new Timer { Interval = 50 };

		public Dialogs()
		{
			timer.Tick += Tick;
			timer.Start();
		}

		public Dialogs On<T>(Action<T> action) where T : Form
		{
			actions[typeof(T)] = form => action((T)form);
			return this;
		}

		private void Tick(object sender, EventArgs e)
		{
			foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
				if (form.Modal && seen.Add(form))
					form.BeginInvoke((Action<Form>)Handle, form);
		}

		/// <summary>Runs from the message queue, not inside Tick, so that the timer goes on while a handler waits</summary>
		private void Handle(Form form)
		{
			Type type = form.GetType();
			if (type.Name == "MessageBoxForm")
			{
				string text = (string)Field(form, "msgbox_text");
				Messages.Add(text);
				DialogResult answer = Answer(text);
				if (answer == DialogResult.None)
				{
					MessageBoxButtons buttons = (MessageBoxButtons)type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
						.First(f => f.FieldType == typeof(MessageBoxButtons)).GetValue(form);
					answer = buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel ? DialogResult.Yes : DialogResult.OK;
				}
				form.DialogResult = answer;
			}
			else if (actions.ContainsKey(type))
				try
				{
					actions[type](form);
				}
				catch (Exception error)
				{
					Messages.Add(error.GetBaseException().ToString());
					form.Close();
				}
		}

		public static object Field(object target, string name)
		{
			return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
		}

		public static object Call(object target, string name, params object[] args)
		{
			return target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
				.First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(target, args);
		}

		public void Dispose()
		{
			timer.Dispose();
		}
	}
}
