/*
 * Holds one boolean toggle and raises PropertyChanged on each set so bound UI controls refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using PririLio.Properties;

namespace PririLio.ui.selection
{
    public class SelectionModel : INotifyPropertyChanged
    {
        private bool onOffToggleBtnValue = false;

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Reading the event into a local first means a handler removed concurrently cannot
            // make the null check and invoke disagree.
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public bool OnOffToggleBtnValue
        {
            set
            {
                onOffToggleBtnValue = value;
                // Fires on every set, even if the value is unchanged.
                OnPropertyChanged("OnOffToggleBtnValue");
            }
            get
            {
                return onOffToggleBtnValue;
            }
        }
    }
}
