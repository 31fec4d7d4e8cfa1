using System.ComponentModel;
using System.Diagnostics;

namespace PtxUtils
{
	/// <summary>How much an alert matters to the user.</summary>
	public enum AlertLevel
	{
		Information,
		Warning,
		Important,
		VeryImportant
	}

	/// <summary>The buttons an alert offers.</summary>
	public enum AlertButtons
	{
		OK,
		OKCancel,
		YesNo
	}

	/// <summary>Which of the alert's buttons is the default one.</summary>
	public enum AlertDefaultButton
	{
		Button1,
		Button2
	}

	/// <summary>The button the user chose.</summary>
	public enum AlertResult
	{
		OK,
		Cancel,
		Yes,
		No
	}

	/// <summary>
	/// Shows messages to the user. The platform sets <see cref="Implementation"/>; the static methods
	/// hand each message to it.
	/// </summary>
	public abstract class Alert
	{
		/// <summary>
		/// While this is null, messages only go to the trace.
		/// </summary>
		public static Alert Implementation { get; set; }

		public static AlertResult Show(string text, string caption, AlertButtons alertButtons = AlertButtons.OK,
			AlertLevel alertLevel = AlertLevel.Information, AlertDefaultButton defaultButton = AlertDefaultButton.Button1,
			bool showInTaskbar = false)
		{
			// With no implementation, OK is returned whatever buttons were asked for, so a YesNo
			// caller gets neither Yes nor No.
			if (Implementation == null)
			{
				Trace.TraceWarning($"Alert (no implementation): {caption}: {text}");
				return AlertResult.OK;
			}
			// The owner passed on from here is always null.
			return Implementation.ShowInternal(null, text, caption, alertButtons, alertLevel, defaultButton, showInTaskbar);
		}

		/// <summary>Shows the message without waiting for the user.</summary>
		public static void ShowLater(string text, string caption, AlertLevel alertLevel = AlertLevel.Information)
		{
			// As in Show, the message is only traced while no implementation is set.
			if (Implementation == null)
			{
				Trace.TraceWarning($"Alert (no implementation): {caption}: {text}");
				return;
			}
			Implementation.ShowLaterInternal(text, caption, alertLevel);
		}

		protected abstract void ShowLaterInternal(string text, string caption, AlertLevel alertLevel);

		protected abstract AlertResult ShowInternal(IComponent owner, string text, string caption, AlertButtons alertButtons,
			AlertLevel alertLevel, AlertDefaultButton defaultButton, bool showInTaskbar);
	}
}
