/*
 * Runs registered startup actions on thread-pool tasks in dependency order. BeginInitialize starts
 * tasks with no prerequisite. When a task finishes, TaskComplete starts each waiting task whose
 * prerequisite flags are all complete. An action that throws shows an alert but is still marked
 * complete, so its dependents still run. The shared task list is guarded by _lockObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PTLite
{
	public class InitializationManager : IInitializationManager
	{
		public Action<string> Log = message => {
			// Empty Implementation
		};
		readonly object _lockObject = new object();

		class TaskDescription
		{
			public InitTask Task;
			public Action Action;
			public InitTask DependsOn;
			public bool Started;
			public bool Complete;
			public Task Handle;
			public override string ToString() {
				return $"Task {Task} DependsOn {DependsOn} Handle = {Handle} Started = {Started} + Complete = {Complete}";
			}
		}

		private void TaskComplete(InitTask task)
		{
			lock (_lockObject) {
				OnLog($"TaskComplete {task}");
				// For example, a task depending on InstallAssets|PreSetupParatext is selected when
				// either finishes, but it starts only when both are complete.
				foreach (var t in _tasks.Where( x=> (x.DependsOn&task) != 0)) {
					if ((t.Complete || t.Started))
						continue;
					// A prerequisite flag matching no registered task adds nothing to All, so a
					// removed prerequisite does not block.
					if (_tasks.Where(x => (x.Task&t.DependsOn) != 0).All(x => x.Complete)) {
						StartTask (t);
					}
				}
			}
		}

		private IApp _app;
		private bool _started;

		public void BeginInitialize (IApp app = null)
		{
			_app = app;
			lock (_lockObject) {
				_started = true;
				foreach (TaskDescription t in _tasks.Where (x => x.DependsOn == InitTask.None)) {
					StartTask (t);
				}
			}
		}

		private void StartTask (TaskDescription t)
		{
			OnLog($"StartTask {t}");
			// These checks make starting idempotent when several completions select the same task.
			if (t.Started)
				return;
			if (t.Complete)
				return;
			t.Started = true;
			t.Handle = Task.Run (() => {
				OnLog($"StartTask Invoke {t}");
				try {
					t.Action.Invoke();
				} catch (Exception e) {
					_app?.DisplayAlert("Paratext Lite Setup failed",
						$"Setup failed - please contact support. Please send screenshot of this message to support@help.example : {e} ",
						"ok");
					OnLog($"Task {t} threw Exception {e} {e.StackTrace}");
				}

				// This is reached after a failure too, because the catch does not rethrow.
				t.Complete = true;
				TaskComplete (t.Task);
			});
		}

		List<TaskDescription> _tasks = new List<TaskDescription> ();

		public void AddTask (InitTask task, Action a, InitTask dependOn)
		{
			if ((dependOn & task) != 0)
				throw new ArgumentException ($"Task depends on itself {task} {dependOn}");
			if (_tasks.Any (x => x.Task == task))
				throw new ArgumentException ($"Task Already added {task}");
			if (_tasks.Where (x => (x.Task & dependOn) != 0).Any (x => (x.DependsOn & task) != 0))
				throw new ArgumentException ($"Circular depend {task} {dependOn}");
			lock (_lockObject) {
				var newTask = new TaskDescription {
					Action = a, Task = task,
					DependsOn = dependOn
				};
				_tasks.Add (newTask);
				if (!_started)
					return;
				// After initialization has begun, a task added late starts at once if its
				// prerequisites are already complete. Otherwise TaskComplete starts it later.
				if (!_tasks.Where (x => (x.Task & newTask.DependsOn) != 0).All (x => x.Complete))
					return;
				StartTask (newTask);
			}
		}

		public void RemoveTask(InitTask task)
		{
			lock (_lockObject) {
				var t = _tasks.FirstOrDefault (x => x.Task == task);
				if (t!=null)
					_tasks.Remove (t);
			}
		}

		public void TestingWaitForDone()
		{
			// Tasks started by completions appear after each WaitAll snapshot, so the loop repeats
			// until every task is complete.
			while (!_tasks.All (x => x.Complete)) {
				Task.WaitAll ( _tasks.Where( x=>x.Handle != null).Select (x => x.Handle).ToArray ());
			}
		}

		public void OnLog(string message) => Log.Invoke(message);

		public void Clear()
		{
			_tasks.Clear ();
			_started = false;
		}

		public int NumberOfTasks => _tasks.Count;
	}
}
