// Stand-in for the platform the library runs on (NationalInstruments.Core); not part of the library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace NationalInstruments.Core
{
    /// <summary>
    /// Base of the data the renderer draws.
    /// </summary>
    public abstract class RenderData
    {
    }

    /// <summary>
    /// A graphic drawn from vector paths or from an image.
    /// </summary>
    public class NineGridData : RenderData
    {
        public NineGridVectorSource VectorSource { get; set; }

        /// <summary>
        /// An image (a WPF ImageSource); typed as object so that the type loads where WPF does not run.
        /// </summary>
        public object ImageSource { get; set; }

        public Size ImageSize { get; set; }

        /// <summary>
        /// The copy gets its own vector source, so its paths can change without touching this one.
        /// </summary>
        public RenderData Clone()
        {
            var clone = (NineGridData)MemberwiseClone();
            clone.VectorSource = VectorSource == null ? null : new NineGridVectorSource { Paths = VectorSource.Paths };
            return clone;
        }
    }

    /// <summary>
    /// The vector paths of a <see cref="NineGridData"/>.
    /// </summary>
    public class NineGridVectorSource
    {
        public IList<Geometry> Paths { get; set; }
    }

    public class RenderDataCollection : IEnumerable<RenderData>
    {
        public RenderDataCollection(IEnumerable<RenderData> data)
        {
            DataSource = data.ToList();
        }

        public IList<RenderData> DataSource { get; }

        public IEnumerator<RenderData> GetEnumerator() => DataSource.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A value that <see cref="SetValue"/> changes until the returned scope is disposed.
    /// </summary>
    public class ScopedVariable<T>
    {
        public ScopedVariable(string name, T initialValue)
        {
            Value = initialValue;
        }

        public T Value { get; private set; }

        public IDisposable SetValue(T value)
        {
            var previous = Value;
            Value = value;
            return new Scope(() => Value = previous);
        }

        private sealed class Scope : IDisposable
        {
            private Action _restore;

            public Scope(Action restore) => _restore = restore;

            public void Dispose()
            {
                _restore?.Invoke();
                _restore = null;
            }
        }
    }

    public enum PropertyChangeSource
    {
        Undefined,
        CloselyRelatedProperty,
        Native,
        User
    }

    public class ValueChangedEventArgs<T> : EventArgs
    {
        public ValueChangedEventArgs(T oldValue, T newValue, PropertyChangeSource changeSource)
        {
            OldValue = oldValue;
            NewValue = newValue;
            ChangeSource = changeSource;
        }

        public T OldValue { get; }

        public T NewValue { get; }

        public PropertyChangeSource ChangeSource { get; }
    }

    public class ValueChangingEventArgs<T> : EventArgs
    {
        public ValueChangingEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }

        public T NewValue { get; }
    }

    public interface IValueControl<T>
    {
        event EventHandler<ValueChangingEventArgs<T>> ValueChanging;

        event EventHandler<ValueChangedEventArgs<T>> ValueChanged;

        T Value { get; set; }
    }

    public interface ISelectorItemListenerTarget
    {
        bool ListenToSelectorPreviewMouseDown { get; }

        void CallValueChangingWithSameValue();
    }

    public interface IInteractiveTemplateOwner
    {
        bool CanSwitchToFastTemplateNow { get; set; }
    }

    public class NIErrorException : Exception
    {
        public NIErrorException(int code)
            : this(code, null)
        {
        }

        public NIErrorException(int code, Exception innerException)
            : base("Error " + code + ".", innerException)
        {
            HResult = code;
        }
    }

    /// <summary>
    /// A visual, or nothing when the object given is not one.
    /// </summary>
    public struct PlatformVisual
    {
        private PlatformVisual(Visual visual) => Visual = visual;

        public Visual Visual { get; }

        public bool IsEmpty => Visual == null;

        public static PlatformVisual CastToVisual(object value) => new PlatformVisual(value as Visual);
    }

    public static class LogicalTreeWalker
    {
        /// <summary>
        /// Every visual descendant of <paramref name="root"/> that is a <typeparamref name="T"/>.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(PlatformVisual root)
            where T : DependencyObject
        {
            if (root.IsEmpty)
            {
                yield break;
            }

            var pending = new Stack<DependencyObject>();
            pending.Push(root.Visual);
            while (pending.Count > 0)
            {
                var parent = pending.Pop();
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    if (child is T match)
                    {
                        yield return match;
                    }

                    pending.Push(child);
                }
            }
        }
    }

    public static class AsyncHelpers
    {
        /// <summary>
        /// Lets a task run on without being awaited; a fault is traced under <paramref name="name"/>.
        /// </summary>
        public static void IgnoreAwait(this Task task, string name = null)
        {
            task.ContinueWith(
                t => Trace.TraceError("{0}: {1}", name ?? "task", t.Exception),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    public static class DispatcherExtensions
    {
        /// <summary>
        /// Runs <paramref name="action"/> at once on the dispatcher's thread, else invokes it there.
        /// </summary>
        public static void InvokeIfNecessary(this Dispatcher dispatcher, DispatcherPriority priority, Action action, string name)
        {
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action, priority);
            }
        }
    }

    public static class DependencyObjectExtensions
    {
        public static void SafeSetCurrentValue(this DependencyObject element, DependencyProperty property, object value)
        {
            element.SetCurrentValue(property, value);
        }
    }

    public static class Default<T>
    {
        public static readonly T[] EmptyArray = new T[0];
    }

    public static class NIValidation
    {
        public static (T Value, string Name) GuardParam<T>(T value, string name) => (value, name);

        public static T NotNull<T>((T Value, string Name) param)
            where T : class
        {
            return param.Value ?? throw new ArgumentNullException(param.Name);
        }
    }
}
