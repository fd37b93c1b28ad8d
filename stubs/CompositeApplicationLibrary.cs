// Stand-in for the composite application library (Microsoft.Practices.Composite.*), which no
// registry serves: a small working replacement with only the members the module calls. Events
// keep strong references to their subscribers and are delivered on the publishing thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Practices.Composite.Events
{
    /// <summary>Identifies one subscription, so that it can be removed again.</summary>
    public class SubscriptionToken
    {
    }

    /// <summary>Base of every event the aggregator hands out.</summary>
    public abstract class EventBase
    {
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>Hands out one instance per event type, so publishers and subscribers meet.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                EventBase existing;
                if (!_events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    _events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Events
{
    using Microsoft.Practices.Composite.Events;

    /// <summary>An event whose payload is a <typeparamref name="TPayload"/>.</summary>
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<KeyValuePair<SubscriptionToken, Action<TPayload>>> _subscribers =
            new List<KeyValuePair<SubscriptionToken, Action<TPayload>>>();

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            var token = new SubscriptionToken();
            lock (_subscribers)
            {
                _subscribers.Add(new KeyValuePair<SubscriptionToken, Action<TPayload>>(token, action));
            }
            return token;
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscribers)
            {
                _subscribers.RemoveAll(s => s.Key == token);
            }
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            lock (_subscribers)
            {
                _subscribers.RemoveAll(s => s.Value == action);
            }
        }

        /// <summary>Delivers the payload to the subscribers present when the call starts.</summary>
        public void Publish(TPayload payload)
        {
            Action<TPayload>[] current;
            lock (_subscribers)
            {
                current = _subscribers.Select(s => s.Value).ToArray();
            }
            foreach (var action in current)
            {
                action(payload);
            }
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Commands
{
    /// <summary>A command that calls the given delegates.</summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute) : this(execute, null)
        {
        }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }

        /// <summary>
        /// Raises CanExecuteChanged. The engine calls this from its own threads, so the event is
        /// raised on the application's dispatcher, where the bound controls live.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            var dispatcher = Application.Current == null ? null : Application.Current.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(RaiseCanExecuteChanged));
                return;
            }
            var handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}

namespace Microsoft.Practices.Composite.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    /// <summary>Names a module class for the shell that loads it.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
    }
}

namespace Microsoft.Practices.Composite.Logging
{
    public enum Category
    {
        Exception
    }

    public enum Priority
    {
        High
    }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }
}
