using System;
using SharedNonPortable;

namespace Paratext.Data.Repository
{
	/// <summary>Mercurial: where the hg program and the merge script are, and how to make a runner for a repository.</summary>
	public class Hg
	{
		public static Hg Default { get; set; }

		/// <summary>Makes a runner from (hg install path, repository folder, merge path); when null, a BaseHgExeRunner.</summary>
		public static Func<string, string, string, BaseHgExeRunner> DefaultRunnerCreationFunc { get; set; }

		public Hg(string hgPath, string mergeScriptPath, string mergePath)
		{
			HgPath = hgPath;
			MergeScriptPath = mergeScriptPath;
			MergePath = mergePath;
		}

		public string HgPath { get; }

		public string MergeScriptPath { get; }

		public string MergePath { get; }

		/// <summary>An initialized runner of hg in the folder <paramref name="repository"/>.</summary>
		public BaseHgExeRunner CreateRunner(string repository)
		{
			BaseHgExeRunner runner = DefaultRunnerCreationFunc != null
				? DefaultRunnerCreationFunc(HgPath, repository, MergePath)
				: new BaseHgExeRunner(HgPath, repository, MergePath, true);
			runner.Initialize();
			return runner;
		}
	}
}
