/*
 * Base for the view-models, implementing INotifyPropertyChanged. Each OnPropertyChanged call first
 * checks, in debug builds only, that the name matches a real property, then raises the event to
 * any subscribers.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;


namespace PrineZa.RevitUtilities.Viewmodels
{
    public class FenvivikBase : INotifyPropertyChanged
    {
        public FenvivikBase() { }

        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                // No code here sets this property, so it reads false and a bad name triggers
                // Debug.Fail unless a subclass overrides the getter.
                if (this.ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
                else
                    Debug.Fail(msg);
            }
        }

        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }



        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.VerifyPropertyName(propertyName);

            // Copying the handler to a local before the null check keeps the call valid if the
            // last handler unsubscribes on another thread in between.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
    }
}
