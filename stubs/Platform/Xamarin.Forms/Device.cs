// Stand-in for Xamarin.Forms: Device, MessagingCenter, DependencyService and DependencyAttribute.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Xamarin.Forms
{
    public static class Device
    {
        // Queues the action on the UI thread, also when called on it (as Android's Handler.Post does).
        public static void BeginInvokeOnMainThread(Action action)
        {
            Dispatcher dispatcher = Dispatcher.Current
                ?? throw new InvalidOperationException("You must call Xamarin.Forms.Forms.Init() prior to using this method.");
            dispatcher.Post(action);
        }

        /// <summary>
        /// With no dispatcher set, this stub gives false; Xamarin.Forms throws
        /// InvalidOperationException when Forms.Init() has not been called.
        /// </summary>
        public static bool IsInvokeRequired => Dispatcher.Current != null && !Dispatcher.Current.IsUiThread;

        // Android's default text sizes, in device-independent units.
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }
    }

    public static class MessagingCenter
    {
        sealed class Subscription
        {
            public string Message;
            public Type SenderType;
            public Type ArgsType;
            public WeakReference Subscriber;
            public object Source;
            public Delegate Callback;      // kept when it does not belong to the subscriber
            public MethodInfo Method;      // else called on the subscriber, which is held weakly

            public void Invoke(object sender, object args)
            {
                object subscriber = Subscriber.Target;
                if (subscriber == null || (Source != null && !ReferenceEquals(sender, Source)))
                    return;
                try
                {
                    if (Callback != null)
                        Callback.DynamicInvoke(sender, args);
                    else
                        Method.Invoke(subscriber, new[] { sender, args });
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        static readonly List<Subscription> subscriptions = new List<Subscription>();

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null)
            where TSender : class
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            // A null callback fails on callback.Target with a NullReferenceException in this stub,
            // where Xamarin.Forms throws ArgumentNullException for it.
            bool own = ReferenceEquals(callback.Target, subscriber);
            lock (subscriptions)
                subscriptions.Add(new Subscription
                {
                    Message = message, SenderType = typeof(TSender), ArgsType = typeof(TArgs), Subscriber = new WeakReference(subscriber),
                    Source = source, Callback = own ? null : callback, Method = own ? callback.Method : null
                });
        }

        // Runs the matching callbacks on the calling thread.
        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        {
            // A null sender is passed on to the callbacks here; Xamarin.Forms throws
            // ArgumentNullException for a null sender.
            List<Subscription> matching;
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => !s.Subscriber.IsAlive);
                matching = subscriptions.Where(s => s.Message == message && s.SenderType == typeof(TSender) && s.ArgsType == typeof(TArgs)).ToList();
            }
            foreach (Subscription subscription in matching)
            {
                bool current;
                lock (subscriptions)
                    current = subscriptions.Contains(subscription);
                if (current && subscription.Subscriber.IsAlive)
                    subscription.Invoke(sender, args);
            }
        }

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
            => Remove(subscriber, message, typeof(TSender), null);

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
            => Remove(subscriber, message, typeof(TSender), typeof(TArgs));

        static void Remove(object subscriber, string message, Type senderType, Type argsType)
        {
            lock (subscriptions)
                subscriptions.RemoveAll(s => s.Message == message && s.SenderType == senderType && s.ArgsType == argsType
                    && ReferenceEquals(s.Subscriber.Target, subscriber));
        }

        internal static void Reset()
        {
            lock (subscriptions)
                subscriptions.Clear();
        }
    }

    public enum DependencyFetchTarget { GlobalInstance, NewInstance }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) => Implementor = implementorType;

        internal Type Implementor { get; }
    }

    // Finds the classes marked [assembly: Dependency(typeof(X))] in the loaded assemblies.
    public static class DependencyService
    {
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (instances)
            {
                if (fetchTarget == DependencyFetchTarget.GlobalInstance && instances.TryGetValue(typeof(T), out object instance))
                    return (T)instance;
                Type implementor = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic)
                    .SelectMany(a => a.GetCustomAttributes<DependencyAttribute>())
                    .Select(d => d.Implementor)
                    .FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
                if (implementor == null)
                    return null;
                var created = (T)Activator.CreateInstance(implementor, true);
                if (fetchTarget == DependencyFetchTarget.GlobalInstance)
                    instances[typeof(T)] = created;
                return created;
            }
        }

        internal static void Reset()
        {
            lock (instances)
                instances.Clear();
        }
    }
}
