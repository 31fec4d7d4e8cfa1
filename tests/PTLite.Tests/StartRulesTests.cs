/*
 * Unit tests for two start-up pieces, run without a launched session. InitializationManager runs
 * named tasks once the tasks in their flag-set dependencies are done, and refuses dependencies on
 * itself, cycles and duplicates. JSInteropsGenerator lists CSharpObject's script-callable methods
 * and writes the window.csharp script that forwards each call through o.invoke.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using PTLite;
using Xunit;

namespace PTLite.Tests
{
	public class StartRulesTests
	{
		[Fact]
		public void InitializationManager_StartsATaskOnlyAfterTheTasksItDependsOn()
		{
			// A concurrent queue, since the tasks' actions may run on other threads.
			var order = new ConcurrentQueue<InitTask>();
			var manager = new InitializationManager();
			manager.AddTask(InitTask.SetupParatext, () => order.Enqueue(InitTask.SetupParatext), InitTask.InstallAssets | InitTask.PreSetupParatext);
			manager.AddTask(InitTask.PreSetupParatext, () => order.Enqueue(InitTask.PreSetupParatext), InitTask.InstallParatextFiles);
			// The 50 ms sleep gives PreSetupParatext time to run first if the manager started it
			// without waiting.
			manager.AddTask(InitTask.InstallParatextFiles, () => { System.Threading.Thread.Sleep(50); order.Enqueue(InitTask.InstallParatextFiles); }, InitTask.None);
			manager.AddTask(InitTask.InstallAssets, () => order.Enqueue(InitTask.InstallAssets), InitTask.None);

			manager.BeginInitialize();
			// Blocks until the tasks have run, so the queue can be read whole.
			manager.TestingWaitForDone();

			var done = order.ToList();
			Assert.Equal(4, done.Count);
			Assert.True(done.IndexOf(InitTask.PreSetupParatext) > done.IndexOf(InitTask.InstallParatextFiles));
			Assert.Equal(InitTask.SetupParatext, done.Last());
		}

		[Fact]
		public void InitializationManager_RefusesSelfAndCircularDependencies()
		{
			var manager = new InitializationManager();
			// A task listing itself among its dependencies is refused, and Ready is not added by
			// the failed call, since the next line adds it.
			Assert.Throws<ArgumentException>(() => manager.AddTask(InitTask.Ready, () => { }, InitTask.Ready | InitTask.BeforeRender));
			manager.AddTask(InitTask.Ready, () => { }, InitTask.BeforeRender);
			// BeforeRender depending on Ready would close a cycle, and adding Ready a second time
			// is refused as well.
			Assert.Throws<ArgumentException>(() => manager.AddTask(InitTask.BeforeRender, () => { }, InitTask.Ready));
			Assert.Throws<ArgumentException>(() => manager.AddTask(InitTask.Ready, () => { }, InitTask.None));
		}

		[Fact]
		public void JSInteropsGenerator_GivesLowerCamelNamesAndTheSlotsCallbacksHandlerFills()
		{
			var methods = JSInteropsGenerator.GetJSCallableMethods<CSharpObject>().ToList();
			Assert.Contains(methods, m => JSInteropsGenerator.ToLowerCC(m.Name) == "saveProjectVerseUsfm");
			Assert.DoesNotContain(methods, m => m.Name == "SaveAll");

			var save = methods.Single(m => m.Name == "SaveProjectVerseUsfm");
			// Each parameter is sorted by its name into one of four slots, and the save method
			// fills only simpleData and json.
			JSInteropsGenerator.GetParamaters(save.GetParameters(), out string pane, out string simpleData, out string json, out string cancelId);
			Assert.Null(pane);
			Assert.Equal("usfm", simpleData);
			Assert.Equal("jsonProjectBookChapterVerse", json);
			Assert.Null(cancelId);

			string script = JSInteropsGenerator.Generate<CSharpObject>();
			Assert.Contains("window.csharp", script);
			// The generated function passes all four slots to o.invoke in order, with undefined
			// for the empty pane and cancel slots.
			Assert.Contains("o.saveProjectVerseUsfm = function (usfm, jsonProjectBookChapterVerse) { return o.invoke(\"saveProjectVerseUsfm\", undefined, usfm, jsonProjectBookChapterVerse, undefined); };", script);
		}
	}
}
