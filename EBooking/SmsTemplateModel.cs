/*
 * Holds the SMS templates and the chosen one for WPF binding. Until a choice is made,
 * SelectedTemplate reports the first template, so a picker shows a selection as soon as templates
 * exist.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace EBooking
{
    public class SmsTemplateModel:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private SMSTemplate selectedTemplate;

        [Bindable(true)]
        public SMSTemplate SelectedTemplate
        {
            get
            {
                // The fallback is not stored: selectedTemplate stays null until set, so replacing
                // Templates also changes which template is reported by default.
                SMSTemplate newSelectedTemplate = selectedTemplate;
                if (newSelectedTemplate == null && Templates != null && Templates.Length > 0)
                {
                    newSelectedTemplate = Templates.First();
                }
                return newSelectedTemplate;
            }
            set
            {
                // Null assignments are ignored, so once a template is chosen it cannot be cleared.
                // A binding that pushes null keeps the previous choice.
                if (value != null)
                {
                    this.selectedTemplate = value;
                    this.onPropertyChanged("SelectedTemplate");
                }
            }
        }

        private SMSTemplate[] templates;
        [Bindable(true)]
        public SMSTemplate[] Templates
        {
            get { return templates; }
            set
            {
                templates = value;
                onPropertyChanged("Templates");
            }
        }


        private void onPropertyChanged(String prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
    }
}
