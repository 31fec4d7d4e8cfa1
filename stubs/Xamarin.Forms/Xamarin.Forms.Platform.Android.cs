// Stand-in for Xamarin.Forms' Android platform (Forms.Init, FormsAppCompatActivity, renderers): plain, with only the
// members PTLite calls. As the real platform does, a view put on a page gets the renderer that an
// [assembly: ExportRenderer] names for its type, which follows the view's changes.
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.OS;

namespace Xamarin.Forms
{
	public static class Forms
	{
		/// <summary>The activity given to Init.</summary>
		public static global::Android.Content.Context Context { get; private set; }

		public static void Init(global::Android.Content.Context activity, Bundle bundle)
		{
			Context = activity;
		}
	}

	/// <summary>Names the renderer (target) of a view type (handler).</summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : Attribute
	{
		public ExportRendererAttribute(Type handler, Type target)
		{
			ViewType = handler;
			RendererType = target;
		}

		public Type ViewType { get; }

		public Type RendererType { get; }
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : Activity
	{
		/// <summary>Shows the application's main page: its content, and every view put on a page from now on, gets its renderer.</summary>
		protected void LoadApplication(Xamarin.Forms.Application application)
		{
			Xamarin.Forms.Application.Current = application ?? throw new ArgumentNullException(nameof(application));
			ContentPage.ContentChanged -= CreateRenderer;
			ContentPage.ContentChanged += CreateRenderer;
			if (application.MainPage is ContentPage page && page.Content != null)
				CreateRenderer(page.Content);
		}

		static void CreateRenderer(View view)
		{
			for (Type type = view?.GetType(); type != null; type = type.BaseType)
			{
				Type rendererType = AppDomain.CurrentDomain.GetAssemblies()
					.SelectMany(a => a.GetCustomAttributes<ExportRendererAttribute>())
					.FirstOrDefault(r => r.ViewType == type)?.RendererType;
				if (rendererType != null)
				{
					((IVisualElementRenderer)Activator.CreateInstance(rendererType)).SetElement(view);
					return;
				}
			}
		}
	}

	public interface IVisualElementRenderer
	{
		void SetElement(VisualElement element);
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement OldElement { get; }

		public TElement NewElement { get; }
	}

	public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.View, IVisualElementRenderer
		where TView : View where TNativeView : global::Android.Views.View
	{
		protected ViewRenderer() : base(Forms.Context)
		{
		}

		public TView Element { get; private set; }

		public TNativeView Control { get; private set; }

		public void SetElement(TView element)
		{
			TView oldElement = Element;
			if (oldElement != null)
				oldElement.PropertyChanged -= OnElementPropertyChanged;
			Element = element;
			if (element != null)
				element.PropertyChanged += OnElementPropertyChanged;
			OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, element));
		}

		void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TView)element);

		protected void SetNativeControl(TNativeView control)
		{
			Control = control;
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
		{
		}

		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}
	}
}
