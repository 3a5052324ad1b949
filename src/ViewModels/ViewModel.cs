using System;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace Launcher.ViewModels
{
    /// <summary>
    /// Exposes the model's properties to bindings through dynamic lookup and forwards the model's
    /// change events to the UI thread.
    /// </summary>
    internal class ViewModel<T> : DynamicObject, IWeakEventListener, INotifyPropertyChanged where T : INotifyPropertyChanged
    {
        // Cache the property info for the class
        private static readonly PropertyInfo[] properties =
            typeof(T).GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// An empty handler lets the event be raised without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        private readonly T model;
        private readonly Dispatcher dispatcher;

        public ViewModel(T model) : this(model, Dispatcher.CurrentDispatcher) {}
        public ViewModel(T model, Dispatcher dispatcher)
        {
            if (model == null)
                throw new ArgumentNullException("model");
            if (dispatcher == null)
                throw new ArgumentNullException("dispatcher");
            this.model = model;
            this.dispatcher = dispatcher;
            // A weak listener keeps the model from holding this view model alive. An empty name
            // subscribes to every property. Mono's WindowsBase has no weak event managers: there
            // the view model listens directly, and lives as long as its model.
            try
            {
                PropertyChangedEventManager.AddListener(this.model, this, string.Empty);
            }
            catch (NotImplementedException)
            {
                this.model.PropertyChanged += DispatchPropertyChanged;
            }
        }

        public T Model { get { return model; } }
        public Dispatcher Dispatcher { get { return dispatcher; } }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            var property = properties.FirstOrDefault(p => p.Name == binder.Name);
            if (property != null && property.CanRead)
            {
                result = property.GetValue(model, null);
                return true;
            }
            // Unknown or unreadable names fall through to the base class, which reports failure to
            // the dynamic binder.
            return base.TryGetMember(binder, out result);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            var property = properties.FirstOrDefault(p => p.Name == binder.Name);
            if (property != null && property.CanWrite)
            {
                // The value is not converted, so a value of the wrong type makes SetValue throw.
                property.SetValue(model, value, null);
                return true;
            }
            return base.TrySetMember(binder, value);
        }

        /// <summary>
        /// When no name is passed, the calling member's name is used.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        protected virtual void ModelPropertyChanged(string property)
        {
            NotifyPropertyChanged(property);
        }

        private void DispatchPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A model change raised off the UI thread is queued on it; the raising thread does not
            // wait for the handler, as Mono's Dispatcher cannot Invoke across threads.
            if (dispatcher.Thread == System.Threading.Thread.CurrentThread)
                ModelPropertyChanged(e.PropertyName);
            else
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<string>(ModelPropertyChanged), e.PropertyName);
        }

        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            DispatchPropertyChanged(sender, (PropertyChangedEventArgs)e);
            return true;
        }
    }
}
