using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace SharedNonPortable
{
	/// <summary>
	/// Runs the hg (Mercurial) program in a repository folder and collects what it prints. Subclasses change the
	/// executable (<see cref="Initialize"/>), the environment and the arguments.
	/// </summary>
	public class BaseHgExeRunner
	{
		protected readonly string _installPath;
		protected readonly string _repository;
		protected readonly string _mergePath;
		private readonly bool _throwOnError;

		/// <param name="installPath">The hg program</param>
		/// <param name="repository">The folder hg runs in</param>
		/// <param name="mergePath">The folder of the merge scripts</param>
		/// <param name="throwOnError">Whether an exit code other than 0 throws</param>
		public BaseHgExeRunner(string installPath, string repository, string mergePath, bool throwOnError)
		{
			_installPath = installPath;
			_repository = repository;
			_mergePath = mergePath;
			_throwOnError = throwOnError;
		}

		/// <summary>The program that is started; hg itself unless a subclass changes it.</summary>
		public string ExecutableFullPath { get; protected set; }

		public string StandardOutput { get; private set; }

		public string StandardError { get; private set; }

		public int ExitCode { get; private set; }

		public virtual void Initialize()
		{
			// This must run before RunHg; otherwise ExecutableFullPath is null.
			ExecutableFullPath = _installPath;
		}

		/// <summary>Fills in the environment variables that hg runs with (on top of this process's).</summary>
		public virtual void InitializeEnvironment(Dictionary<string, string> environment)
		{
			// HGPLAIN keeps hg's output free of the user's configuration. HGENCODING matches the
			// UTF-8 decoding of the output below.
			environment["HGPLAIN"] = "1";
			environment["HGENCODING"] = "utf-8";
		}

		/// <summary>Runs the executable with <paramref name="args"/> in the repository folder and waits for it to end.</summary>
		public virtual void RunHg(string args)
		{
			// Redirecting output needs UseShellExecute off.
			var startInfo = new ProcessStartInfo(ExecutableFullPath, args)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				StandardOutputEncoding = Encoding.UTF8,
				StandardErrorEncoding = Encoding.UTF8
			};
			// An empty repository runs hg in the current directory.
			if (!string.IsNullOrEmpty(_repository))
				startInfo.WorkingDirectory = _repository;
			var environment = new Dictionary<string, string>();
			InitializeEnvironment(environment);
			// These values replace inherited variables of the same name.
			foreach (KeyValuePair<string, string> variable in environment)
				startInfo.Environment[variable.Key] = variable.Value;

			using (Process process = Process.Start(startInfo))
			{
				// Standard error is read in the background while standard output is read here.
				// Otherwise a full pipe could block hg and this wait.
				var standardError = process.StandardError.ReadToEndAsync();
				StandardOutput = process.StandardOutput.ReadToEnd();
				// Waits only after standard output has ended.
				process.WaitForExit();
				StandardError = standardError.Result;
				ExitCode = process.ExitCode;
			}

			// The exception comes after the output is stored, so the properties still hold it.
			if (_throwOnError && ExitCode != 0)
				throw new InvalidOperationException($"hg {args} failed ({ExitCode}): {StandardError}");
		}
	}
}
