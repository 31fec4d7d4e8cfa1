// Stand-in for Xamarin.Forms (the host UI toolkit): a plain replacement with only the members PTLite calls.
// The main thread is a queue that the launcher pumps.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	public static class Device
	{
		static readonly BlockingCollection<Action> _mainThreadQueue = new BlockingCollection<Action>();
		[ThreadStatic] static bool _isMainThread;

		/// <summary>
		/// True on any thread that is not running PumpMainThread, whereas Xamarin.Forms asks the
		/// platform whether the caller is its UI thread.
		/// </summary>
		public static bool IsInvokeRequired => !_isMainThread;

		public static void BeginInvokeOnMainThread(Action action) => _mainThreadQueue.Add(action);

		/// <summary>Runs queued main-thread work on the calling thread until the token is cancelled.</summary>
		public static void PumpMainThread(CancellationToken token)
		{
			_isMainThread = true;
			try
			{
				while (_mainThreadQueue.TryTake(out Action action, Timeout.Infinite, token))
					action();
			}
			catch (OperationCanceledException)
			{
			}
		}
	}

	public static class DependencyService
	{
		static readonly Dictionary<Type, Type> _registered = new Dictionary<Type, Type>();
		static readonly ConcurrentDictionary<Type, object> _instances = new ConcurrentDictionary<Type, object>();

		public static void Register<TInterface, TImplementation>() where TImplementation : class, TInterface
		{
			_registered[typeof(TInterface)] = typeof(TImplementation);
			_instances.TryRemove(typeof(TInterface), out _);
		}

		/// <summary>
		/// Finds only types given to Register, whereas Xamarin.Forms also looks up [assembly:
		/// Dependency] attributes; an unregistered type caches null until Register.
		/// </summary>
		public static T Get<T>() where T : class
		{
			return (T)_instances.GetOrAdd(typeof(T), t => _registered.TryGetValue(t, out Type impl) ? Activator.CreateInstance(impl) : null);
		}
	}

	public class BindableObject : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	public class Element : BindableObject
	{
	}

	public struct LayoutOptions
	{
		public static readonly LayoutOptions Fill = new LayoutOptions();
	}

	public class VisualElement : Element
	{
		public double Width { get; set; } = -1;
		public double Height { get; set; } = -1;
		public bool IsFocused { get; private set; }

		public bool Focus() => IsFocused = true;
	}

	public class View : VisualElement
	{
		public LayoutOptions HorizontalOptions { get; set; }
		public LayoutOptions VerticalOptions { get; set; }
	}

	public class Page : VisualElement
	{
		string _title;

		public string Title
		{
			get => _title;
			set { _title = value; OnPropertyChanged(); }
		}

		/// <summary>
		/// Writes the alert to standard error and completes at once, whereas Xamarin.Forms shows a
		/// dialog whose task completes when it is dismissed.
		/// </summary>
		public Task DisplayAlert(string title, string message, string cancel)
		{
			Console.Error.WriteLine($"Alert: {title}: {message} [{cancel}]");
			return Task.CompletedTask;
		}
	}

	public class ContentPage : Page
	{
		View _content;

		/// <summary>Putting a view on the page makes its renderer, as the platform does.</summary>
		public View Content
		{
			get => _content;
			set { _content = value; OnPropertyChanged(); ContentChanged?.Invoke(value); }
		}

		public static event Action<View> ContentChanged;
	}

	public class Application : Element
	{
		public static Application Current { get; set; }

		public Page MainPage { get; set; }

		public Application()
		{
			Current = this;
		}

		public IPlatformElementConfiguration<T, Application> On<T>() where T : IConfigPlatform
		{
			return new PlatformElementConfiguration<T, Application>(this);
		}
	}

	public interface IConfigPlatform
	{
	}

	public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform where TElement : Element
	{
		TElement Element { get; }
	}

	class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement> where TPlatform : IConfigPlatform where TElement : Element
	{
		public PlatformElementConfiguration(TElement element) => Element = element;

		public TElement Element { get; }
	}
}

namespace Xamarin.Forms.PlatformConfiguration
{
	public sealed class Android : IConfigPlatform
	{
	}
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
	public enum WindowSoftInputModeAdjust
	{
		Pan,
		Resize,
		Unspecified
	}

	public static class Application
	{
		public static WindowSoftInputModeAdjust SoftInputModeAdjust { get; private set; }

		public static IPlatformElementConfiguration<PlatformConfiguration.Android, global::Xamarin.Forms.Application> UseWindowSoftInputModeAdjust(
			this IPlatformElementConfiguration<PlatformConfiguration.Android, global::Xamarin.Forms.Application> config, WindowSoftInputModeAdjust value)
		{
			SoftInputModeAdjust = value;
			return config;
		}
	}
}

namespace Xamarin.Forms.Internals
{
	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
		public bool AllMembers;
		public bool Conditional;
	}
}
