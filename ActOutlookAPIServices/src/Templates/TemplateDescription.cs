/*
 * A bindable record of a template's id, name and description. Every setter goes through SetField,
 * which raises PropertyChanged only when the value actually changes. Clone gives an independent
 * copy; TemplateService uses it to hand out templates without exposing its cached list.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Act.Outlook.API.Services.Templates
{
    public class TemplateDescription : ICloneable, INotifyPropertyChanged
    {
        private string _id;

        public string Id { get { return _id; } set { SetField(ref _id, value); } }

        private string _name;

        public string Name
        {
            get { return _name; }
            set { SetField(ref _name, value); }
        }

        private string _description;

        public string Description
        {
            get { return _description; }
            set { SetField(ref _description, value); }
        }

        public object Clone()
        {
            // The copy is built through the setters, but a new instance has no PropertyChanged
            // subscribers, so no events are raised.
            return new TemplateDescription
            {
                Id = Id,
                Name = Name,
                Description = Description
            };
        }

        #region INotify Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters need not pass it.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // For strings the default comparer checks value equality, so assigning the same text
            // returns false and raises no event.
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        #endregion

    }
}
