/*
 * Wraps an Outlook appointment COM object so that disposing the wrapper releases the underlying
 * runtime callable wrapper.
 */
using System;
using System.Runtime.InteropServices;

namespace Act.Outlook.API.Services.Integration
{
    public class AppointmentData : IDisposable
    {
        private Microsoft.Office.Interop.Outlook.AppointmentItem _item;

        public Microsoft.Office.Interop.Outlook.AppointmentItem Appointment => _item;

        public AppointmentData(Microsoft.Office.Interop.Outlook.AppointmentItem item)
        {
            _item = item;
        }

        public void Dispose()
        {
            if (_item != null)
            {
                // The field is set to null after release, so a second Dispose does nothing and
                // Appointment then returns null.
                Marshal.ReleaseComObject(_item);
                _item = null;
            }
        }
    }
}
