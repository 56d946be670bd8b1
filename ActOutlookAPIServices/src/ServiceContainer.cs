using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Forms;

namespace Act.Outlook.API.Services
{
    /// <summary>
    /// The add-in's services, each registered once by the add-in's start under the type that its
    /// users ask for.
    /// </summary>
    public class ServiceContainer
    {
        private readonly ConcurrentDictionary<Type, object> _services = new ConcurrentDictionary<Type, object>();

        public static ServiceContainer Current { get; } = new ServiceContainer();

        public static INotificationService Notifications { get; set; } = new NotificationService();

        public void Register<T>(T service)
        {
            _services[typeof(T)] = service;
        }

        /// <summary>
        /// The default of T when nothing is registered under it.
        /// </summary>
        public T Get<T>()
        {
            return _services.TryGetValue(typeof(T), out object service) ? (T)service : default(T);
        }
    }

    public interface INotificationService
    {
        void ShowNotification(string title, string message);
    }

    /// <summary>
    /// Shows each notification in a Windows Forms message box on a thread of its own, so the
    /// caller goes on at once.
    /// </summary>
    public class NotificationService : INotificationService
    {
        public void ShowNotification(string title, string message)
        {
            var thread = new Thread(() => MessageBox.Show(message, title)) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }
    }
}
